/*
 * Starts this object's AudioSync whenever its BeatListener fires, and also unmutes it when
 * unMuteOnPlay is set.
 */
using UnityEngine;

public class StartSoundOnBeat : MonoBehaviour {

    public bool unMuteOnPlay = false;

    // Use this for initialization
    void Start () {
        GetComponent<BeatListener>().onBeat += OnBeat;
    }

    void OnBeat()
    {
        AudioSync sync = GetComponent<AudioSync>();
        if (sync)
        {
            if (!unMuteOnPlay)
            {
                sync.Play();
            }
            else
            {
                // Play does nothing if the sync is already playing, but UnMute still clears muting
                // and may restart the fade-in.
                sync.Play();
                sync.UnMute();
            }
        }
    }

    // Update is called once per frame
    void Update () {
	}
}
