/*
 * Runs a scripted reveal as a state machine on index. From -2 it starts the music layer, then
 * holds briefly behind the black screen. Next it moves this object from its start to target2 along
 * trip1, then raises hider and slides wall while the camera target recenters. It then moves toward
 * target3 along trip3, and after six more seconds it loads the menu scene. keyTarget bobs on a
 * sine whose rate only advances once index reaches 0.
 */
using UnityEngine;

public class Level4RevealLogic : MonoBehaviour {
    public Transform keyTarget;
    public Transform keyTransform;
    public Transform camTarget;
    public Transform target0;
    public Transform target1;
    public Transform target2;
    public Transform target3;
    public AnimationCurve trip1;
    public AnimationCurve trip2;
    public AnimationCurve trip3;
    public AnimationCurve trip1DetailCurve;

    public Transform hider;
    public Transform wall;

    public AudioSource leadUpSOund;
    public AudioSyncLayer musicLayer;
    public AudioSource wallRightSound;
    public AudioSource wallUpSound;

    public float speedAppear = 20;
    public float speedWallGoingUp = 4.5f;
    public float index1Timer = 4;
    public float index2Timer = 4;
    public Renderer blackScreen;

    Vector3 startPos;
    Vector3 target1Pos;
    Vector3 target2Pos;
    Vector3 target3Pos;
    Vector3 hiderStartPos;
    Vector3 wallStartPos;

    
    float timer;
    float sineTimer;

    int index = -2;

    float introSineScale;

	// Use this for initialization
	void Start () {
        startPos = transform.position;

        target1Pos = target1.position;
        target2Pos = target2.position;
        target3Pos = target3.position;

        hiderStartPos = hider.transform.position;
        wallStartPos = wall.transform.position;

    }

    // Update is called once per frame
    void Update () {
		
        if(index >= 0)
        {
            // introSineScale rises by 1 per second. Because InverseLerp clamps it to 1, the sine
            // advances at its full 1.75 radians per second after the first second.
            introSineScale += Time.deltaTime*1;
            sineTimer += Time.deltaTime * 1.75f* Mathf.InverseLerp(0,1,introSineScale);

        }

        // This runs once, and the increment lets the hold step below run in the same frame.
        if(index == -2 )
        {
            musicLayer.Play();
            index++;

            
        }

        if(index == -1)
        {
            timer += Time.deltaTime;
            transform.position = startPos;
            keyTarget.position = transform.position + Vector3.up * 0.15f * Mathf.Sin(sineTimer);

            Vector3 camPos = keyTransform.position;
            camPos.y = startPos.y+0.5f;
            camTarget.position = camPos;

            if (timer >= 0.1)
            {
                // The next step starts sampling trip1 at -0.6, rising 0.175 per second.
                timer = -0.6f;
                index++;
                blackScreen.enabled = false;
            }
        }
        else if (index == 0)
        {
            timer += Time.deltaTime*0.175f;

            float frac = trip1.Evaluate(timer);
            transform.position = Vector3.Lerp(startPos, target2Pos, frac);

            keyTarget.position = transform.position + Vector3.up * 0.1f*Mathf.Sin(sineTimer);

            Vector3 camPos = keyTransform.position;
            camPos.y = startPos.y + 0.5f;
            camTarget.position = camPos;

            // The step only ends once trip1's value reaches 1.
            if (frac >= 1)
            {
                timer = -1.5f;
                index++;
                // This Play overload takes a delay in samples, so the two wall sounds start at
                // different offsets.
                wallUpSound.Play(167580);
                wallRightSound.Play(132300);
            }
        }
        else if (index == 1)
        {
            timer += Time.deltaTime * 0.5f;

            float frac = trip2.Evaluate(timer*1.25f-0.5f);

            // fade goes from 0 to 1 while timer climbs from -1.5 to -1, which is the first real
            // second at half speed. Over that second the sideways wobble dies out and the camera x
            // moves from the key to target2.
            float fade = Mathf.InverseLerp(-1.5f,-1f, timer);
            transform.position = target2Pos;
            keyTarget.position = transform.position + Vector3.up * 0.1f*Mathf.Sin(sineTimer) +
                Vector3.left*0.075f*Mathf.Sin(sineTimer-1)*(1-fade);

            // Lerp clamps, so hider stays put until timer passes 0.45 and then rises 6 units
            // within 1/speedAppear... rather, within 1/speedWallGoingUp timer units (about 0.22 at
            // 4.5). The wall stays put until timer passes 0 and slides 1.5 right within
            // 1/speedAppear (0.05 at 20).
            hider.position = Vector3.Lerp(hiderStartPos, hiderStartPos + Vector3.up*6 , (timer-0.45f)*speedWallGoingUp);
            wall.position = Vector3.Lerp(wallStartPos, wallStartPos + Vector3.right*1.5f, timer*speedAppear);

            Vector3 camPos = camTarget.position;
            camPos.x = Mathf.Lerp(keyTransform.position.x, target2Pos.x,fade);
            camTarget.position = camPos;

            // Timer runs from -1.5 at half speed, so the default index1Timer of 4 ends this step
            // after 11 seconds.
            if (timer>=index1Timer)
            {
                timer = 0;
                index++;
            }

        }
        else if (index == 2)
        {
            timer += Time.deltaTime * 0.35f;

            float frac = trip3.Evaluate(timer);
            transform.position = Vector3.Lerp(target2Pos+Vector3.up*0.1f*Mathf.Sin(sineTimer), target3Pos, frac);
            keyTarget.transform.position = transform.position;

            // At 0.35 timer units per second, the default index2Timer of 4 takes about 11.4
            // seconds.
            if (timer >= index2Timer)
            {
                index++;
                timer = 0;
            }
        }
        // Timer just to make the level wait 6 seconds before progressing to the next level
        else if (index == 3)
        {
            timer += Time.deltaTime;

            if (timer > 6)
            {
                // Moving index past 3 keeps every step from running again before the scene
                // changes.
                index++;
                
                UnityEngine.SceneManagement.SceneManager.LoadScene("Level_Menu");
            }
        }
        
    }
}
