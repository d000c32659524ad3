/*
 * On each beat of the BeatListener on this object, moves the key here unless it is collected or in
 * use.
 */
using UnityEngine;

public class SnakeKeyTarget : MonoBehaviour
{
    public GateKey key;

	void Start ()
    {
        GetComponent<BeatListener>().onBeat += OnBeat;
    }
	
	void OnBeat() 
    {
        if (key.IsKeyCollected() || key.IsKeyInUse())
            return;

        key.transform.position = transform.position;
    }

	void Update () 
    {
	
	}
}
