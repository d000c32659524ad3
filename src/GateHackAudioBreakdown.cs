/*
 * Breaks down a list of AudioSources handed in by SetAudioSources. After StartBreakDown, each
 * frame wobbles their pitch and fades their volume over stopTime seconds, then stops them and
 * restores pitch 1. SetAudioSources must be called before a breakdown runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GateHackAudioBreakdown : MonoBehaviour {

	bool isBreakingDown;
	float breakdownProgress;

	List<AudioSource> sources;
	public float stopTime = 2;

	public float wobbleSpeed = 80;
	public float wobbleStrength = 0.5f;
	public float volumeScale = 0.5f;

	public void SetAudioSources(List<AudioSource> newSources)
	{
		sources = newSources;
	}

	public void StartBreakDown()
	{
		isBreakingDown = true;
		breakdownProgress = 0;
	}

	/// <summary>
	/// Rounds a sine into a square wave of 0 or 1.
	/// </summary>
	float square(float speed)
	{
		return Mathf.Round (Mathf.Sin(Time.time * speed)*0.5f+0.5f); 
	}

	void Update () {
		if (isBreakingDown) {

			// Progress runs from 0 to 1 over stopTime; with stopTime 2 it reaches 0.5 after one
			// second.
			breakdownProgress += Time.deltaTime / stopTime;

			if (breakdownProgress < 1) {
				for (int i = 0; i < sources.Count; ++i) {
					AudioSource source = sources [i];
					// Pitch sinks by the progress under a sine wobble; at progress 0.5 and
					// strength 0.5 it swings between 0 and 1.
					source.pitch = 1 + Mathf.Sin (Time.time * wobbleSpeed) * wobbleStrength - breakdownProgress;
					// Volume falls linearly from 0.8 times volumeScale to 0.
					source.volume = Mathf.Lerp(0.8f*volumeScale, 0, breakdownProgress);
				}
			} else {
				isBreakingDown = false;
				for (int i = 0; i < sources.Count; ++i) {
					AudioSource source = sources [i];
					source.Stop ();
					source.pitch = 1;
				}
			}

		}
	}
}
