using UnityEngine;

public class UnMuteOnBeat : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GetComponent<BeatListener>().onBeat += OnBeat;
	}

	bool unmuted = false;

	void OnBeat()
	{
		// Unmutes the attached source on the first beat only.
		if (unmuted) return;

		GetComponent<AudioSource>().mute = false;
		unmuted = true;
	}

	// Update is called once per frame
	void Update () {
	
	}
}
