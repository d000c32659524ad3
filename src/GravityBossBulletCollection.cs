using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool of the gravity boss's bullets, built from the child objects at Start (every child carries a
/// GravityBossBullet). Also holds the bounds the bullets fly in: arenaLeft and arenaRight are the
/// arena's bulletsArenaLeft and bulletsArenaRight, which GravityBossArena narrows after its second turn.
/// </summary>
public class GravityBossBulletCollection : MonoBehaviour {
	public Transform arenaLeft;
	public Transform arenaRight;
	public Transform floor;
	public Transform ceiling;
	private int index;
	private List<GravityBossBullet> bullets = new List<GravityBossBullet>();

	void Start () {
		for (int i = 0; i < transform.childCount; i++) {
			GravityBossBullet bullet = transform.GetChild(i).GetComponent<GravityBossBullet>();
			bullets.Add(bullet);
			bullet.RemoveBullet();
		}
	}

	/// <summary>
	/// Round-robin search starting after the last index handed out. If every bullet is in use, the
	/// next one in turn is taken anyway.
	/// </summary>
	public GravityBossBullet GetNextInactiveBullet() {
		for (int i = 0; i < bullets.Count; i++) {
			index = (index + 1) % bullets.Count;
			if (!bullets[index].IsBulletActive()) {
				return bullets[index];
			}
		}
		index = (index + 1) % bullets.Count;
		return bullets[index];
	}

	public void FreezeBullets() {
		for (int i = 0; i < bullets.Count; i++) {
			if (bullets[i].IsBulletActive()) {
				bullets[i].Freeze();
			}
		}
	}

	public void RemoveAllBullets() {
		for (int i = 0; i < bullets.Count; i++) {
			bullets[i].RemoveBullet();
		}
	}
}
