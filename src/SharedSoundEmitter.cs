/*
 * Registers this object with every SharedSound under the music layers node whose globalSoundName
 * matches, and lets callers switch it on or off; SharedSound skips inactive emitters.
 */
using UnityEngine;

public class SharedSoundEmitter : MonoBehaviour {

	public string globalSoundName;

	private bool emitterIsActive = true;

	// Use this for initialization
	void Start () {

		// This runs only once, so the SharedSounds must already exist under the node.
		SharedSound[] sounds = Globals.Instance().musicLayersNode.GetComponentsInChildren<SharedSound> ();

		foreach (SharedSound sharedSound in sounds) {

			if (sharedSound.globalSoundName == globalSoundName) {
				sharedSound.AddSoundEmitterObject (gameObject);
			}
		}
		
	}

	public void SetEmitterActive(bool active)
	{
		emitterIsActive = active;
	}

	public bool GetEmitterActive()
	{
		return emitterIsActive;
	}

	// Update is called once per frame
	void Update () {
		
	}
}
