/*
 * Toggles a laser's renderer, attached Killer and first child's renderer on each OnBeat call, and
 * animates its X scale. Once optionalStopBeat fires, stopped freezes the laser: OnBeat,
 * EnableLaser and DisableLaser all do nothing from then on. A beat reset reapplies startEnabled.
 * Update rebuilds the scale and position every frame from the values captured in Start.
 */
using UnityEngine;

public class LaserBeamWithScale : MonoBehaviour
{
	public Material offMaterial;

	public bool startEnabled = true;

	public bool initialScaleType;

	public BeatListener optionalStopBeat;

	private AudioSource onSound;

	private Material startMaterial;

	private Killer killer;

	private Renderer renderer;

	private Vector3 startScale;

	private Vector3 startPos;

	private bool isEnabled = true;

	private bool activeBeatListening = true;

	private bool stopped;

	private float scaleFrac;

	private bool lateStartRun;

	private void Start()
	{
		killer = GetComponent<Killer>();
		renderer = GetComponent<Renderer>();
		if (optionalStopBeat)
		{
			optionalStopBeat.onBeat += OnStopBeat;
		}
		Globals.beatMaster.onBeatReset += OnBeatReset;
		// Captured once so that Update can rebuild the scale and height from them each frame.
		startScale = base.transform.localScale;
		startPos = base.transform.position;
	}

	private void LateStart()
	{
		startMaterial = GetComponent<Renderer>().sharedMaterial;
		if (!startEnabled)
		{
			DisableLaser();
		}
	}

	private void OnStopBeat()
	{
		stopped = true;
	}

	private void OnBeatReset()
	{
		if (startEnabled)
		{
			EnableLaser();
		}
		else
		{
			DisableLaser();
		}
	}

	public void ActivateBeatListening()
	{
		activeBeatListening = true;
	}

	public void DeactivateBeatListening()
	{
		activeBeatListening = false;
	}

	public void OnBeat()
	{
		if (!activeBeatListening || stopped)
		{
			return;
		}
		if (isEnabled)
		{
			DisableLaser();
		}
		else
		{
			EnableLaser();
		}
	}

	public void EnableLaser()
	{
		if (!stopped)
		{
			isEnabled = true;
			renderer.enabled = true;
			if (killer)
			{
				killer.SetKillerEnabled(true);
			}
			if (base.transform.childCount > 0)
			{
				base.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
			}
			scaleFrac = 0.5f;
		}
	}

	public void DisableLaser()
	{
		// Does nothing while the object itself is inactive, or once the laser is stopped.
		if (!base.gameObject.activeSelf || stopped)
		{
			return;
		}
		isEnabled = false;
		renderer.enabled = false;
		if (killer)
		{
			killer.SetKillerEnabled(false);
		}
		if (base.transform.childCount > 0)
		{
			base.transform.GetChild(0).GetComponent<Renderer>().enabled = false;
		}
		scaleFrac = 0.5f;
	}

	private void Update()
	{
		if (isEnabled)
		{
			// scaleFrac grows from 0.5 to 1 at 8 per second, which takes about 1/16 s. The Max
			// keeps it at 0.5 or above, and initialScaleType jumps straight to 1.
			scaleFrac = Mathf.MoveTowards(scaleFrac, 1f, Time.deltaTime * 8f);
			scaleFrac = Mathf.Max(0.5f, scaleFrac);
			if (initialScaleType)
			{
				scaleFrac = 1f;
			}
		}
		else
		{
			scaleFrac = 1f;
		}
		Vector3 localScale = startScale;
		// The X scale is 1.5 × scaleFrac and ignores startScale.x: 0.5 gives 0.75, and 1 gives
		// 1.5. The Y offset is 0.375 at 0.5 and zero at 1, and the position is written only when
		// initialScaleType is false.
		localScale.x = Mathf.Lerp(0f, 1.5f, scaleFrac);
		base.transform.localScale = localScale;
		Vector3 position = startPos;
		position.y += 0.75f - 0.75f * scaleFrac;
		if (!initialScaleType)
		{
			base.transform.position = position;
		}
	}

	private void FixedUpdate()
	{
		if (!lateStartRun)
		{
			LateStart();
			lateStartRun = true;
		}
	}
}
