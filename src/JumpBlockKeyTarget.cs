/*
 * Throws a target up to targetUp on every beat and then lets it sink to targetDown, while setting
 * the key's overridedMoveSpeed so the key chases it fast at first and slower later.
 */
using UnityEngine;

public class JumpBlockKeyTarget : MonoBehaviour {
	public GateKey key;
	
	public Transform targetUp,targetDown;
	
	public float upSpeed,downSpeed;
	
	float timer;

	void Start () {
		BeatListener beatListener = GetComponent<BeatListener>();
		beatListener.onBeat += OnBeat;
	}
	
	void OnBeat () {
		transform.position = targetUp.position;
		key.overridedMoveSpeed = upSpeed;
		timer = 0f;
	}

	void FixedUpdate () {
		timer+=Time.deltaTime;

		float t = Mathf.InverseLerp(0f,1f,timer);

		// Speed blends from upSpeed to downSpeed over one second after the beat.
		key.overridedMoveSpeed = Mathf.Lerp(upSpeed,downSpeed,t);

		// Full descent speed applies from 2 units away and tapers to zero at targetDown; the
		// descent starts 0.25 s after the beat.
		float slowDown = Mathf.InverseLerp(0.0f,2.0f,(transform.position-targetDown.position).magnitude);

		if(timer>0.25f)
			transform.position = Vector3.MoveTowards(transform.position,targetDown.position,downSpeed*Time.deltaTime*slowDown);

		if(key.IsKeyCollected() || key.IsKeyInUse())
		{
			if(key.overridedMoveSpeed>0f)
				key.overridedMoveSpeed = 0f;
		}
	}
}
