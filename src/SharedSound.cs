/*
 * Plays one sound for many emitter objects by setting a single AudioSource's volume and stereo pan
 * each frame. Emitters whose globalSoundName matches register through AddSoundEmitterObject. Each
 * active emitter gets a closeness weight from its distance to the camera, which its horizontal
 * offset splits into left and right strengths. The strongest left and right values set the pan and
 * volume. Pan swaps when the camera is mirrored, and updates pause while the player is dead if
 * dontUpdateWhenDead is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class SharedSound : MonoBehaviour {

	public string globalSoundName = "name";

	public float panWidth = 10;
	public float minDistance = 10;
	public float maxDistance = 50;

	public bool dontUpdateWhenDead = true;

	float startVolume;

	List<SharedSoundEmitter> emitters = new List<SharedSoundEmitter>();

	// Use this for initialization
	void Start () {
		startVolume = GetComponent<AudioSource>().volume;
    }

	public void AddSoundEmitterObject(GameObject soundObject)
	{
		emitters.Add (soundObject.GetComponent<SharedSoundEmitter> ());
	}

	// Update is called once per frame
	void Update () {
		
		if (dontUpdateWhenDead) 
		{
			if (Globals.player.GetComponent<MyCharacterController> ().IsDead ()) 
			{
				return;
			}
		}

		Vector3 origin = Globals.Camera.transform.position;
		// The camera is flattened to z 0, while the emitter keeps its full position.
		origin.z = 0;
		float totalFraction = 0;

		float fractionLeft = 0;
		float fractionRight = 0;

		for (int i = 0; i < emitters.Count; ++i) 
		{
			SharedSoundEmitter emitter = emitters [i];
			if (!emitter.GetEmitterActive())
				continue;

			float dist = (origin - emitter.transform.position).magnitude;

			// Gives 1 at minDistance or closer and 0 at maxDistance or beyond; with the defaults,
			// an emitter 30 away gives 0.5.
			float valueFraction = Mathf.InverseLerp (maxDistance, minDistance, dist);

			if (valueFraction > 0) 
			{
				// Left strength is 1 for an emitter at or right of the camera and falls to 0 at
				// panWidth to its left; right strength is the mirror image.
				fractionLeft = Mathf.Max (fractionLeft, Mathf.InverseLerp (origin.x-panWidth, origin.x, emitter.transform.position.x)*valueFraction);
				fractionRight = Mathf.Max (fractionRight, Mathf.InverseLerp (origin.x+panWidth, origin.x, emitter.transform.position.x)*valueFraction);
			}

			totalFraction += valueFraction;

		}

		if (totalFraction > 1) 
		{
			totalFraction = 1;
		}

		if (fractionLeft > 1) 
		{
			fractionLeft = 1;
		}

		if (fractionRight > 1) 
		{
			fractionRight = 1;
		}

		{
            float leftBackup = fractionLeft;
            float rightBackup = fractionRight;

            if (Globals.Camera.GetComponent<CameraScript> ().IsCameraMirrored ()) {
				fractionLeft = rightBackup;
				fractionRight = leftBackup;
			}

			// With left 1 and right 0.5, panAmount is InverseLerp(-1, 1, 0.5) = 0.75, so panStereo
			// is 0.5; equal strengths centre the sound.
			float panAmount = Mathf.InverseLerp (-Mathf.Max (fractionLeft, fractionRight), Mathf.Max (fractionLeft, fractionRight), fractionLeft - fractionRight); 
			GetComponent<AudioSource> ().panStereo = -1+2*panAmount;
			GetComponent<AudioSource> ().volume = Mathf.Max (fractionRight, fractionLeft) * startVolume; 
		}

	}
}
