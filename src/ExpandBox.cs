/*
 * Plays a one-shot expansion. StartExpand resets the scale and restarts a timer. Each frame, the
 * curve value at that timer blends the scale from its start toward 8 on axes that are not locked,
 * and fades the ColorSystemBlock alpha from 0.1 to 0.
 */
using UnityEngine;

public class ExpandBox : MonoBehaviour
{
	public AnimationCurve expandCurve;
	public bool disableScale;
	public bool dontScaleX;
	public bool dontScaleY;

	Color startColor;
	Vector3 startScale;
	float maxScale = 8.0f;
	float speedScale = 1.0f;
	/// <summary>
	/// Starting at 10 means the curve is evaluated from time 10 rather than from its start until
	/// StartExpand resets it.
	/// </summary>
	float timer = 10.0f;
	float startAlpha = 0.1f;

	void Start()
	{
		Color c = startColor;
		c.a = 0;
		GetComponent<Renderer>().material.color = c;
		startScale = transform.localScale;
	}

	public void StartExpand()
	{
		if(GetComponent<ColorSystemBlock>())
		{
			GetComponent<ColorSystemBlock>().alpha = startAlpha;
		}
		transform.localScale = startScale;
		timer = 0;
	}

	public void Stop()
	{
	}

	// Update is called once per frame
	void Update()
	{
		timer += Time.deltaTime * speedScale;

		// Example: a curve value of 0.5 gives halfway scale and an alpha of 0.05.
		float t = expandCurve.Evaluate(timer);

		float maxScaleX = maxScale;
		if(dontScaleX)
		{
			maxScaleX = startScale.x;
		}

		float maxScaleY = maxScale;
		if (dontScaleY)
		{
			maxScaleY = startScale.y;
		}

		if (!disableScale)
		{
			transform.localScale = Vector3.Lerp(startScale, new Vector3(maxScaleX, maxScaleY, startScale.z), t);
		}

		if (GetComponent<ColorSystemBlock>())
		{
			GetComponent<ColorSystemBlock>().alpha = Mathf.Lerp(startAlpha, 0, t);
		}
	}
}
