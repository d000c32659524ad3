/*
 * Shows the renderers under this object one at a time as sprite frames. Start collects and hides
 * every renderer and records its starting colour. SetEnabled shows the first frame, and Update
 * then steps frames in a ping-pong order when loopType is pingpong. Enabling can also start a lock
 * that IsLocked reports for lockTime seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSpriteState : MonoBehaviour {
	public enum LoopType {dont, pingpong};

	List<GameObject> sprites = new List<GameObject>();
	List<Color> spriteStartColors = new List<Color>();

    public LoopType loopType;

	public float loopSpeed = 3;
	/// <summary>
	/// A value of 0 or below means enabling starts no lock.
	/// </summary>
	public float lockTime = -1;

	float frameTimer = 0;
	int currentSpriteIndex = 0;
	float loopSign = 1;

	bool isEnabled = false;

	bool lockActive = false;
	float lockTimer = 0;

	void Start () {
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			sprites.Add(r.gameObject);
			r.enabled = false;
			spriteStartColors.Add(r.material.color);
		}
	}

	public bool IsLocked()
	{
		return lockActive;
	}

	public void SetColor(Color c, float fraction)
	{
		for (int i = 0; i < sprites.Count; i++)
		{
			sprites[i].GetComponent<Renderer>().material.color = Color.Lerp(spriteStartColors[i], c, fraction);
		}
	}

	public void SetAlpha(float alpha)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			Color c = r.material.color;
			c.a = alpha;
			r.material.color = c;
		}
	}

	public void SetEnabled(bool enable)
	{
		isEnabled = enable;
		
		if (isEnabled)
		{
			currentSpriteIndex = 0;
			sprites[currentSpriteIndex].GetComponent<Renderer>().enabled = true;
			// The frame timer counts 1 down by loopSpeed per second; with loopSpeed 3 a frame
			// shows for about 0.33 s.
			frameTimer = 1;

			if (lockTime > 0)
			{
				lockActive = true;
				lockTimer = lockTime;
			}
		}
		else
		{
			// Only the frame currently shown is hidden; the next enable resets the index to 0.
			sprites[currentSpriteIndex].GetComponent<Renderer>().enabled = false;
		}
	}

	void UpdateLooping()
	{
		if (loopType == LoopType.pingpong)
		{
			frameTimer -= Time.deltaTime * loopSpeed;
			if (frameTimer < 0)
			{
				int nextIndex = -1;
				if (loopSign > 0)
				{
					nextIndex = currentSpriteIndex + 1;
					if (nextIndex >= sprites.Count)
					{
						// Past either end the index steps back two and the direction flips; with 3
						// sprites the order is 0, 1, 2, 1, 0, 1.
						nextIndex -= 2;
						loopSign *= -1;
					}
				}
				else
				{
					nextIndex = currentSpriteIndex - 1;
					if (nextIndex < 0)
					{
						nextIndex += 2;
						loopSign *= -1;
					}
				}

				sprites[currentSpriteIndex].GetComponent<Renderer>().enabled = false;
				currentSpriteIndex = nextIndex;
				sprites[currentSpriteIndex].GetComponent<Renderer>().enabled = true;
				frameTimer = 1;
			}
		}
	}

	void Update () {
		if (isEnabled)
		{
			UpdateLooping();
		}

		if (lockActive)
		{
			lockTimer -= Time.deltaTime;
			if (lockTimer <= 0)
			{
				lockActive = false;
			}
		}
	}
}
