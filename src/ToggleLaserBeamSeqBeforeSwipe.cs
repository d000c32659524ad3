/*
 * On the listener's first beat, calls ToggleStartUpHack once on each listed laser sequence and
 * ignores later beats.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleLaserBeamSeqBeforeSwipe : MonoBehaviour 
{
	public BossGate layerswitch;
	public BeatListener listener;
	public List<LaserBeamWithScaleSequence> laserSequenceToToggle;

	private bool toggleDone = false;
	// Use this for initialization
	void Start () 
	{
		listener.onBeat += OnBeat;
	}
	
	void OnBeat () 
	{
		if (toggleDone)
		{
			return;
		}

		for (int ii = 0; ii < laserSequenceToToggle.Count; ii++)
		{
			// The flag is set inside the loop, so an empty list leaves it false and each later
			// beat tries again.
			toggleDone = true;
			laserSequenceToToggle[ii].ToggleStartUpHack();
		}
	}

	void Update () 
	{
		
	}
}
