/*
 * On each onBeat from a BeatListener, mutes or unmutes either an AudioSync or this object's
 * AudioSource, as unmuteInstead and useAudioSync choose.
 */
using UnityEngine;

public class MuteSoundOnBeat : MonoBehaviour {

    public bool unmuteInstead = false;

    public BeatListener targetListener = null;

    public bool useAudioSync = false;

    public AudioSync audioSync;

	// Use this for initialization
	void Start () {
        // If targetListener is set, it replaces the BeatListener on this object.
        BeatListener listener = GetComponent<BeatListener>();

        if (targetListener)
            listener = targetListener;

        listener.onBeat += OnBeat;
	}

    /// <summary>
    /// Only an assigned targetListener is unsubscribed.
    /// </summary>
    void OnDestroy()
    {
        if (targetListener)
            targetListener.onBeat -= OnBeat;
    }

    void OnBeat()
    {
        if (useAudioSync)
        {
            if (!unmuteInstead)
            {
                // Going through AudioSync lets its fade settings apply.
                audioSync.Mute();
            }
            else
            {
                audioSync.UnMute();
            }
        }
        else
        {
            // Without an AudioSource, the beat does nothing.
            AudioSource source = GetComponent<AudioSource>();
            if (source)
            {
                if (!unmuteInstead)
                {
                    source.mute = true;
                }
                else
                {
                    source.mute = false;
                }
            }
        }
    }
}
