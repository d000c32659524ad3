/*
 * Moves this object's second child, a sphere, from its start position along moveDir by a fraction
 * from 0 to 1 times distBetween, wrapping at 1. While the sphere's renderer is enabled it kills
 * the player when within 0.6 units on both x and y. Movement begins on the started beat, speeds up
 * after the fast beat, and freezes at fraction 0.4 on an optional stop beat. The kill check runs
 * every frame, even before the start or after the stop. GetFrac exposes the current fraction.
 */
using UnityEngine;

public class SphereConveyor : MonoBehaviour
{
    public BeatListener testBeat;
    public BeatListener startFastTransBeat;
    public BeatListener beatStarted;
    public BeatListener optionalStopBeat;
    public Vector3 moveDir;
    public float distBetween = 6.0f;
    bool fastTransActive = false;
    bool isStarted = false;
    bool stopped = false;

    Vector3 startPos;
	
	Transform sphere; 
    Renderer sphereRenderer;

    MyCharacterController player;
    Transform playerTransform;

	float frac = 0.0f;
    int fastTransFracCounter = 0;
    float timeinFast = 0.0f;

    void Awake()
    {
    }

	void Start () 
	{
        // Child index 1 is taken as the sphere, and its position when Start runs is the base of
        // its path.
        sphere = transform.GetChild(1);
        sphereRenderer = sphere.GetComponent<Renderer>();
        startPos = sphere.transform.position;
        player = Globals.player.GetComponent<MyCharacterController>();
        playerTransform = player.transform;
        startFastTransBeat.onBeat += OnBeat;
        beatStarted.onBeat += OnBeatStarted;
        if (optionalStopBeat)
            optionalStopBeat.onBeat += StopBeat;

        if (testBeat)
            testBeat.onBeat += OnTest;
        
        // Parks the sphere 40% along its path until movement begins.
        frac = 0.4f;
        sphere.position = startPos + moveDir * frac * distBetween;
	}

    void OnTest()
    {
    }
    
	void OnBeat()
    {
        fastTransActive = true;
    }

    void OnBeatStarted()
    {
        isStarted = true;
    }

    void StopBeat()
    {
        stopped = true;
        frac = 0.4f;
        sphere.position = startPos + moveDir * frac * distBetween;
    }

    public float GetFrac()
    {
        return frac;
    }

    void UpdateKill()
    {
        if (sphereRenderer.enabled)
        {
            Vector3 delta = sphere.position - playerTransform.position;
			// A box test on x and y only, so z is ignored.
			if (Mathf.Abs(delta.x) < 0.6f && Mathf.Abs(delta.y) < 0.6f)
            {
                player.Kill();
            }
        }
    }

	void Update () 
	{
        UpdateKill();

        if (!isStarted)
            return;

        if (stopped)
            return;

		// With distBetween 6, fracMod is 1 and the base rate is 0.37 per second, so a loop takes
		// about 2.7 s. With 12 the rate doubles.
		float fracMod = distBetween / 6.0f;
        frac += Time.deltaTime * 0.37f * fracMod;
        
        if (fastTransActive)
        {
            timeinFast += Time.deltaTime;
            // Fast mode adds 3.25 * 1.3 = 4.225 per second times fracMod, so at fracMod 1 a loop
            // takes about 0.22 s.
            frac += Time.deltaTime * 3.25f * 1.3f * fracMod;
            if (frac > 1.0f)
            {

                fastTransFracCounter++;

                // For distBetween below 7, fast mode ends after two wraps; at 7 or more it stays
                // on.
                if (distBetween < 7.0f)
                {
                    if (fastTransFracCounter == 2)
                    {
                        fastTransFracCounter = 0;
                        fastTransActive = false;
                        timeinFast = 0.0f;
                    }
                }

                
            }
        }

		if (frac > 1.0f)
			frac -= 1.0f;

		sphere.position = startPos + moveDir * frac * distBetween;
	}
}
