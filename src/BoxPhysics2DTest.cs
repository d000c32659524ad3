using UnityEngine;

/// <summary>
/// Replaces the edge collider's points with three sides of a unit square centred on the object.
/// </summary>
public class BoxPhysics2DTest : MonoBehaviour
{
    private EdgeCollider2D edgeColl;

	// Use this for initialization
	void Start ()
    {
        edgeColl = GetComponent<EdgeCollider2D>();

        var edgeArray = new Vector2[4];
        edgeArray[0] = new Vector2(-0.5f, 0.5f);
        edgeArray[1] = new Vector2(0.5f, 0.5f);
        edgeArray[2] = new Vector2(0.5f, -0.5f);
        // Four points give three edges; the left side from bottom left back to top left is not
        // closed.
        edgeArray[3] = new Vector2(-0.5f, -0.5f);
	    edgeColl.points = edgeArray;
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
