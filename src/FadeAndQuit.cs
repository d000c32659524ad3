/*
 * Holding quit fades the global audio volume down. Once the fade has stayed at full for more than
 * 0.35 s, the application quits. Releasing quit eases the fade back to 0 at the same rate of 0.5
 * per second.
 */
using UnityEngine;

public class FadeAndQuit : MonoBehaviour {

	public static float fadeValue = 0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		float target = 0f;
		if( PlayerInput.GetQuitDown() )
		{
			target = 1f;
			// The fade jumps to at least 0.2 as soon as quit is held. From there it reaches 1
			// after (1 - 0.2) / 0.5 = 1.6 s.
			FadeAndQuit.fadeValue = Mathf.Max(0.2f, FadeAndQuit.fadeValue);
		}

		float delta = target - FadeAndQuit.fadeValue;
		float speed = Time.deltaTime * 0.5f;

		// Limits the step to the distance left so the fade never overshoots its target. At 60 fps
		// each step is about 0.0083.
		if( speed > Mathf.Abs(delta) )
			speed = Mathf.Abs(delta);
		
		FadeAndQuit.fadeValue += speed * Mathf.Sign(delta);
		FadeAndQuit.fadeValue = Mathf.Clamp(FadeAndQuit.fadeValue, 0f, 1f);

		if (!Cheat.audioMuted)
			AudioListener.volume = 1f - FadeAndQuit.fadeValue;
		else
			AudioListener.volume = 0;

		if(FadeAndQuit.fadeValue >= 1f )
		{
			quitTimer += Time.deltaTime;
		}
		else {
			quitTimer = 0f;
		}

		// The timer resets whenever the fade drops below 1, so quit must be held through the whole
		// delay.
		if( quitTimer > 0.35f )
		{
			Application.Quit();
			Debug.Log("QUIT");
		}
	}

	float quitTimer = 0;
}
