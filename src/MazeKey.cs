/*
 * Moves a key between its start position and a spot 15 units above it on beats, and cycles through
 * a list of blocks. On each enable beat the next block becomes visible and solid, and on each
 * disable beat the block shown last becomes invisible and passable. The enable beat only raises a
 * flag, and Update does the work on its next run. A turn flag, recomputed at the outline-enable
 * beat, skips both block steps while the key is collected or in use. All outlines are deactivated
 * in Start.
 */
using UnityEngine;

public class MazeKey : MonoBehaviour
{
    public GateKey key;
    public System.Collections.Generic.List<Transform> blocks;
    public System.Collections.Generic.List<Transform> outlines;
    public AudioSource spawnBlock;
    /// <summary>
    /// Recorded in Start from the key's position; ShowKey puts the key back here and HideKey lifts
    /// it 15 units above it.
    /// </summary>
    private Vector3 startPos;

    public BeatListener showKeyBeat;
    public BeatListener hideKeyBeat;

    public BeatListener enableBlockBeat;
    public BeatListener disableBlockBeat;

    public BeatListener enableOutline;
    public BeatListener disableOutline;

    /// <summary>
    /// previousIndex is the block enabled last, which OnDisableBlock hides; index is the next block
    /// EnableBlock shows. Both start at block 0.
    /// </summary>
    private int previousIndex = 0;
    private int index = 0;

    /// <summary>
    /// Set by the enable-block beat and consumed by Update, which calls EnableBlock once and clears
    /// the flag.
    /// </summary>
    bool invokeEnableBlockNextFrame = false;

    /// <summary>
    /// While true, EnableBlock and OnDisableBlock leave every block as it is.
    /// </summary>
    private bool deactiveThisTurn = false;

	// Use this for initialization
	void Start ()
    {
        startPos = key.transform.position;

        showKeyBeat.onBeat += ShowKey;
        hideKeyBeat.onBeat += HideKey;

        enableBlockBeat.onBeat += OnEnableBlock;
        disableBlockBeat.onBeat += OnDisableBlock;

        // The outline listeners are optional, so unassigned ones get no subscription.
        if (enableOutline)
            enableOutline.onBeat += OnEnableOutline;
        
        if (disableOutline)
            disableOutline.onBeat += OnDisableOutline;

        foreach(var outline in outlines)
        {
            outline.gameObject.SetActive(false);
        }
    }
	
    void ShowKey()
    {
        // A key that is collected or in use is left where it is, so a carried key is never pulled
        // back.
        if (!key.IsKeyCollected() && !key.IsKeyInUse())
            key.transform.position = startPos;
    }

    void HideKey()
    {
        if (!key.IsKeyCollected() && !key.IsKeyInUse())
            key.transform.position = startPos + Vector3.up * 15.0f;
    }

    void OnEnableBlock()
    {
        invokeEnableBlockNextFrame = true;
    }

    void EnableBlock()
    {
        if (deactiveThisTurn)
            return;

        // Turning renderers on and colliders to non-trigger makes the block both seen and solid.
        var renderers = blocks[index].GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = true;
        }

        var colliders = blocks[index].GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].isTrigger = false;
        }
        
        // Kept so the disable beat hides this block even though index moves on below.
        previousIndex = index;

        // Wraps around the list, so with 3 blocks index runs 0, 1, 2, 0, 1, and so on.
        index++;
        if (index >= blocks.Count)
            index = 0;

        // Stop before Play restarts the sound from its beginning even if it is still playing.
        spawnBlock.Stop();
        spawnBlock.Play();

       
    }

    void OnDisableBlock()
    {
        if (deactiveThisTurn)
            return;

        // Acts on previousIndex, so it undoes the latest EnableBlock; before any enable it acts on
        // block 0.
        var renderers = blocks[previousIndex].GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = false;
        }

        var colliders = blocks[previousIndex].GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].isTrigger = true;
        }
    }

    int previousOutlineIndex = 0;
    int outlineIndex = 0;

    void OnEnableOutline()
    {
        deactiveThisTurn = false;
        // The key's state is checked only when outlineIndex is 0, and the flag is cleared again at
        // the next outline-enable beat.
        if (outlineIndex == 0)
        {
            if (key.IsKeyCollected() || key.IsKeyInUse())
            {
                deactiveThisTurn = true;
            }
        }

        if (deactiveThisTurn)
            return;
    }

    void OnDisableOutline()
    {
        if (deactiveThisTurn)
            return;
    }

    void Update()
    {
		// Deferred work from OnEnableBlock.
		if (invokeEnableBlockNextFrame)
        {
            EnableBlock();
            invokeEnableBlockNextFrame = false;
        }

    }

}
