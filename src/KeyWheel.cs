/*
 * A wheel carrying a key and a ring of killer spheres, driven by several BeatListeners. Rotate
 * beats queue a fifth of a turn each, which UpdateRotate plays out. Reveal and hide beats switch
 * between the key following keyTarget and the key sitting at its start position, and between armed
 * and disarmed spheres. Other beats stop or restart the wheel audio and mute the key loop.
 * Collecting the key disarms the spheres, turns on the key's tilt and mutes its loop, and a
 * respawn with no savepoint undoes the mute and the tilt.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyWheel : MonoBehaviour {
	public GateKey key;
	public Transform keyTarget;
	public BeatListener rotateBeat,revealKeyBeat,hideKeyBeat,disableBeat,muteKeyLoopBeat;
	public BeatListener initialStopKeyWheelAudio,startDelayedKeyWheelAudio;
	public AudioSource keyWheelAudio;
	
	public List<Transform> spheres;
	
	public AudioSource keyLoopToMute;
	
	int index;
	float currentFrac = 0.0f;
	float rotAdd = 0.0f;
	bool keyFollowActive=false;
	Vector3 keyStartPos;
	bool spheresEnabled = true;
	Killer[] killersArray;
	Renderer[] killersRenderers;
	AudioSync keyLoopToMute_audiosync;
	bool muteKeyOnBeat=false;
	
	bool keyHasBeenCollectedAtLeastOnce=false;

	void Start () {
		
		rotateBeat.onBeat += OnRotate;
		revealKeyBeat.onBeat += OnRevealKey;
		hideKeyBeat.onBeat += OnHideKey;
		disableBeat.onBeat += OnDisableBeat;
		muteKeyLoopBeat.onBeat += OnMuteKeyLoop;
		key.keyCollectedEvent += OnKeyCollected;
		
		initialStopKeyWheelAudio.onBeat += () => {
			keyWheelAudio.Stop();
		};
		startDelayedKeyWheelAudio.onBeat += () => {
			keyWheelAudio.Stop();
			keyWheelAudio.Play();
		};
		
		keyStartPos = key.transform.position;
		
		MyCharacterController character = Globals.player.GetComponent<MyCharacterController>();
		character.Respawned += OnRespawned;
		
		key.SetRotationActive(false);
		
		
		// Both arrays run parallel to spheres, so index i refers to the same sphere in each.
		killersArray = new Killer[spheres.Count];
		
		for(int i=0;i<spheres.Count;i++)
			killersArray[i] = spheres[i].GetComponent<Killer>();
		
		killersRenderers = new Renderer[spheres.Count];
		
		for(int i=0;i<spheres.Count;i++)
			killersRenderers[i] = spheres[i].GetComponent<Renderer>();
		
		keyLoopToMute_audiosync = keyLoopToMute.GetComponent<AudioSync>();
	}
	
	void OnRespawned () {
		// Before the first pickup there is no mute or rotation change to undo.
		if(keyHasBeenCollectedAtLeastOnce==false)
			return;
		
		if(key.GetLatestSavepointActivated() == null && !key.IsKeyInUse())
		{
			keyLoopToMute_audiosync.UnMute();
			muteKeyOnBeat=false;
			key.SetRotationActive(false);
		}
	}
	
	void OnMuteKeyLoop () {
		if(muteKeyOnBeat==true)
		{
			muteKeyOnBeat=false;
			keyLoopToMute_audiosync.Mute();
		}
	}
	
	void OnKeyCollected () {
		OnHideKey();
		key.SetRotationActive(true);
		keyHasBeenCollectedAtLeastOnce=true;
		keyLoopToMute_audiosync.Mute();
	}
	
	void OnDisableBeat () {
		// Deactivating the object also stops Update, so rotation and key placement stop.
		gameObject.SetActive(false);
		return;
	}

	void OnRotate () {
		index++;
		
		if(index >= 5)
			index=0;
		
		// Each beat queues 0.2 turn, and UpdateRotate plays it out at 2 turns per second, taking
		// 0.1 s.
		rotAdd+=0.2f;
	}

	void OnRevealKey () {
		keyFollowActive=true;
		
		// Spheres are armed again only while the key is still free.
		if(key.IsKeyCollected()==false && key.IsKeyInUse()==false)
		{
			for(int i=0;i<killersArray.Length;i++)
			{
				killersRenderers[i].enabled=true;
				killersArray[i].SetKillerEnabled(true);
			}
		}
	}

	void OnHideKey () {
		keyFollowActive=false;
		
		
		
		for(int i=0;i<killersArray.Length;i++)
		{
			killersRenderers[i].enabled=false;
			killersArray[i].SetKillerEnabled(false);
		}
	}
	
	void UpdateRotate () {
		float add = Time.deltaTime*2f;
		
		// Capping add at the queued amount keeps rotAdd from going negative; currentFrac keeps the
		// total turns made.
		if(add>rotAdd)
			add = rotAdd;
		
		rotAdd-=add;
		
		currentFrac+=add*1f;
		
		Vector3 euler = transform.localRotation.eulerAngles;
		
		euler.z = -currentFrac*360f;
		
		transform.localRotation = Quaternion.Euler(euler);
	}
	
	void UpdateKeyPos () {
		// A free key follows keyTarget while revealed and otherwise sits at the start position
		// taken in Start; a carried or used key is left to GateKey.
		if(key.IsKeyCollected()==false && key.IsKeyInUse()==false)
		{
			if(keyFollowActive)
			{
				key.transform.position = keyTarget.transform.position;
			}
			else
			{
				key.transform.position = keyStartPos;
			}
		}
	}

	void Update () {
		UpdateRotate();
		UpdateKeyPos();
	}
}
