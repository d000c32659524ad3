using UnityEngine;

/// <summary>
/// Moving ground that carries the player standing on it.
/// </summary>
public interface IGroundVelocity
{
	Vector3 GetGroundVelocity();
}
