using UnityEngine;

/// <summary>
/// Something that holds a reflection bullet until it lets it go.
/// </summary>
public interface IBulletHolder
{
	void ReleaseBullet();
}
