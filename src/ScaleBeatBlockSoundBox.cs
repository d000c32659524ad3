/*
 * On a mute beat, if the player is inside this trigger and alive, it mutes one list of sources and
 * unmutes the other. The unmute beat or the player being killed reverses the swap. Entries are
 * counted per player collider, so several probes can be inside at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScaleBeatBlockSoundBox : MonoBehaviour {

	public List<AudioSource> audioToMute;
	public List<AudioSource> audioToUnmute;
	bool soundMuted;

	public BeatListener muteBeat;
	public BeatListener unmuteBeat;

	int playerProbesInside;

	// Use this for initialization
	void Start () {
		muteBeat.onBeat+=OnMute;
		unmuteBeat.onBeat+=OnUnmute;

		Globals.player.GetComponent<MyCharacterController>().Killed += OnKilled;

	}
	void OnKilled()
	{
		// Death restores the normal mix and forgets any probes counted inside.
		if(soundMuted)
			OnUnmute();

		playerProbesInside=0;
	}
	void OnMute()
	{

		if(playerProbesInside>0)
		{

			if(!Globals.player.GetComponent<MyCharacterController>().IsDead())
			{
				for(int i=0;i<audioToMute.Count;i++)
				{
					audioToMute[i].mute=true;
				}
				for(int i=0;i<audioToUnmute.Count;i++)
				{
					audioToUnmute[i].mute=false;
				}
				soundMuted=true;
			}
		}
		
	}

	void OnUnmute()
	{
		if(soundMuted)
		{
			for(int i=0;i<audioToMute.Count;i++)
			{
				audioToMute[i].mute=false;
			}
			
			for(int i=0;i<audioToUnmute.Count;i++)
			{
				audioToUnmute[i].mute=true;
			}

			soundMuted=false;
		}
	}
	void OnTriggerEnter2D(Collider2D coll)
	{
		if(coll.attachedRigidbody)
		{
			MyCharacterController player = coll.attachedRigidbody.GetComponent<MyCharacterController>();
			if(player)
			{
				playerProbesInside++;
			}
		}
	}

	void OnTriggerExit2D(Collider2D coll)
	{
		if(coll.attachedRigidbody)
		{
			MyCharacterController player = coll.attachedRigidbody.GetComponent<MyCharacterController>();
			if(player)
			{
				playerProbesInside--;
				// Clamped so an exit without a matching enter cannot leave the count negative.
				if(playerProbesInside<0)
				playerProbesInside=0;
			}
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
