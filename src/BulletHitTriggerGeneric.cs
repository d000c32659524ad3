/*
 * Trigger-type bullet receiver whose hit handler does nothing.
 */
using UnityEngine;

public class BulletHitTriggerGeneric : MonoBehaviour, IBulletReceiverTrigger
{
	public void BulletHit (RaycastHit hitInfo, Bullet bullet)
	{
	
	}
}
