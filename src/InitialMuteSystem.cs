/*
 * Starts bassTrigger and _1Layer muted. On the first beat it unmutes both and mutes
 * _1LayerNoGravity.
 */
using UnityEngine;

public class InitialMuteSystem : MonoBehaviour {
	public AudioSource bassTrigger;
	public AudioSource _1Layer;
	public AudioSource _1LayerNoGravity;

	void Start () {
		bassTrigger.mute = true;
		_1Layer.mute = true;
	    GetComponent<BeatListener>().onBeat += OnBeat;
	}

	bool unmuted = false;

	void OnBeat()
	{
		// Later beats are ignored, so the swap happens only once.
		if (unmuted) return;
		unmuted = true;

		_1Layer.mute = false;
		bassTrigger.mute = false;
		_1LayerNoGravity.mute = true;
	}

	// Update is called once per frame
	void Update () {
		
	}
}
