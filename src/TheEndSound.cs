/*
 * Keeps an end sound playing through a scene load: the object detaches to the root, survives the
 * load, and destroys itself once another level is loaded and its audio has stopped. The static
 * methods act on the AudioSource of the instance that started last.
 */
using UnityEngine;

public class TheEndSound : MonoBehaviour {

 	static AudioSource endAudio;

 	int levelID;
    bool isPlaying;
    bool levelHasLoaded;

    // Use this for initialization
	void Start () {
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
		levelID = Application.loadedLevel;
		endAudio = GetComponent<AudioSource>();
	}
	
	public static void StopEndSound() {
		if (endAudio) {
			endAudio.Stop();
		}
	}

	public static bool EndSoundPlaying() {
		if (endAudio && endAudio.isPlaying) return true;
		else return false;
	}
	
	// Update is called once per frame
	void Update () {

		if(Application.loadedLevel != levelID) {
			levelHasLoaded = true;
		}

		if(levelHasLoaded && !GetComponent<AudioSource>().isPlaying) {
			Destroy(gameObject);
		}
	
	}
}
