/*
 * A single trail segment that fades from a faint copy of the player's colour to transparent, then
 * hides itself and reports through finishedEvent so its owner can reuse it. ActivateTrailPart
 * places it and starts the fade. FixedUpdate lowers the timer at three times game time and sets
 * the material colour from the fraction that remains.
 */
using UnityEngine;

public class PlayerTrailPart : MonoBehaviour
{
	public PlayerTrailEffect trailEffect;
    Vector3 startScale = Vector3.one;
    float timer;
	bool isActive;
	Color startColor;
	Color transparentColor;
    MyCharacterController player;

	float fadeTime;
    public delegate void TrailEventType(PlayerTrailPart part);
    public TrailEventType finishedEvent;

    // Use this for initialization

    void Start()
    {
        startColor = GetComponent<Renderer>().material.color;
		transparentColor = startColor;
		transparentColor.a = 0;

        startScale = transform.localScale;

		player = Globals.player.GetComponent<MyCharacterController>();
    }
    
	public void ActivateTrailPart(Vector3 pos, float fadeTime)
	{
		isActive = true;
		transform.position = pos;
        this.fadeTime = fadeTime;
		timer = fadeTime;

		startColor = player.visualPlayer.GetColor();
		// Alpha is fixed at 0.09 whatever the player's colour, so a fresh part is at most that
		// opaque.
		startColor.a = 0.09f;
		transparentColor = startColor;
		transparentColor.a = 0;

		GetComponent<Renderer>().enabled = true;
	}

	void UpdateColor()
	{
		// timer/fadeTime falls from 1 to 0; halfway through the fade the alpha is 0.045.
		Color interpolatedColor = Color.Lerp(transparentColor, startColor, (timer / fadeTime));
		GetComponent<Renderer>().material.color = interpolatedColor;
	}

    void FixedUpdate()
    {
        UpdateColor();

		if(isActive)
		{
	        // Read inside FixedUpdate, Time.deltaTime is the fixed step, so a fade time of 0.6
	        // lasts 0.2 s.
	        timer -= Time.deltaTime * 3.0f;

            if(timer <= 0)
            {
                isActive = false;

				GetComponent<Renderer>().enabled = false;

                if(finishedEvent != null)
                {
                    finishedEvent(this);
                }
            }
		}
    }
}
