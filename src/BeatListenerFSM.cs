/*
 * Counts steps the same way as BeatListener on the priority beat event, advancing through beatIds
 * when a step matches and beatLayer is on, but raises no event. Its reset only rewinds the
 * counter, so the position in beatIds carries over.
 */
using UnityEngine;
using System.Collections.Generic;

public class BeatListenerFSM : MonoBehaviour
{
    public int beatLayer = -1;
    public int beatLength = 16;

    public List<int> beatIds;
    
    int index = 0;
    int beatCounter = -1;

    bool finished = false;

    public bool loop = true;

    public string eventName = "_OnBeat";

    // Use this for initialization

    void Start()
    {
        Globals.beatMaster.onBeatPriority += OnGlobalBeat;
        Globals.beatMaster.onBeatReset += OnGlobalBeatReset;
    }

    void OnGlobalBeatReset()
    {
        beatCounter = -1;
    }

    /// <summary>
    /// Each matched step advances index. Reaching the end of the list wraps index to 0 or, with
    /// loop off, stops all further counting.
    /// </summary>
    void OnGlobalBeat(int beatID)
    {
        if (finished)
            return;

        beatCounter++;
        if (beatCounter == beatLength)
            beatCounter = 0;

        if (beatCounter == beatIds[index])
        {
            if (Globals.beatMaster.GetBeatLayer(beatLayer))
            {
                index++;

                if (index == beatIds.Count)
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

    // Update is called once per frame
    void Update()
    {

    }
}
