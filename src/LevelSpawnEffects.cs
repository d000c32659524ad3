/*
 * Plays the level start. StartEffects pauses the player and starts a countdown of timeTillAppear +
 * spawnTime. Once timeTillAppear has passed, the player's white color fades and the white screen
 * scales along whiteScreenCurve from 30x30 until its x reaches 0. Control resumes when the
 * countdown reaches 0.
 */
using UnityEngine;

public class LevelSpawnEffects : MonoBehaviour
{
    public float timeTillAppear = 1f;
    public float spawnTime = 1f;
    public float screenFadeinTime = 0.5f;
    public Texture whiteTexture;
    public GameObject whiteScreen;
    public AnimationCurve whiteScreenCurve;

    float screenFadeTimer;
    bool screenFading;
    bool playerFadeStarted = false;
    float timer = 0f;
    bool beamStarted = false;
    float beamTimer = 0f;
    Vector3 startLocalScale;
    MyCharacterController player;

    void Start ()
    {
        player = Globals.player.GetComponent<MyCharacterController>();
        GetComponent<Renderer>().enabled = false;
        // The white screen starts at 30x30; the curve multiplies this size.
        Vector3 startScale = new Vector3(30, 30, 1);
        whiteScreen.transform.localScale = startScale;
        startLocalScale = startScale;
    }
    
    void StartEffects()
    {
        player.PauseControl();

        playerFadeStarted = true;
        timer = spawnTime + timeTillAppear;
    }
    
    void FixedUpdate()
    {
        if (playerFadeStarted)
        {
            // The countdown is clamped at 0 so its last step lands exactly on 0.
            timer = Mathf.Max(0f,timer -= Time.deltaTime);
            // The condition reduces to timer < spawnTime, which is true once timeTillAppear
            // seconds have passed.
            if (timer < spawnTime + timeTillAppear - timeTillAppear)
            {
                if(!beamStarted)
                {
                    beamStarted = true;
                }
                float blend = Mathf.Lerp(0f, 1f, 1f-timer / spawnTime);
                // The second argument equals timer / spawnTime. With spawnTime 1 and timer 0.25,
                // blend is 0.75 and the value passed is 0.25.
                player.SetColor(Color.white, 1f - blend);
                if (timer <= 0f)
                {
                    playerFadeStarted = false;
                    player.ResumeControl();
                }
            }
        }
        if(beamStarted)
        {
            beamTimer += Time.deltaTime;
            Vector3 newScale = whiteScreen.transform.localScale;
            // Both axes use the curve value times the start size; the screen is deactivated once x
            // drops to 0 or below.
            newScale.x = whiteScreenCurve.Evaluate(beamTimer)*startLocalScale.x;
            newScale.y = whiteScreenCurve.Evaluate(beamTimer)*startLocalScale.y;
            whiteScreen.transform.localScale = newScale;
            if (newScale.x <= 0f)
            {
                whiteScreen.active = false;
                beamStarted = false;
            }
        }
    }
}
