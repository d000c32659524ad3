/*
 * Accepts bullet hits and ignores them, with no effect.
 */
using UnityEngine;

public class BulletHitGeneric : MonoBehaviour, IBulletReceiver
{
	public void BulletHit (RaycastHit hitInfo, Bullet bullet)
	{
	
	}
}
