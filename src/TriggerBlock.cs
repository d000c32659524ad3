/*
 * A base class that tracks reflection bullets inside its trigger. On each physics step it calls
 * BlockTrigger for each qualifying bullet and then drops it from the zone, so a bullet triggers
 * once per entry. Subclasses override BlockTrigger.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TriggerBlock : MonoBehaviour
{
	protected List<PlayerReflectionBullet> bulletsInZone = new List<PlayerReflectionBullet>();

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider collider)
	{
		PlayerReflectionBullet bullet = collider.GetComponent<PlayerReflectionBullet>();
		if (bullet)
		{
			bulletsInZone.Add(bullet);
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		PlayerReflectionBullet bullet = collider.GetComponent<PlayerReflectionBullet>();
		if (bullet)
		{
			bulletsInZone.Remove(bullet);
		}
	}

	protected virtual void BlockTrigger(PlayerReflectionBullet bullet)
	{
		Debug.Log("HEEEEEEST");
	}

	protected virtual void FixedUpdate()
	{
		List<PlayerReflectionBullet> triggeredBullets = new List<PlayerReflectionBullet>();
		foreach (PlayerReflectionBullet bullet in bulletsInZone)
		{
			bool qualifies = false;
			if (bullet)
			{
				Vector3 toCentre = base.transform.position - bullet.transform.position;
				Vector3 lastToCentre = base.transform.position - bullet.GetLastFramePos();
				// A positive dot means the vectors to the centre from this step's and last frame's
				// positions point the same way. Destroyed bullets also qualify, so they get
				// removed, and BlockTrigger then receives a destroyed reference.
				if (Vector3.Dot(toCentre, lastToCentre) > 0f)
				{
					qualifies = true;
				}
			}
			else
			{
				qualifies = true;
			}
			if (qualifies)
			{
				triggeredBullets.Add(bullet);
				BlockTrigger(bullet);
			}
		}
		// Removal happens after the loop because changing the list during its foreach would throw.
		foreach (PlayerReflectionBullet triggered in triggeredBullets)
		{
			bulletsInZone.Remove(triggered);
		}
	}
}
