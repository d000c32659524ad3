/*
 * Drives all AudioSources on this GameObject as one unit. Start records each source's starting
 * volume and pitch. Play, Stop, Mute and UnMute switch the sources, while Update advances fades. A
 * fade moves a shared fraction between 0 and 1, and SetVolume maps that fraction either to each
 * source's volume or to the cutoff of optional low- and high-pass filters. Global pitch changes
 * multiply each recorded start pitch. An AudioSyncLayer can collect this object by layer number. A
 * player death in mirror mode stops the sources and blocks later Play calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSync : MonoBehaviour {

	/// <summary>
	/// When false, Mute with a positive fadeOutTime does nothing, and UnMute only clears the mute
	/// flags without fading in.
	/// </summary>
	public bool fadeOnMutes = true;

    /// <summary>
    /// Seconds for a full 0 to 1 fade; zero or below skips fading in on Play and UnMute.
    /// </summary>
    public float fadeInTime;
    /// <summary>
    /// Seconds for a full 1 to 0 fade; zero or below makes Mute hard-mute the sources instead.
    /// </summary>
    public float fadeOutTime;

    /// <summary>
    /// When true, UnMute fades in from the current fraction instead of restarting at silence.
    /// </summary>
    public bool dontResetVolumeOnUmute = false;

    // if the player dies inside mirror mode, dont stop the music
    public bool dontStopOnMirrorDeath = false;

    /// <summary>
    /// Sends fades to the filter cutoffs instead of the source volumes; SetVolume then leaves
    /// source volumes untouched.
    /// </summary>
    public bool fadeWithFilter = false;
    public AudioLowPassFilter lowPassFilter;
    public AudioHighPassFilter highPassFilter;

    bool isPlaying;
    bool fadingIn;
    bool fadingOut;

    /// <summary>
    /// Any value other than -1 replaces every source's pitch in Start, before that pitch is
    /// recorded as the source's start pitch.
    /// </summary>
    public float overrideStartPitch = -1;

    /// <summary>
    /// Layer number matched against AudioSyncLayer.beatLayer in Start; -1 joins no layer.
    /// </summary>
    public int addToAudioLayer = -1;

    public bool fadeInOnPlay = true;

    /// <summary>
    /// These lists run parallel to audioSources by index, and SetVolume and OnPitchSet walk them
    /// with the same counter.
    /// </summary>
    List<float> startVolumes = new List<float>();
    List<float> startPitches = new List<float>();
    
    /// <summary>
    /// Current fade position, from 0 (silent or lowest cutoff) to 1 (full).
    /// </summary>
    float currentVolumeFraction = 1.0f;

    /// <summary>
    /// Multiplier set by SetVolumeScale, applied on top of the fade fraction.
    /// </summary>
    float scaleFromOutside = 1.0f;

    /// <summary>
    /// Cutoff range used when fading with filters: a curved value of 0 gives freqFilterStart and 1
    /// gives freqFilterEnd.
    /// </summary>
    public float freqFilterStart = 10;
    public float freqFilterEnd = 20000;
    /// <summary>
    /// Exponent applied to the fade fraction before it picks a cutoff; with 2, a fraction of 0.5
    /// lands 0.25 of the way along the range.
    /// </summary>
    public float filterCurvePower = 2;

    AudioSource[] audioSources;
    AudioClip clip0;

    /// <summary>
    /// Set by OnKilled in mirror mode and never cleared in this class, so Play stays blocked from
    /// then on.
    /// </summary>
    bool playerKilledInMirror;

    // Use this for initialization
    void Start () {

        // These handlers read audioSources, which is filled further down in this same method.
        Globals.player.GetComponent<MyCharacterController>().Killed += new MyCharacterController.PlayerKilledHandler(OnKilled);

        Globals.beatMaster.onPitchSet += new GlobalBeatMaster.OnPitchSet(OnPitchSet);

        // Joins the first music layer whose AudioSyncLayer has the matching number; the break
        // keeps it from joining more than one.
        if (addToAudioLayer > -1)
        {
            foreach (GameObject layer in Globals.beatMaster.musicLayers)
            {
                AudioSyncLayer sync = layer.GetComponent<AudioSyncLayer>();
                if (sync && sync.beatLayer == addToAudioLayer)
                {
                    sync.AddAudioObject(this);
                    break;
                }
            }
        }

        // The order of these sources fixes the index used in the start lists.
        audioSources = GetComponents<AudioSource>();

        int counter = 0;
        foreach (AudioSource source in audioSources)
        {
            startVolumes.Add(source.volume);

            if (overrideStartPitch != -1)
            {
                source.pitch = overrideStartPitch;
            }

            startPitches.Add(source.pitch);
            counter++;
        }

        // Caches the first clip so AudioSyncLayer can check its load state.
        if (audioSources.Length > 0)
        {
            clip0 = audioSources[0].clip;
        }
    }

    /// <summary>
    /// Expects Start to have found at least one AudioSource.
    /// </summary>
    public AudioSource GetAudioSource()
    {
        return audioSources[0];
    }

    public AudioClip GetAudioClip()
    {
        return clip0;
    }

    /// <summary>
    /// Stops the sources only when the death happens in mirror mode and dontStopOnMirrorDeath is
    /// off; deaths outside mirror mode leave playback alone.
    /// </summary>
    void OnKilled()
    {
        if (dontStopOnMirrorDeath)
        {
            return;
        }

        if (MirrorModeManager.mirrorModeActive)
        {
            playerKilledInMirror = true;
            foreach (AudioSource source in audioSources)
            {
                source.Stop();
            }
        }
    }

    /// <summary>
    /// Scales each recorded start pitch: a global pitch of 1.5 on a source that started at 0.8
    /// gives 1.2.
    /// </summary>
    void OnPitchSet(float pitch)
    {
        int counter = 0;
        foreach (AudioSource source in audioSources)
        {
            source.pitch = pitch * startPitches[counter];
            counter++;
        }
    }

	/// <summary>
	/// Overwrites every recorded start volume with one value, which takes effect on the next
	/// SetVolume call.
	/// </summary>
	public void SetNewStartVolume(float vol)
	{
		for (int i = 0; i < startVolumes.Count; ++i) {
			startVolumes[i] = vol;
		}
	}

    /// <summary>
    /// The isPlaying guard keeps repeat calls from restarting sources or the fade; sources already
    /// playing keep running.
    /// </summary>
    public void Play()
    {
        if(playerKilledInMirror)
        {
            return;
        }

        if (isPlaying == false)
        {
            foreach (AudioSource source in audioSources)
            {
                if (!source.isPlaying)
                {
                    source.Play();
                }
            }
            isPlaying = true;
            fadingOut = false;

            if (fadeInTime > 0 && fadeInOnPlay)
            {
                fadingIn = true;
                SetVolume(0);
                currentVolumeFraction = 0;
            }
        }
    }

    /// <summary>
    /// Stops the sources even when isPlaying is already false; clearing the flag lets the next Play
    /// start them again.
    /// </summary>
    public void Stop()
    {
        foreach (AudioSource source in audioSources)
        {
            source.Stop();
        }

        if (isPlaying == true)
        {
            isPlaying = false;
        }
    }

    public void Mute()
    {
        // With no fade-out time the sources mute at once. With one, Update lowers the fraction
        // over fadeOutTime but never sets the mute flag.
        if (fadeOutTime <= 0)
        {
            foreach (AudioSource source in audioSources)
            {
                source.mute = true;
            }
        }
        else if (fadeOutTime > 0 && fadeOnMutes)
        {
            fadingIn = false;
            fadingOut = true;
        }
    }

    /// <summary>
    /// Clears the mute flag first so that a fade-in can be heard.
    /// </summary>
    public void UnMute()
    {
        foreach (AudioSource source in audioSources)
        {
            source.mute = false;
        }

        if (fadeInTime > 0 && fadeOnMutes)
        {
            fadingIn = true;
            fadingOut = false;

            if (!dontResetVolumeOnUmute)
            {
                currentVolumeFraction = 0;
                SetVolume(0);
            }
        }
    }

    public void SetVolumeScale(float scale)
    {
        scaleFromOutside = scale;
        SetVolume(currentVolumeFraction);
    }

    /// <summary>
    /// True while fading out, or once the fraction has reached 0.
    /// </summary>
    public bool IsFadingOrFadedOut()
    {
        return (fadingOut || currentVolumeFraction == 0);
    }

    /// <summary>
    /// With fraction 0.5, curve power 2, scale 1 and the default range, the cutoff is Lerp(10,
    /// 20000, 0.25), about 5007.
    /// </summary>
    void SetVolume(float volumeFraction)
    {
        if (fadeWithFilter)
        {
            if (lowPassFilter != null || highPassFilter != null)
            {
                float volPow = Mathf.Pow(volumeFraction, filterCurvePower) * scaleFromOutside;
                float freqValue = Mathf.Lerp(freqFilterStart, freqFilterEnd, volPow);

                if (lowPassFilter != null)
                {
                    lowPassFilter.cutoffFrequency = freqValue;
                }

                if (highPassFilter != null)
                {
                    highPassFilter.cutoffFrequency = freqValue;
                }
            }
        }
        else
        {
            int counter = 0;
            foreach (AudioSource source in audioSources)
            {
                // A source with start volume 0.6 at fraction 0.5 and scale 1 gets 0.3.
                source.volume = startVolumes[counter] * volumeFraction * scaleFromOutside;
                counter++;
            }
        }
    }

    /// <summary>
    /// Runs at most one fade per frame, and fade-in wins if both flags are set. A fadeInTime of 2
    /// adds 0.5 per second, clamped at 1, and the flag drops at the limit.
    /// </summary>
    void UpdateFade()
    {
        if (fadingIn)
        {
            float fractionPerSecond = 1.0f / fadeInTime;
            currentVolumeFraction = Mathf.Min(1, currentVolumeFraction + fractionPerSecond * Time.deltaTime);
            SetVolume(currentVolumeFraction);
            if (currentVolumeFraction >= 1.0f)
            {
                fadingIn = false;
            }
        }
        else if (fadingOut)
        {
            float fractionPerSecond = 1.0f / fadeOutTime;
            currentVolumeFraction = Mathf.Max(0, currentVolumeFraction - fractionPerSecond * Time.deltaTime);
            SetVolume(currentVolumeFraction);
            if (currentVolumeFraction <= 0)
            {
                fadingOut = false;
            }
        }
    }

	// Update is called once per frame
	void Update () {
        UpdateFade();
	}
}
