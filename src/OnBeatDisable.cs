/*
 * Deactivates the chosen GameObject whenever this object's BeatListener raises onBeat.
 */
using UnityEngine;

public class OnBeatDisable : MonoBehaviour {

    public GameObject gameObjectToDisable;

	// Use this for initialization
	void Start () {
        GetComponent<BeatListener>().onBeat += OnBeat;
	}
	
    void OnBeat()
    {
        gameObjectToDisable.SetActive(false);
    }
}
