using UnityEngine;

/// <summary>
/// A trigger collider that reacts when a reflection bullet passes through it.
/// </summary>
public interface IBulletReceiverTrigger
{
	void BulletHit(RaycastHit hitInfo, Bullet bullet);
}
