/*
 * Every timeloop seconds of physics time, it plays the attached AudioSource and shifts the object
 * right; subtracting timeloop carries leftover time into the next period.
 */
using UnityEngine;

public class SoundSyncTest : MonoBehaviour {

    public float timeloop;

    float timer = 0f;

	void Start () {
	
	}
	
	void Update () {
	    
	}

    void FixedUpdate() {
        timer += Time.deltaTime;

        if(timer > timeloop) {
            for (int i = 0; i < 100; i++) {
                transform.position = transform.position + Vector3.right * Mathf.Sin(Time.deltaTime);
            }
            GetComponent<AudioSource>().Play();
            timer -= timeloop;
        }
    }

}
