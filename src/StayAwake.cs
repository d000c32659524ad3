using UnityEngine;

/// <summary>
/// Wakes any 3D or 2D rigidbody on this object every physics step so it never sleeps.
/// </summary>
public class StayAwake : MonoBehaviour
{
    private Rigidbody body;
    private Rigidbody2D body2D;

    // Use this for initialization
    void Start ()
    {
        body = GetComponent<Rigidbody>();
        body2D = GetComponent<Rigidbody2D>();
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void FixedUpdate()
    {
        if (body) body.WakeUp();
        if (body2D) body2D.WakeUp();
    }
}
