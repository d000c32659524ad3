/*
 * A 2D trigger area that tells a character controller when it enters or leaves, and whose on state
 * can flip on each beat of a BeatListener on the same object. When the zone is on, its renderer
 * shows and the border is hidden; when it is off, the reverse. A second listener can set the
 * border pulse on its beats.
 */
using UnityEngine;

public class FloatZone : MonoBehaviour, IFloatPlayer
{
	public float floatSpeed = 6.0f;

	public Renderer floatZoneBorder;
	public BeatListener borderPulseListener;

	private bool zoneIsActive = false;
	private float borderPulse = 0f;
	public bool startAsActive = true;
	// Use this for initialization
	void Start () 
	{
		if (startAsActive)
		{
			EnableZone();
		}
		else
		{
			DisableZone();
		}

		// Beat toggling is wired only when this object has its own BeatListener; without one the
		// zone keeps its start state.
		if (GetComponent<BeatListener>())
		{
			GetComponent<BeatListener>().onBeat += OnBeat;
		}

		if (borderPulseListener)
		{
			borderPulseListener.GetComponent<BeatListener>().onBeat += PulseBorder;
		}
	}

	void PulseBorder()
	{
		borderPulse = 1f;
	}

	void UpdateBorderPulse()
	{
		borderPulse -= Time.deltaTime * 5f;
		// borderPulse falls by 5 per second, so the alpha fades from 1 to 0.25 over 0.2 s; at 0.1
		// s the pulse is 0.5 and the alpha is 0.625.
		float colorFrac = Mathf.InverseLerp(0f, 1f, borderPulse);
		if (floatZoneBorder)
		{
			floatZoneBorder.GetComponent<ColorSystemBlock>().alpha = Mathf.Lerp(0.25f, 1f, colorFrac);
		}
	}

	void OnBeat()
	{
		if (!zoneIsActive)
		{
			EnableZone();
		}
		else
		{
			DisableZone();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (zoneIsActive)
		{
		}
	}

	public bool IsActive()
	{
		return zoneIsActive;
	}

	public float GetFloatSpeed()
	{
		return floatSpeed;
	}

	public void EnableZone()
	{
		zoneIsActive = true;
		if (GetComponent<Renderer>())
		{
			GetComponent<Renderer>().enabled = true;
		}

		if (floatZoneBorder)
		{
			floatZoneBorder.enabled = false;
		}
	}

	public void DisableZone()
	{
		zoneIsActive = false;
		if (GetComponent<Renderer>())
		{
			GetComponent<Renderer>().enabled = false;
		}

		if (floatZoneBorder)
		{
			floatZoneBorder.enabled = true;
		}
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		// Only objects whose attached rigidbody has a MyCharacterController are told, and the zone
		// passes itself as the IFloatPlayer.
		if (coll.attachedRigidbody && coll.attachedRigidbody.GetComponent<MyCharacterController>())
		{
			coll.attachedRigidbody.GetComponent<MyCharacterController>().EnterFloatZone(this);
		}
	}

	void OnTriggerExit2D(Collider2D coll)
	{
		if (coll.attachedRigidbody && coll.attachedRigidbody.GetComponent<MyCharacterController>())
		{
			coll.attachedRigidbody.GetComponent<MyCharacterController>().ExitFloatZone(this);
		}
	}
}
