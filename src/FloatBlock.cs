/*
 * Toggles a float zone on each beat. Switching on plays a start sound and flashes the block from
 * white back to its colour over 1 s. It enters the player into the float zone only if a player
 * collider is touching at that moment. Switching off always asks the player to leave the zone.
 * GetFloatSpeed exposes floatSpeed, and IsActive returns true unconditionally.
 */
using UnityEngine;

public class FloatBlock : MonoBehaviour, IFloatPlayer
{
    public GameObject startFloatSoundPrefab;
    public float floatSpeed = 6.0f;

    int playerCollidersInside = 0;

    Color startColor;
    Color beatColor;
    float beatColorTimer = 0.0f;

    AudioSource startFloatSound;

    bool isOn = false;

    // Use this for initialization
    void Start()
    {
        if (GetComponent<BeatListener>())
        {
            GetComponent<BeatListener>().onBeat += OnBeat;
        }

        if (startFloatSoundPrefab)
        {
            GameObject newSoundObj = (GameObject)Instantiate(startFloatSoundPrefab);
            newSoundObj.transform.parent = transform;
            newSoundObj.transform.position = transform.position;
            startFloatSound = newSoundObj.GetComponent<AudioSource>();
        }

        startColor = GetComponent<Renderer>().material.color;
        beatColor = Color.white;
    }

    public bool IsActive()
    {
        return true;
    }

    public float GetFloatSpeed()
    {
        return floatSpeed;
    }

    void PlaySound(AudioSource source)
    {
        // Distance is measured in 3D, including the camera's z offset; the sound plays only within
        // maxDistance plus 15 units.
        float cameraDist = (Camera.main.transform.position - transform.position).magnitude;

        if (cameraDist < source.maxDistance + 15.0f)
        {
            source.Play();
        }
    }

    void OnBeat()
    {
        TurnOn();
    }

    // Update is called once per frame
    void Update()
    {
        beatColorTimer -= Time.deltaTime;

        // Lerp clamps its factor, so once the timer runs negative the block stays at its starting
        // colour. Example: at timer 0.5 it sits halfway between white and that colour.
        Color c = Color.Lerp(beatColor, startColor, 1.0f - beatColorTimer);
        GetComponent<Renderer>().material.color = c;
    }

    void StartFloat()
    {
        Globals.player.GetComponent<MyCharacterController>().EnterFloatZone(this);
    }

    void StopFloat()
    {
        Globals.player.GetComponent<MyCharacterController>().ExitFloatZone(this);
    }

    public void TurnOn()
    {
        isOn = !isOn;

        if (isOn)
        {
            if (startFloatSound)
            {
                PlaySound(startFloatSound);
            }

            if (playerCollidersInside > 0)
            {
                StartFloat();
            }

            beatColorTimer = 1.0f;
        }
        else
        {
            // Exit is requested even if the player never entered on this cycle.
            StopFloat();
        }
    }

    void OnCollisionEnter(Collision coll)
    {
        if (coll.collider.attachedRigidbody && coll.collider.attachedRigidbody.GetComponent<MyCharacterController>())
        {
            playerCollidersInside++;
        }
    }

    void OnCollisionExit(Collision coll)
    {
        if (coll.collider.attachedRigidbody && coll.collider.attachedRigidbody.GetComponent<MyCharacterController>())
        {
            playerCollidersInside--;
        }
    }
}
