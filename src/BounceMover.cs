/*
 * Slides an object from its start toward a target on Bounce and lets it drift back. Each physics
 * step pulls velocity toward -speed by at most accel per second. It then integrates velocity into
 * a distance along the start-to-target line, clamped between zero and the start distance. The
 * object is placed there, through its Rigidbody when it has one.
 */
using UnityEngine;

public class BounceMover : MonoBehaviour
{
    public GameObject objectToMove = null;
    public GameObject target;
    public float speed = 3.0f;
    public float accel = 3.0f;

    Vector3 startPos;
    AudioSource movementSound;

    float velocity = 0.0f;
    float translation = 0.0f;
    float distance;

	// Use this for initialization
	void Start ()
    {
        startPos = transform.position;
        distance = (startPos - target.transform.position).magnitude;

        if (objectToMove == null)
        {
            objectToMove = gameObject;
        }

        LineRenderer line = gameObject.GetComponent<LineRenderer>();

        // Subtracting Vector3.back raises z by one, so the guide line runs one unit further along
        // +z than the path.
        line.SetPosition(0, startPos - Vector3.back);
        line.SetPosition(1, target.transform.position - Vector3.back);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Bounce()
    {
        velocity = speed;
    }

    void UpdateMove()
    {
        float backVelocity = -speed;

        float diff = backVelocity - velocity;

        float accelerationAmount = accel * Time.deltaTime;
        if (accelerationAmount > Mathf.Abs(diff))
        {
            accelerationAmount = Mathf.Abs(diff);
        }

        velocity += Mathf.Sign(diff) * accelerationAmount;

        translation += velocity * Time.deltaTime;

        // Example with speed 3 and accel 3: velocity falls from 3 to 0 in 1 s, peaking 1.5 units
        // out, then returns to the start. Reaching zero stops the object dead, while the far clamp
        // leaves velocity unchanged.
        if (translation < 0.0f)
        {
            translation = 0.0f;
            velocity = 0.0f;
        }
        else if (translation > distance)
        {
            translation = distance;
        }

        Vector3 pos = startPos + (target.transform.position - startPos).normalized * translation;

        if (objectToMove.GetComponent<Rigidbody>())
        {
            objectToMove.GetComponent<Rigidbody>().MovePosition(pos);
        }
        else
        {
            objectToMove.transform.position = pos;
        }
    }

    void FixedUpdate()
    {
        UpdateMove();
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(gameObject.transform.position, target.transform.position);
    }
}
