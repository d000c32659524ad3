/*
 * Controls the intro cube. It parks 10 units above its placed position, and EnterScene arms it.
 * The next accepted spawn beat (its own listener before part 2, part3SpawnBeat after) raises
 * spawn, provided the arena intro is complete, and lets it slide down. A laser hit during entry
 * sends it upward, and it deactivates after 2 s. A player death resets it to the top and
 * reactivates it.
 */
using UnityEngine;

public class DirectionCubeInitial : DirectionCube
{
	// Use this for initialization

    public delegate void InititialCubeEvent(DirectionCubeInitial cube);
    public event InititialCubeEvent spawn;

    delegate void MyState();

    public DirectionCubePattern pattern;
    public BeatListener part3SpawnBeat;

    Vector3 startPos;
    Vector3 spawnPos;

    MyState myState;
    float stateTimer;

    bool introCompleted;

    bool part2Done = false;

    /// <summary>
    /// Makes OnSpawn swallow exactly one accepted beat.
    /// </summary>
    bool skipNextSpawn = false;

    bool waitForBeatToEnter = false;

    float enterSceneSpeed;
    void Start ()
    {
        spawnPos = transform.localPosition;

        startPos = spawnPos + Vector3.up * 10;

        transform.localPosition = startPos;

        GetComponent<BeatListener>().onBeat += OnSpawnBeat;
        part3SpawnBeat.onBeat += OnPart3SpawnBeat;
        pattern.part2DoneEvent += OnPart2Done;
        Globals.player.GetComponent<MyCharacterController>().Killed += OnKilled;

	}

    public void ArenaIntroCompleted()
    {
        introCompleted = true;
    }

    void OnPart2Done()
    {
        part2Done = true;
    }

    void OnSpawnBeat()
    {
        if (!part2Done)
        {
            OnSpawn();
        }
    }

    void OnPart3SpawnBeat()
    {
        if (part2Done)
        {
            OnSpawn();
        }
    }

    public void SkipNextSpawnBeat()
    {
        skipNextSpawn = true;
    }

    void OnSpawn()
    {
        if (skipNextSpawn)
        {
            skipNextSpawn = false;
            return;
        }
        // Clearing the arm here limits each EnterScene call to one spawn event.
        if (introCompleted && waitForBeatToEnter)
        {
            waitForBeatToEnter = false;
            if (spawn != null)
            {
                spawn(this);
            }
        }
    }

    void OnKilled()
    {
        transform.localPosition = startPos;
        gameObject.SetActive(true);
        stateTimer = 0;
    }


    public override void LaserHit(Weapon laser)
    {
        // Hits while the cube is waiting for its beat are ignored entirely, so no cubeHit is
        // raised.
        if (waitForBeatToEnter)
        {
            return;
        }
        if (myState == EnterSceneState)
        {
            myState = RetreatState;
            stateTimer = 0;
        }
        base.LaserHit(laser);
    }

    void RetreatState()
    {
        stateTimer += Time.deltaTime;

        transform.Translate(Vector3.up * Time.deltaTime*20,Space.Self);

        if (stateTimer > 2)
        {
            gameObject.SetActive(false);
        }
    }

    public void EnterScene(float enterSpeed)
    {
        enterSceneSpeed = enterSpeed;
        // Reuses the death reset to move the cube back to the top and activate it.
        OnKilled ();
        myState = EnterSceneState;

        waitForBeatToEnter = true;
        stateTimer = 0;
    }

    void EnterSceneState()
    {
        if (waitForBeatToEnter)
        {
            return;
        }
        stateTimer += Time.deltaTime;

        // Reaches spawnPos after 1/enterSceneSpeed seconds; for example, a speed of 2 takes 0.5 s.
        transform.localPosition = Vector3.Lerp(startPos, spawnPos, stateTimer * enterSceneSpeed);
    }
	// Update is called once per frame
	void Update ()
    {
        if (myState != null)
        {
            myState();
        }
	}
}
