using UnityEngine;

/// <summary>
/// A zone that makes the player float while it is active.
/// </summary>
public interface IFloatPlayer
{
	bool IsActive();
	float GetFloatSpeed();
}
