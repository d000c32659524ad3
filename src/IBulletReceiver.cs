using UnityEngine;

/// <summary>
/// A solid collider that reacts when a reflection bullet hits it.
/// </summary>
public interface IBulletReceiver
{
	void BulletHit(RaycastHit hitInfo, Bullet bullet);
}
