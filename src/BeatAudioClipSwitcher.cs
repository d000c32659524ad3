using UnityEngine;
using System.Collections.Generic;

public class BeatAudioClipSwitcher : MonoBehaviour {

	public List<AudioClip> clips;
	public BeatListener beatListener;
	/// <summary>
	/// -1 means no beat since start or reset, so the next beat selects clip 0 (current until then).
	/// </summary>
	private int index = -1;

	private void Start() {
		beatListener.onBeat += OnBeat;
		beatListener.onReset += OnReset;
	}

	private void OnReset() {
		index = -1;
	}

	private void OnBeat() {
		if(index == -1) {
			index = 0;
		} else  {
			// Wraps past the last clip back to the first.
			index = (index + 1) % clips.Count;
		}
	}

	public AudioClip GetCurrentClip() {
		return clips[Mathf.Max(index, 0)];
	}
}
