/*
 * A death modifier for this object's AudioSource. At death start it scales the volume, optionally
 * unmutes the source, and sets a downsample factor when its beat layer matches the active music
 * layer. EndDeathMod resets the factor and restores the volume, and EndDeathModFinished mutes the
 * source again if it was unmuted.
 */
using UnityEngine;

public class AudioDeathDownSample : AudioDeathMod {
    public float deathVolumeScale = 1;
    public float downSampleScale = 1;

    public bool unmuteOnDeath;

    float startVolume;
    AudioSource audioSource;
    int t = 0; 	

    const float downsampleValue = 75;

    // Use this for initialization
    void Start() {
        audioSource = GetComponent<AudioSource>();
        // Read before registering, so EndDeathMod restores the volume that was present at start.
        startVolume = audioSource.volume;
        base.Start();
    }

    float GetStartVolume()
    {
        return startVolume;
    }

    public override void StartDeathMod()
    {
        // A scale of exactly 1 leaves the volume untouched, both here and when ending.
        if (deathVolumeScale != 1.0f)
        {
            audioSource.volume = GetStartVolume() * deathVolumeScale;
        }
        if (unmuteOnDeath)
        {
            audioSource.mute = false;
        }

        // A beatLayer of -1 matches any layer. Otherwise it must equal the beatLayer on the active
        // music layer's AudioSyncLayer.
        if (beatLayer == -1 || beatLayer == Globals.beatMaster.GetActiveMusicLayer().GetComponent<AudioSyncLayer>().beatLayer)
        {
            // With scale 1 this is 1 + 75 = 76; with scale 0.5 it is 1 + 37 = 38, because the cast
            // truncates.
            downsample = 1 + (int)( downsampleValue * downSampleScale);
        }
    }
    public override void UpdateDeathMod(float fraction)
    {

    }
    public override void EndDeathMod()
    {
        downsample = 1;
        if (deathVolumeScale != 1.0f)
        {

            audioSource.volume = GetStartVolume();
        }
    }
    public override void EndDeathModFinished()
    {
        if (unmuteOnDeath)
        {
            audioSource.mute = true;
        }
    }



    public int downsample = 1;
    public int beatLayer = -1;

    void NOLONGERUSED_test_OnAudioFilterRead(float[] data, int channels)
    {
        if (downsample > 1)
        {
            // fill samples with the next valid audio data
            for (int i = 0; i < data.Length; i += 2)
            {
                data[i] = data[(i / downsample) * downsample];
                data[i + 1] = data[(i / downsample) * downsample + 1];
            }
        }
    }

    void Update(){

    }

}
