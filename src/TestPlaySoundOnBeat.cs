using UnityEngine;

public class TestPlaySoundOnBeat : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GetComponent<BeatListener>().onBeat += OnBeat;
	}

	void OnBeat()
	{
		// Restarts the attached source on every beat.
		GetComponent<AudioSource>().Play();
	}

	// Update is called once per frame
	void Update () {
	
	}
}
