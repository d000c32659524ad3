/*
 * Runs a row of child blocks as a beat-driven sweep. Each beat moves a three-state cycle from off
 * to started to warning. In the started state the children fire one at a time, in child order,
 * timePerBlock apart. Awake adds a BeatBlock to every child. An instance flagged isMaterialMaster
 * also copies each child's material into a static list. Every sequence's Start then assigns from
 * that list by child index, and only a master fades the materials toward black while in warning.
 * Terminate, or the beat layer named by terminateLayer, stops the cycle for good.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeatBlockSequence : MonoBehaviour
{
    public float timePerBlock = 0.1f;
    public int terminateLayer = -1;
    public Material offMaterial;
    public Material killMaterial;
    public GameObject outlinePrefab;

    public bool isMaterialMaster = false;

    private List<BeatBlock> beatBlocks = new List<BeatBlock>();

    float timer = 0.0f;
    int nextBlockIndex = 0;
    float swapOutTimer = 0.0f;

    /// <summary>
    /// Once set it is never cleared, and ForceTurnOff, ForceStart, ForceWarning, OnBeat and
    /// FixedUpdate all return early while it holds.
    /// </summary>
    bool terminated = false;

    enum MyState
    {
        off,
        started,
        warning
    };

    MyState myState = MyState.off;

    static List<Material> masterMaterials = null;

    void Awake()
    {
        if (isMaterialMaster)
        {
            masterMaterials = new List<Material>();

            for (int i = 0; i < transform.GetChildCount(); ++i)
            {
                GameObject childBlock = transform.GetChild(i).gameObject;

                BeatBlock block = childBlock.AddComponent<BeatBlock>();
                block.startEnabled = false;

                // Each child's shared material is copied, so later colour changes to the copy
                // leave the original material unchanged; the copy is named by child index.
                Material newMaterial = new Material(block.GetComponent<Renderer>().sharedMaterial);
                newMaterial.name = "Sequence" + i;

                masterMaterials.Add(newMaterial);
            }
        }
        else
        {
            for (int i = 0; i < transform.GetChildCount(); ++i)
            {
                GameObject childBlock = transform.GetChild(i).gameObject;

                BeatBlock block = childBlock.AddComponent<BeatBlock>();
                block.startEnabled = false;
                block.DisableColorUpdates();
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < transform.GetChildCount(); ++i)
        {
            GameObject childBlock = transform.GetChild(i).gameObject;

            BeatBlock block = null;
            if (isMaterialMaster)
            {
                block = childBlock.GetComponent<BeatBlock>();
            }
            else
            {
                // The BeatBlock added in Awake is the one kept in beatBlocks.
                block = childBlock.GetComponent<BeatBlock>();
                block.DisableColorUpdates();
            }

            beatBlocks.Add(block);

            block.startEnabled = false;
            block.outlinePrefab = outlinePrefab;
            
            // The static list is indexed by this sequence's child index. A master's Awake must
            // already have filled it with at least as many entries as this object has children, or
            // the indexer throws.
            block.GetComponent<Renderer>().sharedMaterial = masterMaterials[i];

            if (isMaterialMaster)
            {
                Globals.colorChangeSystem.AddDeathUpdateMaterial(masterMaterials[i]);
            }
        }

        Globals.beatMaster.onBeatReset += OnBeatReset;

        BeatListener beatListener = GetComponent<BeatListener>();

        if (beatListener)
        {
            beatListener.onBeat += OnBeat;
        }
    }

    public List<BeatBlock> GetBeatBlocks()
    {
        return beatBlocks;
    }

    private void OnBeatReset()
    {
        ForceTurnOff();
    }

    public void ForceTurnOff()
    {
        if (terminated)
            return;

        // Disables every block and rewinds the sweep so the next start begins at the first child;
        // a sequence that is already off is left untouched.
        if (myState != MyState.off)
        {
            for (int i = 0; i < beatBlocks.Count; ++i)
            {
                beatBlocks[i].DisableBlock();
            }
            myState = MyState.off;
            nextBlockIndex = 0;
        }
    }

    public void Terminate()
    {
        terminated = true;
    }

    private void FixedUpdate()
    {
        if (terminated)
        {
            return;
        }

        // A value of -1 means there is no terminate layer. Termination also silences the
        // SharedSoundEmitter, which must be on this object for the call to succeed.
        if (terminateLayer != -1 && Globals.beatMaster.GetBeatLayer(terminateLayer))
        {
            terminated = true;

            GetComponent<SharedSoundEmitter>().SetEmitterActive(false);
            return;
        }

        if (myState == MyState.started)
        {
            // The timer counts down to the next block, and ForceStart does not reset it, so the
            // first block fires on the first step the timer is already below zero. Example:
            // timePerBlock 0.1 with 10 children fires the last block about 0.9 s after the first.
            timer -= Time.fixedDeltaTime;

            if (nextBlockIndex < beatBlocks.Count && timer < 0.0f)
            {
                timer = timePerBlock;

                if (nextBlockIndex < beatBlocks.Count)
                {
                    beatBlocks[nextBlockIndex].OnBeat();
                    nextBlockIndex++;
                }
            }
        }
        else if (myState == MyState.warning)
        {
            // Inside FixedUpdate, Time.deltaTime equals the fixed step, so the 0.8 s warning timer
            // drains at 2.4 per second and reaches zero after about 0.33 s.
            timer -= Time.deltaTime * 2.4f;

            // The clamped InverseLerp here equals 1 minus timer. Example: at the start, timer 0.8
            // gives t 0.2, so the colour already sits 20% toward black, and from timer 0 onward it
            // is fully black.
            float t = Mathf.InverseLerp(1.0f, 0.0f, timer);
            if (isMaterialMaster)
            {
                for (int i = 0; i < masterMaterials.Count; ++i)
                {
                    masterMaterials[i].color = Color.Lerp(Globals.colorChangeSystem.GetCurrentBlockColor(), Color.black, t);
                }
            }
        }
    }

    public void ForceStart()
    {
        if (terminated)
        {
            return;
        }

        myState = MyState.started;
    }

    public void ForceWarning()
    {
        if (terminated)
        {
            return;
        }

        if (myState != MyState.warning)
        {
            myState = MyState.warning;
            timer = 0.8f;
        }
    }

    void OnBeat()
    {
        if (!gameObject.active || terminated)
        {
            return;
        }

        // Each beat moves off to started, started to warning with a fresh 0.8 s fade, and warning
        // back to off; leaving warning calls OnBeat on every block and rewinds the sweep index.
        if (myState == MyState.off)
        {
            myState = MyState.started;
        }
        else if (myState == MyState.started)
        {
            myState = MyState.warning;
            timer = 0.8f;
        }
        else
        {
            myState = MyState.off;
            for (int i = 0; i < beatBlocks.Count; ++i)
            {
                beatBlocks[i].OnBeat();
            }
            nextBlockIndex = 0;
        }

    }
}
