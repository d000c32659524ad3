/*
 * Logs the signed x gap, ball1 minus ball2, on every physics step.
 */
using UnityEngine;

public class TestBallSync : MonoBehaviour {

    public GameObject ball1;
    public GameObject ball2;

	void Start () {
	
	}

    void FixedUpdate() {
        Debug.Log("distance " + (ball1.transform.position.x - ball2.transform.position.x));
    }
}
