using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for zones that react to reflected shots. Bullets are tracked between trigger enter and
/// exit, and BlockTrigger is called for each qualifying one.
/// </summary>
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
		PlayerReflectionBullet component = collider.GetComponent<PlayerReflectionBullet>();
		if ((bool)component)
		{
			bulletsInZone.Add(component);
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		PlayerReflectionBullet component = collider.GetComponent<PlayerReflectionBullet>();
		if ((bool)component)
		{
			bulletsInZone.Remove(component);
		}
	}

	protected virtual void BlockTrigger(PlayerReflectionBullet bullet)
	{
		Debug.Log("HEEEEEEST");
	}

	protected virtual void FixedUpdate()
	{
		List<PlayerReflectionBullet> list = new List<PlayerReflectionBullet>();
		foreach (PlayerReflectionBullet item in bulletsInZone)
		{
			bool flag = false;
			if ((bool)item)
			{
				Vector3 vector = base.transform.position - item.transform.position;
				Vector3 vector2 = base.transform.position - item.GetLastFramePos();
				// Qualifies when the vectors from the bullet's current and last-frame positions to
				// the centre point within 90 degrees of each other.
				if (Vector3.Dot(vector, vector2) > 0f)
				{
					flag = true;
				}
			}
			else
			{
				// Destroyed bullets also qualify, so BlockTrigger can receive a destroyed
				// reference.
				flag = true;
			}
			if (flag)
			{
				list.Add(item);
				BlockTrigger(item);
			}
		}
		// Removal happens after the loop because changing the list inside foreach would throw.
		foreach (PlayerReflectionBullet item2 in list)
		{
			bulletsInZone.Remove(item2);
		}
	}
}
