using UnityEngine;

public class GlobalBeatFSMEvents : MonoBehaviour {
	
	void OnBeat(int index)
	{
		// Avoid passing 0.5f as argument, instead try to calculate this by "0.5f == ((float) index) / 2f"
		bool isTwoBeatsSinceLevelStart = false;
		float halfIndex = index * 0.5f;
		// True on even indices: index 4 gives halfIndex = 2.0 with no fraction; index 3 gives 1.5. The
		// result is not used.
		if (halfIndex - Mathf.FloorToInt(halfIndex) == 0f)
			isTwoBeatsSinceLevelStart = true;
	}
	
	// Use this for initialization
	void Start () {
	
		Globals.beatMaster.onBeat += OnBeat;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
