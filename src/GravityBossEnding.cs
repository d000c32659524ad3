/*
 * Plays the boss-level ending. Start builds a stack of hidden, delayed coloured squares and
 * deactivates the object; StartEnding reactivates it, freezes the player and moves the boss 30
 * units back. Update runs one timeline on a clock at 1.2 times real time: the boss spins and
 * shrinks up to 6, the player is carried towards this object, and menu colours are set after 7.5.
 * At 8.25 objects are swapped, the player resumes, and camera and music switch. Landing afterwards
 * records the level as completed, while the floor rises two units between 8.25 and 9.5.
 */
using UnityEngine;
using System.Collections.Generic;

public class GravityBossEnding: MonoBehaviour {
    public GravityBoss boss;
    public Transform squareTemplate;
    const int squareCount = 29;
    public List<Material> colorList;
    public Material finalColor;
    public AnimationCurve delayTimersCurve;
    public Transform roomRotater;
    public List<GameObject> enableAfterBoss;
    public List<GameObject> disableAfterBoss;
    public BossColorSystemBoss4 colorSystem;
    public CameraZone camZone;
    public Transform floorAfterBoss;
    public AnimationCurve floorAfterBossAnimCurve;
    Vector3 floorAfterBossStartPos;
    public Transform wallLeft;
    public AudioSyncLayer menuMusicLayer;
    Transform[] squares;
    MyCharacterController player;
    Vector3 playerStartPos;
    Vector3 roomRotStartScale;
    float timer;
    bool menuColorsSet = false;
    bool playerResumed = false;
    bool cameraDisabled = false;
    bool playerHitFloor = false;
    
    void Start() {
        squares = new Transform[squareCount];
        floorAfterBossStartPos = floorAfterBoss.position;
        // colorIndex starts at 2 and wraps to 0 at the list end, so square 0 gets colorList[2],
        // the next colorList[3] and so on; the last square uses finalColor instead.
        int colorIndex = 2;
        for (int i=0; i<enableAfterBoss.Count; i++) {
            enableAfterBoss[i].SetActive(false);
        }
        for(int i=0; i<squareCount; i++) {
            GameObject squareObject = Instantiate(squareTemplate.gameObject);
            squareObject.transform.parent = transform;
            squares[i] = squareObject.transform;
            squares[i].localScale = Vector3.zero;
            // Delays grow by 0.075 per square plus up to 0.035 times the curve at i/29; square 10
            // gets 0.1 + 0.75 + 0.035 times curve(10/29).
            squares[i].GetComponent<GravityBossEndingSquare>().delayTimer = 0.1f + (0.075f * i + 0.035f * delayTimersCurve.Evaluate((float)i/squareCount));
            if (i < squareCount-1) {
                squares[i].GetComponent<Renderer>().material = colorList[colorIndex];
            }else {
                squares[i].GetComponent<Renderer>().material = finalColor;
            }
            squares[i].transform.position = transform.position; 
            // The first square sits 8 units back and each later one half a unit further.
            squares[i].Translate(Vector3.back*(8+i*0.5f));
            
            colorIndex += 1;
            if (colorIndex >= colorList.Count) {
                colorIndex = 0;
            }
        }
        squareTemplate.gameObject.SetActive(false);
        player = Globals.player.GetComponent<MyCharacterController>();
        // Deactivating stops Update until StartEnding sets the object active again.
        gameObject.SetActive(false);
    }

    public void StartEnding () {
        gameObject.SetActive(true);
        playerStartPos = player.transform.position;
        player.SetVelocity(Vector2.zero);
        player.visualPlayer.SetVisualState(VisualPlayer.VisualState.jump);
        player.ResetAllCollisionData();
        player.SetPhysicsPaused(true);
        player.PauseLogic();
        boss.transform.position = transform.position + Vector3.back * 30;
        roomRotStartScale = roomRotater.localScale;
    }

    void Update() {
        timer += Time.deltaTime*1.2f;
        if (!playerResumed) {
            float progress = Mathf.InverseLerp(0, 6, timer);
            Vector3 eulers = new Vector3(0, 0, 360*progress);
            boss.transform.localRotation = Quaternion.Euler(eulers);
            boss.transform.localScale = Vector3.one * 1.5f * (1 - progress);
            float travelProgress = Mathf.InverseLerp(0, 8.25f, timer);
            travelProgress = floorAfterBossAnimCurve.Evaluate(travelProgress);
            Vector3 playerPos = Vector3.Lerp(playerStartPos, transform.position, travelProgress) + Vector3.back * 30;
            // x is lerped on its own with timer*2, so the player reaches the target x at timer 0.5
            // while the other axes follow the curve.
            playerPos.x = Mathf.Lerp(playerStartPos.x, transform.position.x, timer * 2);
            player.transform.position = playerPos;
            // progress*1.5 brings the room scale to zero at timer 4, before the boss reaches zero
            // at 6.
            roomRotater.localScale = roomRotStartScale * Mathf.Lerp(1, 0, progress * 1.5f);
            if (!menuColorsSet && timer > 7.5f) {
                colorSystem.SetMenuColors();
                menuColorsSet = true;
            }
            // This block runs once, because playerResumed closes the enclosing branch.
            if (timer > 8.25f) {
                for (int i=0; i<enableAfterBoss.Count; i++) {
                    enableAfterBoss[i].SetActive(true);
                }
                for (int i=0; i<disableAfterBoss.Count; i++) {
                    disableAfterBoss[i].SetActive(false);
                }
                player.SetVelocity(Vector2.zero);
                player.ResumeLogic();
                player.ForceMoveTo(transform.position.x);
                player.SetPhysicsPaused(false);
                Vector3 resumedPos = player.transform.position;
                // z is reset because the carry phase held the player 30 units back.
                resumedPos.z = 0;
                player.transform.position = resumedPos;
                playerResumed = true;
                wallLeft.Translate(Vector3.left * 4);
                for (int i=0; i<squareCount; i++) {
                    squares[i].gameObject.SetActive(false);
                }
            }
        }
        if (playerResumed && !playerHitFloor && player.IsOnGround()) {
            player.StopForceMoveTo();
            playerHitFloor = true;
            ProgressAndAchivements.Level4Completed();
        }
        float floorProgress = Mathf.InverseLerp(8.25f, 9.5f, timer);
        floorProgress = floorAfterBossAnimCurve.Evaluate(floorProgress);
        floorAfterBoss.transform.position = Vector3.Lerp(
            floorAfterBossStartPos, 
            floorAfterBossStartPos + Vector3.up * 2, 
            floorProgress
        );
        if (!cameraDisabled && timer > 8.25f) {
            camZone.EnableBlendOut();
            cameraDisabled = true;
            menuMusicLayer.Play();
        }
    }
}
