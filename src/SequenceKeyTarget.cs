/*
 * Walks this object through the children of stepsParent, one step every timePerStep seconds, with
 * each beat restarting the walk. It keeps the key's override move speed at 18 while the key is
 * free and at 0 once it is collected or in use. Reaching child 0 also snaps a free key to it.
 */
using UnityEngine;

public class SequenceKeyTarget : MonoBehaviour
{
    public GateKey key;
    public Transform stepsParent;
    public float timePerStep;

    int stepIndex = 0;
    bool moveRight = false;
    int steps = 0;
    Transform[] stepsChildren;
    float timer = 0.0f;

    bool doneMoving = true;

    void Start ()
    {
        GetComponent<BeatListener>().onBeat += OnBeat;

        // Child transforms are cached once in Start.
        steps = stepsParent.GetChildCount();
        stepsChildren = new Transform[steps];
        for (int i = 0; i < steps; i++)
        {
            stepsChildren[i] = stepsParent.GetChild(i);
        }
    }

    void OnBeat()
    {
        if (!key.IsKeyCollected())
            key.overridedMoveSpeed = 18.0f;
        // Each beat restarts from step 0, and the first step is taken after one full timePerStep.
        timer = timePerStep;
        stepIndex = 0;
        doneMoving = false;
    }
	
    void FixedUpdate()
    {
        if (key.IsKeyCollected() ||
            key.IsKeyInUse())
        {
            if (key.overridedMoveSpeed > 0.0f)
                key.overridedMoveSpeed = 0.0f;
        }
        else
        {
            if (key.overridedMoveSpeed == 0.0f)
                key.overridedMoveSpeed = 18.0f;
        }

        timer -= Time.deltaTime;
        if (timer <= 0.0f)
        {
            

            if (!doneMoving)
            {
                int index = stepIndex;
                // moveRight reverses the order: with 5 steps, stepIndex 0 to 4 maps to children 4
                // down to 0.
                if (moveRight)
                    index = steps - stepIndex - 1;
                transform.position = stepsChildren[index].position;
                // Child 0 is where a key that is not collected gets placed.
                if (index == 0 && !key.IsKeyCollected())
                    key.transform.position = transform.position;
                stepIndex++;
                timer = timePerStep;
                if (stepIndex >= steps)
                {
                    doneMoving = true;
                }
            }
        }
    }
}
