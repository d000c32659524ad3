/*
 * An empty MonoBehaviour base type from which weapon components such as SphereWeaponLaser derive.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {
}
