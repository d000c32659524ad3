/*
 * Groups AudioSync objects under one beat layer number and forwards Play, Stop, Mute and UnMute to
 * each of them in list order. The list is filled from AudioSync children in Start and from objects
 * that call AddAudioObject. An object added twice receives every call twice. When the beat master
 * announces a different layer and stopOnDifferentLayer is set, the whole group stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSyncLayer : MonoBehaviour {

    public int beatLayer = -1;
    public bool stopOnDifferentLayer;

    List<AudioSync> audioObjects = new List<AudioSync>();

	/// <summary>
	/// Returns the live list, so a caller that edits it changes this layer's membership.
	/// </summary>
	public List<AudioSync> GetAudioSyncSources()
    {
        return audioObjects;
    }

    public void AddAudioObject(AudioSync sync)
    {
        audioObjects.Add(sync);
    }

    /// <summary>
    /// Logs an error for any clip that is not loaded yet, but still calls Play on it.
    /// </summary>
    public void Play()
    {
        for (int i = 0; i < audioObjects.Count; ++i)
        {
            AudioSync sync = audioObjects[i];
            AudioDataLoadState loadState = sync.GetAudioClip().loadState;
            if(loadState != AudioDataLoadState.Loaded)
            {
                Debug.LogErrorFormat(sync, "AudioSync {0} is not loaded, loadState is {1}", sync.gameObject.name, loadState);
            }
            sync.Play();
        }
    }

    public void Stop()
    {
        for (int i = 0; i < audioObjects.Count; ++i)
        {
            AudioSync sync = audioObjects[i];
            sync.Stop();
        }
    }

    public void Mute()
    {
        for (int i = 0; i < audioObjects.Count; ++i)
        {
            AudioSync sync = audioObjects[i];
            sync.Mute();
        }
    }

    public void UnMute()
    {
        for (int i = 0; i < audioObjects.Count; ++i)
        {
            AudioSync sync = audioObjects[i];
            sync.UnMute();
        }
    }

    void FixedUpdate()
    {
    }

    /// <summary>
    /// Handles the beat master's layer change; a matching index leaves the group playing.
    /// </summary>
    void NewLayerSet(int index)
    {
        if(index != beatLayer)
        {
            if(stopOnDifferentLayer)
            {
                Stop();
            }
        }
    }

    void Start()
    {
        AudioSync[] syncs = GetComponentsInChildren<AudioSync>();

        foreach(AudioSync sync in syncs)
        {
            audioObjects.Add(sync);
        }

        Globals.beatMaster.newLayerSet += NewLayerSet;
    }
	
}
