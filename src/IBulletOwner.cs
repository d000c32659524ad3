using UnityEngine;

/// <summary>
/// The emitter a reflection bullet returns to.
/// </summary>
public interface IBulletOwner
{
	void CollectBullet(PlayerReflectionBullet bullet);
	GameObject GetGameObject();
}
