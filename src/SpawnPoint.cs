/*
 * Acts as a level-entry savepoint that places the player when the scene starts. It runs a timed
 * reveal: control is paused and a black screen and invisible floor cover the start, then control
 * resumes once the player has landed. On a mirror respawn it instead puts the player on ground
 * near mirrorSpawnPoint, plays the spawn sound and shrinks a spawn effect.
 */
using UnityEngine;

public class SpawnPoint : Savepoint {

    public Renderer blackScreen;
    public GameObject invisibleFloor;
    public bool dontSpawn = false;
	public Transform mirrorSpawnPoint;
	public Transform mirrorSpawnEffect;
	public AudioSource mirrorSpawnSound;
    public AudioSource mirrorTrack;

	private MyCharacterController _player;
	private VisualShapes player_visualShapes;
	float timer = 0f;
	float playerOnGroundTimer = 0f;
	bool playerOnGround = false;
	bool characterSpawned = false;
    float mirrorSpawnTimer = 0f;
	bool spawnScriptActive = true;
	bool firstUpdate = true;

	// Use this for initialization
	void Start () {
        if (Globals.player == null) return;
		_player = Globals.player.GetComponent<MyCharacterController>();
		// Control stays paused until Update sees the player settle on the ground.
		_player.PauseControl();

		player_visualShapes = _player.visualPlayer.GetComponent<VisualShapes>();
        Vector3 spawnPos = transform.position;
        spawnPos.z = 0;
	    // The default spawn point is 2 units above the invisible floor, at z 0.
	    spawnPos.y = invisibleFloor.transform.position.y + 2;

		if (MirrorModeManager.respawnFromMirror)
		{
			spawnPos = _player.GetProperGroundSpawnPos (mirrorSpawnPoint.position, true);
			mirrorSpawnSound.Play ();



            if (PlayerAudio.leftOverMirrorDeathSound != null)
            {
                AudioSync audiosync = PlayerAudio.leftOverMirrorDeathSound.GetComponent<AudioSync>();
                audiosync.fadeOutTime = 2;
                audiosync.Mute();
            }
            // A mirror respawn always runs the full spawn sequence, whatever dontSpawn was set to.
            dontSpawn = false;

            if (mirrorTrack)
            {
                mirrorTrack.Stop();
                // Stop before Play restarts the track from its beginning.
                mirrorTrack.Play();
                mirrorTrack.mute = false;
            }
        }

        _player.transform.position = spawnPos;
        if (dontSpawn && !MirrorModeManager.respawnFromMirror)
        {
            if (mirrorSpawnEffect != null)
            {
                mirrorSpawnEffect.GetComponent<Renderer>().enabled = false;
            }

            Globals.Camera.GetComponent<CameraScript>().targetObject = gameObject;
        }
        GetComponent<Renderer>().enabled = false;

		// With dontSpawn, the black screen is enlarged and the camera follows this object; Update
		// hides the screen after 0.75 s and returns before the spawn sequence, so control is not
		// resumed here.
		if(dontSpawn) blackScreen.transform.localScale = new Vector3(35f, 35f, 1);
	}
	
	// Update is called once per frame
	void Update () {

		if (spawnScriptActive == false)
			return;

        if (MirrorModeManager.respawnFromMirror)
        {
			player_visualShapes.SetVisualState (VisualPlayer.VisualState.respawn);
            if (mirrorSpawnEffect != null)
            {
				// Lerp clamps, so the scale goes from 30 at 0 s, through 15.375 at 0.125 s, to
				// 0.75 from 0.25 s onward.
				mirrorSpawnEffect.localScale = Vector3.Lerp (new Vector3 (30f, 30f, 1f), new Vector3 (0.75f, 0.75f, 0.75f), mirrorSpawnTimer / 0.25f);
            }
        }

        mirrorSpawnTimer += Time.deltaTime;
		timer += Time.deltaTime;
        if (dontSpawn)
        {
            if (timer > 0.75f && blackScreen.enabled == true)
            {
                blackScreen.enabled = false;
            }
            return;
        }
		
		if(!characterSpawned) 
		{
			// Resetting the timer makes the landing check below count from the moment of the
			// reveal.
			if(timer > 0.1f) // Change renderer
			{
				blackScreen.enabled = false;
				invisibleFloor.SetActive(false);
				characterSpawned = true;
				timer = 0;
			}
		} 
		else 
		{
			// The 0.25 s grace period comes before any ground check; playerOnGround latches once
			// set, and 0.1 s of ground time after that resumes control and ends this script's
			// updates.
			if(timer > 0.25f && _player.IsOnGround())
			{
				playerOnGround = true;
			}
			if(playerOnGround) 
			{
				playerOnGroundTimer += Time.deltaTime;
				if(playerOnGroundTimer > 0.1f)
				{
					_player.ResumeControl();
					spawnScriptActive = false;

					if (mirrorSpawnEffect != null)
					{
						mirrorSpawnEffect.GetComponent<Renderer> ().enabled = false;
					}
				}
			}
		}
	}
}
