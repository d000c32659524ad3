/*
 * Shows its first child block for 0.6 s each time BlockTrigger runs, and plays an emitter sound
 * from a child audio object created in Start. That first child must exist, and it starts hidden.
 */
using UnityEngine;

public class BlockEmitter : TriggerBlock
{
    GameObject block;
    const float enabledTime = 0.6f;
    float enabledTimer = 0.0f;
    AudioSource emitSound;

    // Use this for initialization
    void Start()
    {
        block = transform.GetChild(0).gameObject;
        block.active = false;

        GameObject newSoundEmitter = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Sounds/Blocks/EmitterBlock"));
        newSoundEmitter.transform.parent = transform;

        emitSound = newSoundEmitter.GetComponent<AudioSource>();

        emitSound.transform.position = transform.position;
    }

    protected override void BlockTrigger(PlayerReflectionBullet bullet)
    {
        EnableBlock();
    }

    void EnableBlock()
    {
        block.active = true;
        // A trigger while the block is already shown restarts the full 0.6 s and replays the
        // sound.
        enabledTimer = enabledTime;
        emitSound.Play();
    }

    void DisableBlock()
    {
        block.active = false;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (block.active)
        {
            enabledTimer -= Time.deltaTime;

            if (block.active && enabledTimer <= 0.0f)
            {
                DisableBlock();
            }
        }
    }
}
