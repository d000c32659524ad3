/*
 * Steps an object along the child transforms of pathParent, moving at most 1.5 units per beat of
 * its BeatListener and wrapping at either end. With teleportBack set, it jumps to the opposite end
 * instead of walking the closing segment. A connected ScaleBeatBlock is moved to every position
 * the object takes.
 */
using UnityEngine;

public class Snake : MonoBehaviour
{

    public Transform pathParent;

    int pathIndex;

    public bool reverse;
    public bool teleportBack;

    public ScaleBeatBlock connectedScaleBlock;

    /// <summary>
    /// A negative value keeps the nearest node that Start finds.
    /// </summary>
    public int setStartIndex = -1;

	// Use this for initialization
	void Start ()
    {
        GetComponent<BeatListener>().onBeat += OnBeat;

        // Finds the nearest node by squared distance, which is enough to compare distances without
        // a square root.
        float minD = float.MaxValue;
        int minIndex = int.MaxValue;
        for(int i = 0; i < pathParent.GetChildCount(); i++)
        {
            Transform pathNodeT = pathParent.GetChild(i);
            float nodeDist = (transform.position - pathNodeT.position).sqrMagnitude;
            if(nodeDist < minD)
            {
                minD = nodeDist;
                minIndex = i;
            }
        }

        pathIndex = minIndex;
        if(setStartIndex >= 0)
        {
            pathIndex = setStartIndex;
        }
	}

    /// <summary>
    /// Uses MovePosition for Rigidbodies and sets the transform otherwise, for both this object and
    /// the attached block.
    /// </summary>
    void SetPosition(Vector3 pos)
    {
        if(transform.GetComponent<Rigidbody>())
        {
            transform.GetComponent<Rigidbody>().MovePosition(pos);
        }
        else
        {
            transform.position = pos;
        }

        if(connectedScaleBlock)
        {
            if(connectedScaleBlock.GetComponent<Rigidbody>())
            {
                connectedScaleBlock.GetComponent<Rigidbody>().MovePosition(pos);
            }
            else
            {
                connectedScaleBlock.transform.position = pos;
            }
        }        
    }

    /// <summary>
    /// The next index wraps in both directions. For example, going forward from the last of 5 nodes
    /// (index 4) gives index 0.
    /// </summary>
    void OnBeat()
    {
        int nextId = -1;
        if (!reverse)
        {
            nextId = pathIndex + 1;
            if (nextId >= pathParent.GetChildCount())
            {
                nextId = 0;
            }
        }
        else
        {
            nextId = pathIndex - 1;
            if (nextId < 0)
            {
                nextId = pathParent.GetChildCount() - 1;
            }
        }

        // Each beat covers at most 1.5 units. A node 4 units away is reached on the third beat:
        // 1.5, then 3.0, then the last 1.0.
        Vector3 newPos = Vector3.MoveTowards(transform.position, pathParent.GetChild(nextId).position, 1.5f);
        float dist = (newPos - pathParent.GetChild(nextId).position).sqrMagnitude;
        // Within 0.2 units the object snaps onto the node and the node counts as reached.
        if(dist < 0.2f*0.2f)
        {
            SetPosition(pathParent.GetChild(nextId).position);

            // On reaching the final node it jumps to the first node in the same beat, and
            // pathIndex is set to that node.
            if (teleportBack)
            {
                if (!reverse && nextId == pathParent.GetChildCount() - 1)
                {
                    SetPosition(pathParent.GetChild(0).position);
                    pathIndex = 0;
                    return;
                }
                else if (reverse && nextId == 0)
                {
                    SetPosition(pathParent.GetChild(pathParent.GetChildCount() - 1).position);
                    pathIndex = pathParent.GetChildCount() - 1;
                    return;
                }
            }

            // pathIndex advances only once a node is actually reached.
            pathIndex = nextId;            
        }
        else
        {
            SetPosition(newPos);
        }
    }

    void OnDrawGizmos()
    {
        for (int i = 0; i < pathParent.GetChildCount(); i++)
        {
            Transform pathNodeT = pathParent.GetChild(i);
            // Each path node is drawn as a unit wire cube in the editor.
            Gizmos.DrawWireCube(pathNodeT.position, Vector3.one);
        }
    }
}
