using UnityEngine;

public class MaterialSoundReflectionBall : MonoBehaviour {

	/// <summary>
	/// Only a setting here; this class has no behaviour of its own.
	/// </summary>
	public bool playDefaultSound = true;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
