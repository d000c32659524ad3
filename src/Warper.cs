/*
 * Moves an object back and forth along moveVector on a sine. On DoWarp it shifts the object by
 * warpDistance: up for mostly horizontal motion, right otherwise. Motion only starts after the
 * beat master reports beat index 0. Each warp stretches the object along the warp axis, flashes it
 * white for half a second and plays a sound. warpFrac then eases over warpTime, toward 1 and back
 * to 0 on alternate warps.
 */
using UnityEngine;

public class Warper : MonoBehaviour {
    public Vector2 moveVector = new Vector2(4, 0);
    public float warpTime = 0.33f;
    public GameObject warpSoundPrefab;
    public float warpSign = 1;
    public float warpDistance = 5;
    bool warped;
    float warpFrac = 1;
    bool warpActive;
    Vector3 startPos;
    bool horizontal;
    Color startColor;
    GameObject warpSound;
    float timer;

	// Use this for initialization
	void Start () {
        startPos = transform.position;

        // A dot product beyond ±0.5 means moveVector is within 60 degrees of the x axis. For
        // example, (4,0) gives 1, so it counts as horizontal.
        if(Vector2.Dot(moveVector.normalized,Vector2.right) > 0.5f || Vector2.Dot(moveVector.normalized, Vector2.right) < -0.5f)
        {
            horizontal = true;
        }

        // warpTimer counts down from warpTime on an outward warp and up from 0 on the way back.
        warpTimer = warpTime;


        startColor = GetComponent<Renderer>().material.color;

        warpSound = Instantiate(warpSoundPrefab);
        warpSound.transform.parent = transform;
        warpSound.transform.position = transform.position;

        Globals.beatMaster.onBeat +=OnBeat;
        
	}

    bool initialized;
    void OnBeat(int index)
    {
        if(index == 0)
        {
            initialized = true;
        }
    }

    float warpTimer;
    float warpGfxFlashTimer;
    public void DoWarp()
    {
        if (!initialized)
            return;

        warpActive = true;

        
        warpGfxFlashTimer = 0.5f;

        warpSound.GetComponent<AudioSource>().Play();

        if (horizontal)
        {
            transform.localScale = new Vector3(0.8f, 1.2f, 0.5f);
        }
        else
        {
            transform.localScale = new Vector3(1.2f, 0.8f, 0.5f);
        }
    }

    void UpdateWarp()
    {
        if (!warped)
        {
            warpTimer -= Time.deltaTime;
            // With warpTime 0.33 and warpTimer 0.11, warpFrac is about 0.67.
            warpFrac = 1 - Mathf.InverseLerp(0, warpTime, warpTimer);

            if (warpFrac >= 1)
            {
                warpActive = false;
                warped = true;
                transform.localScale = new Vector3(1,1,0.5f);
            }
        }
        else
        {
            warpTimer += Time.deltaTime;
            warpFrac = 1 - Mathf.InverseLerp(0, warpTime, warpTimer);

            if (warpFrac <= 0)
            {
                warpActive = false;
                warped = false;
                transform.localScale = new Vector3(1, 1, 0.5f);
            }
        }

    }

    // Update is called once per frame
    void Update () {
        
       
        warpGfxFlashTimer -= Time.deltaTime;

        // The flash fades from white to startColor over 0.5 seconds. Once the timer goes negative,
        // InverseLerp clamps the flash to 0.
        float frac = Mathf.InverseLerp(0, 0.5f, warpGfxFlashTimer);
        GetComponent<Renderer>().material.color = Color.Lerp(startColor,Color.white,frac);
    }

    void FixedUpdate()
    {
        if (!initialized)
            return;

        if (warpActive) 
        {
            UpdateWarp();
        }

        timer += Time.fixedDeltaTime;

        Vector3 pos;
        Vector3 moveVector3 = new Vector3(moveVector.x, moveVector.y, 0);
        // The sine period is 2/0.75, about 2.67 seconds of fixed time, and its amplitude is the
        // length of moveVector.
        pos = startPos + moveVector3 * Mathf.Sin(0.75f*timer * Mathf.PI);

        

        if (horizontal)
            pos += Vector3.up * warpSign * warpFrac * warpDistance;
        else
            pos += Vector3.right * warpSign * warpFrac * warpDistance;

        transform.position = pos;
		
	}

  
}
