/*
 * Declares a MonoBehaviour component that adds no members of its own.
 */
using UnityEngine;

public class BulletRemover : MonoBehaviour {
}
