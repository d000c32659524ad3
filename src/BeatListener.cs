/*
 * Counts global beats in a bar of beatLength steps. It raises onBeat when the count reaches the
 * next step listed in beatIds, the beat master reports beatLayer as on, and the listener is
 * active. Steps are matched in list order, so beatIds must be ascending for all of them to fire
 * within one bar. A global reset rewinds both the count and the list position and raises onReset.
 * With loop off, the listener stops for good after the last listed step fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class BeatListener : MonoBehaviour
{
    public delegate void OnBeat();
    public event OnBeat onBeat;

    public delegate void OnReset();
    public event OnReset onReset;

    public bool startActive = true;

    public int beatLayer = -1;
    public int beatLength = 16;

    public List<int> beatIds;
    public bool usePreBeatTimer;

    int index = 0;
    /// <summary>
    /// Starts at -1 so that the first beat moves it to step 0.
    /// </summary>
    protected int beatCounter = -1;

    bool finished = false;

    public bool loop = true;

    bool isActive = false;

    // Use this for initialization
    void Start()
    {
        if (usePreBeatTimer)
        {
            // The high-res handler passes -1, because counting never uses the beat id.
            Globals.beatMaster.onHighResBeat += delegate { OnGlobalBeat(-1); };
        }
        else
        {
            Globals.beatMaster.onBeatPriority += OnGlobalBeat;
        }
        Globals.beatMaster.onBeatReset += OnGlobalBeatReset;
        if (startActive)
        {
            isActive = true;
        }
    }

    public void ActivateListener()
    {
        isActive = true;
    }

    public void DeActivateListener()
    {
        isActive = false;
    }

    void OnGlobalBeatReset()
    {
        beatCounter = -1;
        index = 0;
        if (onReset != null)
        {
            onReset();
        }
    }

    void OnGlobalBeat(int beatID)
    {
        if (finished)
            return;

        // An empty list is ignored and the counter does not advance.
        if (beatIds.Count == 0)
            return;

        beatCounter++;
        if (beatCounter == beatLength)
            beatCounter = 0;

        // With beatLength 16 and beatIds [0, 8], onBeat fires on steps 0 and 8 of each bar. If the
        // layer is off or the listener is inactive, index stays put and the same step is awaited
        // in the next bar.
        if (beatCounter == beatIds[index])
        {
            if (Globals.beatMaster.GetBeatLayer(beatLayer))
            {
                if (isActive)
                {
                    if (onBeat != null)
                        onBeat();

                    index++;

                    if (index >= beatIds.Count)
                    {
                        index = 0;
                        if (!loop)
                        {
                            finished = true;
                        }
                    }
                }
            }
        }
    }
}
