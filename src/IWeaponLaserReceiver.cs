using UnityEngine;

/// <summary>
/// Something a weapon laser can hit (bosses, switch blocks).
/// </summary>
public interface IWeaponLaserReceiver
{
	void LaserHit(Weapon laser);
}
