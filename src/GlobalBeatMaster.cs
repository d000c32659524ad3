using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The level's beat clock, on the music object. Its time is the play time of the music layers, so
/// the steps stay on the music. Each step raises onHighResBeat (unless a physics step already did),
/// onBeatPriority and onBeat, the last two with the step's index, 0 to 15.
/// </summary>
public class GlobalBeatMaster : MonoBehaviour
{
    public delegate void OnPitchSet(float pitch);
    public event OnPitchSet onPitchSet;

    public event Action<int> onBeatPriority;
    public event Action<int> onBeat;
    /// <summary>
    /// Raised once per step, from the physics step that reaches it when there is one, so it can
    /// come up to a physics step early but never after onBeat.
    /// </summary>
    public event Action onHighResBeat;
    public event Action onBeatReset;
    public event Action<int> newLayerSet;

    /// <summary>
    /// The music layers; each carries an AudioSyncLayer.
    /// </summary>
    public List<GameObject> musicLayers = new List<GameObject>();

    /// <summary>
    /// Music time advanced this frame, in seconds; read in a physics step, the music time of that
    /// step, as Time.deltaTime is.
    /// </summary>
    public float deltaTime { get { return Time.deltaTime * rate; } }

    // 140 bpm, the tempo PlayerReflectionBullet names. A step is an eighth note, 3/14 s, the time
    // a ball at 7 units per second takes to cross one 1.5-unit grid cell.
    const float stepLength = 60f / 140f / 2f;
    // Indices cycle through two 4/4 bars of eighths, as BeatListener's beatLength of 16 does.
    const int stepsPerCycle = 16;

    /// <summary>
    /// Music time since the last reset; negative while a start delay runs.
    /// </summary>
    float beatTimer;
    int stepCount;
    int highResCount;
    float highResTimer;
    /// <summary>
    /// Music seconds per frame second over the last frame.
    /// </summary>
    float rate = 1;

    List<int> activeLayers = new List<int> { 0 };
    int currentLayer = 0;

    AudioSource followedSource;
    float followedTime;

    void Awake()
    {
        Globals.beatMaster = this;
        Globals.musicTimeSinceLevelLoad = 0;
    }

    /// <summary>
    /// Step 0 comes after this many seconds of music time. Meant for the level's start, before the
    /// first step.
    /// </summary>
    public void SetStartBeatTimer(float seconds)
    {
        Restart(-seconds);
    }

    public void ResetGlobalBeat()
    {
        Restart(0);
        if (onBeatReset != null)
        {
            onBeatReset();
        }
    }

    void Restart(float time)
    {
        beatTimer = time;
        highResTimer = time;
        stepCount = 0;
        highResCount = 0;
    }

    /// <summary>
    /// Layers stay active once activated; the last one activated is the current one.
    /// </summary>
    public void ActivateBeatLayer(int layer)
    {
        if (!activeLayers.Contains(layer))
        {
            activeLayers.Add(layer);
        }
        currentLayer = layer;
        if (newLayerSet != null)
        {
            newLayerSet(layer);
        }
    }

    /// <summary>
    /// A negative layer stands for any layer.
    /// </summary>
    public bool GetBeatLayer(int layer)
    {
        return layer < 0 || activeLayers.Contains(layer);
    }

    public int GetCurrentBeatLayer()
    {
        return currentLayer;
    }

    /// <summary>
    /// The music layer with the highest beatLayer not above the current layer, or the first one
    /// when none is.
    /// </summary>
    public GameObject GetActiveMusicLayer()
    {
        GameObject best = musicLayers.Count > 0 ? musicLayers[0] : null;
        int bestLayer = int.MinValue;
        foreach (GameObject layer in musicLayers)
        {
            int beatLayer = layer.GetComponent<AudioSyncLayer>().beatLayer;
            if (beatLayer <= currentLayer && beatLayer > bestLayer)
            {
                best = layer;
                bestLayer = beatLayer;
            }
        }
        return best;
    }

    void Update()
    {
        float musicStep = MusicTimeStep();
        if (Time.deltaTime > 0)
        {
            rate = musicStep / Time.deltaTime;
        }
        Globals.musicTimeSinceLevelLoad += musicStep;
        beatTimer += musicStep;

        // Step n is due at n * stepLength; a long frame raises every step it passed, in order.
        while (beatTimer >= stepCount * stepLength)
        {
            int step = stepCount++;
            if (highResCount <= step)
            {
                highResCount = step + 1;
                RaiseHighResBeat();
            }
            if (onBeatPriority != null)
            {
                onBeatPriority(step % stepsPerCycle);
            }
            if (onBeat != null)
            {
                onBeat(step % stepsPerCycle);
            }
        }
        highResTimer = beatTimer;
    }

    /// <summary>
    /// Carries the music time on through the physics steps and announces a step the current
    /// physics step reaches, ahead of the frame that raises it.
    /// </summary>
    void FixedUpdate()
    {
        highResTimer += deltaTime;
        if (highResCount == stepCount && highResTimer >= stepCount * stepLength)
        {
            highResCount++;
            RaiseHighResBeat();
        }
    }

    void RaiseHighResBeat()
    {
        if (onHighResBeat != null)
        {
            onHighResBeat();
        }
    }

    /// <summary>
    /// How far the followed music played since the last frame; frame time while no music layer
    /// plays.
    /// </summary>
    float MusicTimeStep()
    {
        float frameStep = Time.deltaTime;
        float step = frameStep;
        AudioSource source = FindPlayingMusic();
        if (source != null && source == followedSource)
        {
            step = source.time - followedTime;
            if (step < 0)
            {
                // The clip looped back to its start, or was started again.
                step = source.time + (source.loop ? source.clip.length - followedTime : 0);
            }
        }
        else if (source != null)
        {
            // Music picked up this frame has played at most since the last frame, and at most for
            // its own time, e.g. 0 when it was started earlier in this frame.
            step = Mathf.Min(source.time, frameStep);
        }
        followedSource = source;
        followedTime = source != null ? source.time : 0;
        return step;
    }

    /// <summary>
    /// The active layer leads; another playing music layer stands in while it is silent.
    /// </summary>
    AudioSource FindPlayingMusic()
    {
        AudioSource source = PlayingSource(GetActiveMusicLayer());
        for (int i = 0; i < musicLayers.Count && source == null; i++)
        {
            source = PlayingSource(musicLayers[i]);
        }
        return source;
    }

    AudioSource PlayingSource(GameObject layer)
    {
        AudioSyncLayer syncLayer = layer ? layer.GetComponent<AudioSyncLayer>() : null;
        if (syncLayer)
        {
            foreach (AudioSync sync in syncLayer.GetAudioSyncSources())
            {
                // GetAudioClip stays null until the AudioSync has started with a clip on its first
                // source, and GetAudioSource is only safe after that.
                if (sync && sync.GetAudioClip() != null && sync.GetAudioSource().isPlaying)
                {
                    return sync.GetAudioSource();
                }
            }
        }
        return null;
    }
}
