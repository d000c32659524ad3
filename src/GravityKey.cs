/*
 * Moves an object horizontally as the mirror image of the player's position between keyLeft and
 * keyRight, and on each beat flips it between two heights 4.9 units apart. Collecting the key
 * freezes the object and mutes testAudioSync; a respawn with no savepoint turns both back on.
 */
using UnityEngine;

public class GravityKey : MonoBehaviour
{
	public GateKey key;
	public Transform keyLeft;
	public Transform keyRight;
	
	public AudioSync testAudioSync;
	
	float timeSinceBeat = 0f;
	
	bool isUp = true;
	bool isActive = true;
	
	void Start () {
		key.keyCollectedEvent += OnKeyCollected;
		GetComponent<BeatListener>().onBeat += OnBeat;
		MyCharacterController character = Globals.player.GetComponent<MyCharacterController>();
		character.Respawned += OnRespawned;
	}
	
	void OnBeat () {
		if(isActive==true)
		{
			timeSinceBeat = 0f;
			
			isUp = !isUp;
		}
	}
	
	void OnKeyCollected () {
		isActive = false;
		testAudioSync.Mute();
	}
	
	void OnRespawned () {
		if(key.GetLatestSavepointActivated() == null)
		{
			isActive = true;
			testAudioSync.UnMute();
		}
	}
	
	void Update () {
		if(isActive==false)
			return;
		
		timeSinceBeat += Time.deltaTime;
		
		Vector3 keyPos = keyLeft.position;
		
		float playerFraction = Mathf.InverseLerp(keyLeft.position.x, keyRight.position.x, Globals.player.transform.position.x);
		// The position is mirrored: a player 25% of the way from left to right puts the object 75%
		// of the way.
		keyPos.x = Mathf.Lerp(keyLeft.position.x, keyRight.position.x, 1.0f-playerFraction);
		
		const float moveTime = 0.300f;
		const float keyMoveY = 4.900f;
		
		// Over 0.3 s after a beat, y slides down 4.9 units when isUp is true and back up when it
		// is false.
		float t = Mathf.InverseLerp(0.0f,moveTime,timeSinceBeat);
		
		float y = Mathf.Lerp(keyPos.y, keyPos.y-keyMoveY, t);
		
		if(isUp==false)
			y = Mathf.Lerp(keyPos.y-keyMoveY, keyPos.y, t);
		
		keyPos.y = y;
		
		this.transform.position = keyPos;
	}
}
