/*
 * Toggles a laser between its starting material and an off material on each beat from its own or a
 * shared BeatListener. When the global beat master resets, the laser returns to its configured
 * starting state. Enabling also turns on an attached Killer, optionally moves the object to the
 * "Killer" layer and shows the first child's renderer, and disabling reverses each of these.
 * LateStart runs once on the first FixedUpdate to capture the starting material.
 */
using UnityEngine;

public class LaserBeam : MonoBehaviour
{
	public GameObject sharedBeatListener;

	public Material offMaterial;

	public bool startEnabled = true;

	public bool useKillerLayer;

	private AudioSource onSound;

	private Material startMaterial;

	private Killer killer;

	private Renderer renderer;

	private bool isEnabled = true;

	private bool activeBeatListening = true;

	private int startLayer;

	private int killerLayer;

	private bool lateStartRun;

	private void Start()
	{
		killer = GetComponent<Killer>();
		renderer = GetComponent<Renderer>();
		BeatListener beatListener = GetComponent<BeatListener>();
		// A BeatListener on this object takes precedence over the shared one.
		if (beatListener == null && sharedBeatListener != null)
		{
			beatListener = sharedBeatListener.GetComponent<BeatListener>();
		}
		if (beatListener)
		{
			beatListener.onBeat += OnBeat;
		}
		Globals.beatMaster.onBeatReset += OnBeatReset;
		if (useKillerLayer)
		{
			// The layers are looked up only when useKillerLayer is set, and only then do
			// EnableLaser and DisableLaser change the layer.
			startLayer = base.gameObject.layer;
			killerLayer = LayerMask.NameToLayer("Killer");
		}
	}

	private void LateStart()
	{
		// Captured before any toggle so that EnableLaser can restore it after DisableLaser has
		// swapped in offMaterial.
		startMaterial = GetComponent<Renderer>().sharedMaterial;
		if (!startEnabled)
		{
			DisableLaser();
		}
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
		// While listening is deactivated, beats are ignored, but a beat reset still applies
		// startEnabled.
		if (activeBeatListening)
		{
			if (isEnabled)
			{
				DisableLaser();
			}
			else
			{
				EnableLaser();
			}
		}
	}

	private void EnableLaser()
	{
		isEnabled = true;
		renderer.material = startMaterial;
		if (killer)
		{
			killer.SetKillerEnabled(true);
		}
		if (useKillerLayer)
		{
			base.gameObject.layer = killerLayer;
		}
		if (base.transform.childCount > 0)
		{
			base.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
		}
	}

	private void DisableLaser()
	{
		isEnabled = false;
		renderer.material = offMaterial;
		if (killer)
		{
			killer.SetKillerEnabled(false);
		}
		if (useKillerLayer)
		{
			base.gameObject.layer = startLayer;
		}
		if (base.transform.childCount > 0)
		{
			base.transform.GetChild(0).GetComponent<Renderer>().enabled = false;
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
