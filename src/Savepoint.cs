/*
 * Acts as a checkpoint trigger: when the player touches it, it records its global ID as the
 * current checkpoint and informs the key the player carries. It also queues a save sound that
 * plays on the next beat. In the mirrored camera view it switches itself off, unless the object is
 * a SpawnPoint.
 */
using UnityEngine;

public class Savepoint : MonoBehaviour {

	public bool spawnPlayerOnGround = true;
    public bool invisible = false;
    public bool dontIncludeInCheat = false;
    public bool onlySaveOnce = false;
    public bool upsideDown = false;

    /// <summary>
    /// Stays -1 until SetGlobalSavepointID assigns it.
    /// </summary>
    private int globalSavePointID = -1;
	private AudioSource saveSound;
	private Color startColor, activatedColor;
	private float activatedEffectTimer;
	private bool playActivationSound;
	private MyCharacterController player;
	private Collider2D playerCollider2D;
    private bool hasSavedHere;

	// Use this for initialization
	void Start () {
		// The sound object is parented and placed here so it plays from the savepoint's position.
		GameObject saveSoundObject = Instantiate(Resources.Load("Prefabs/Sounds/Levelsystem/Save")) as GameObject;
		saveSoundObject.transform.parent = transform;
		saveSoundObject.transform.position = transform.position;
		saveSound = saveSoundObject.GetComponent<AudioSource>();
		activatedColor = Color.grey;
		activatedColor.a = 0.1f;
		Globals.beatMaster.onBeat += OnBeat;
        if (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored())
        {
            this.gameObject.SetActive(false);
        }
		player = Globals.player.GetComponent<MyCharacterController>();
		playerCollider2D = player.colliderObject.GetComponent<Collider2D>();
    }

    void OnEnable()
    {
        // The SpawnPoint check lets that subclass stay enabled in the mirrored view while plain
        // savepoints switch off.
        if (Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored() && gameObject.GetComponent<SpawnPoint>() == null)
        {
            this.gameObject.SetActive(false);
        }
    }
	
	void OnBeat(int index)
	{
		// Playback waits for the beat event. The flag is cleared even when invisible suppresses
		// the sound, so one activation yields at most one play.
		if(playActivationSound) 
		{
			if(saveSound && !invisible)
			{
				saveSound.Play();
			}
			playActivationSound = false;
		}
	}
	
	void FixedUpdate()
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
        if (invisible) return;

        if (Globals.levelsManager.GetCurrentCheckPoint() != globalSavePointID)
        {
        }
        else
        {
            // Save sets this to 1; at 1.5 per second it drops below zero after about 0.67 s, and
            // it only counts down while this savepoint is the current checkpoint.
            if (activatedEffectTimer >= 0)
            {
                activatedEffectTimer -= Time.deltaTime * 1.5f;
            }
        }
	}
	
	public int GetGlobalSavepointID()
	{
		return globalSavePointID;
	}

    public void SetGlobalSavepointID(int id)
    {
        globalSavePointID = id;
    }

    public void Save() 
	{
		// With onlySaveOnce, a second call returns before touching the checkpoint or the sound.
		if (onlySaveOnce && hasSavedHere)
		{
			return;
		}
        hasSavedHere = true;
		Globals.levelsManager.SetCurrentCheckpoint( globalSavePointID );
		playActivationSound = true;
        activatedEffectTimer = 1f;
	}
	
	void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider == playerCollider2D) 
		{
			// Save runs before the key check, so the current checkpoint normally equals this ID;
			// the key comparison then asks whether the key has already seen this savepoint.
			if(Globals.levelsManager.GetCurrentCheckPoint() != globalSavePointID) 
			{
				Save();
			}
			if( player.HasKey() )
			{
				bool keyActivateNewSave = false;
				GateKey key = player.GetCurrentKey();
				// A null result means the key has not recorded any savepoint yet.
				if(key.GetLatestSavepointActivated() == null || key.GetLatestSavepointActivated().globalSavePointID != Globals.levelsManager.GetCurrentCheckPoint())
				{
					keyActivateNewSave = true;
					key.SavePointActivated(this);
				}
			
				if(keyActivateNewSave) playActivationSound = true;
			}
		}
	}
	
	public void PlayerSpawnedAtThisSavepoint()
	{
	}
	
	void Awake()
	{
	}
}
