/*
 * Steps through a list of LaserBeamWithScale lasers, toggling one per beat from this object's
 * BeatListener, optionally after a delay that Update counts down. On the listener's last beat id
 * it sets every laser to its start state, inverted after ToggleStartUpHack, and dips the outline's
 * alpha, which Update eases back. optionalStopBeat halts all of this.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserBeamWithScaleSequence : MonoBehaviour
{
	public Renderer outline;

	public float delay;

	public List<LaserBeamWithScale> lasers;

	public BeatListener optionalStopBeat;

	private BeatListener beatListener;

	private Color startColor;

	private bool isStopped;

	private float timer;

	private int index;

	private bool toggledAtStartUp;

	private float outlineAlphaFrac = 1f;

	private void Start()
	{
		beatListener = GetComponent<BeatListener>();
		beatListener.onBeat += OnBeatTimer;
		Globals.beatMaster.onBeatReset += OnReset;
		if (optionalStopBeat)
		{
			optionalStopBeat.onBeat += OnStop;
		}
		if (outline)
		{
			startColor = outline.material.color;
		}
	}

	private void OnStop()
	{
		isStopped = true;
	}

	private void OnReset()
	{
		index = 0;
	}

	private void OnBeatTimer()
	{
		// The final beat id of a cycle is handled at once. Earlier ones wait delay seconds, or
		// also fire at once when delay is zero or less.
		if (index >= beatListener.beatIds.Count - 1)
		{
			OnBeat();
			return;
		}
		timer = delay;
		if (timer <= 0f)
		{
			OnBeat();
		}
	}

	private void OnBeat()
	{
		if (isStopped)
		{
			return;
		}
		timer = 0f;
		// Example: with 4 beat ids, index 0 to 2 toggles lasers 0 to 2, and index 3 resets all
		// lasers and wraps back to 0. The list needs at least beatIds.Count − 1 lasers.
		if (index < beatListener.beatIds.Count - 1)
		{
			lasers[index].OnBeat();
		}
		else
		{
			for (int i = 0; i < lasers.Count; i++)
			{
				bool startEnabled = lasers[i].startEnabled;
				if (toggledAtStartUp)
				{
					startEnabled = !startEnabled;
				}
				if (!startEnabled)
				{
					lasers[i].DisableLaser();
				}
				else
				{
					lasers[i].EnableLaser();
				}
			}
			// An outlineAlphaFrac of −1 multiplies the alpha by 0.5 + (−0.5) = 0. Update moves it
			// back to 1 at 10 per second, which takes 0.2 s.
			outlineAlphaFrac = -1f;
		}
		index++;
		if (index >= beatListener.beatIds.Count)
		{
			index = 0;
		}
	}

	public void ToggleStartUpHack()
	{
		toggledAtStartUp = true;
		for (int i = 0; i < lasers.Count; i++)
		{
			if (lasers[i].startEnabled)
			{
				lasers[i].DisableLaser();
			}
			else
			{
				lasers[i].EnableLaser();
			}
		}
	}

	private void Update()
	{
		if (isStopped)
		{
			return;
		}
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				OnBeat();
			}
		}
		if (!(outline == null))
		{
			outlineAlphaFrac = Mathf.MoveTowards(outlineAlphaFrac, 1f, Time.deltaTime * 10f);
			Color color = startColor;
			color.a *= 0.5f + outlineAlphaFrac * 0.5f;
			outline.material.color = color;
		}
	}
}
