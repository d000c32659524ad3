/*
 * Holds two pools: boss bullets, taken from this object's direct children, and bombs, taken from
 * the children of bulletBombsParent when it is set. It hands out the next free entry of either
 * pool in round-robin order.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletCollection : MonoBehaviour {
    public Transform bulletBombsParent;
    private int index;
    private int bombIndex;
    private List<BulletBossBullet> bullets = new List<BulletBossBullet>();
    private List<BulletBomb> bulletBombs = new List<BulletBomb>();
	void Start () {
        for (int i = 0; i < transform.GetChildCount(); i++) {
            bullets.Add(transform.GetChild(i).GetComponent<BulletBossBullet>());
        }
        if (bulletBombsParent != null) {
            for (int i = 0; i < bulletBombsParent.GetChildCount(); i++) {
                bulletBombs.Add(bulletBombsParent.GetChild(i).GetComponent<BulletBomb>());
            }
        }
    }
	
    /// <summary>
    /// The search starts one past the last slot handed out, so with three bullets and index 0 the
    /// first check is slot 1. If Count + 1 checks find nothing free, element 0 is returned even
    /// though it is active.
    /// </summary>
    public BulletBossBullet GetNextInactiveBullet() {
        int i = 0;
        while (true) {
            i++;
            index++;
            if (index == bullets.Count) {
                index = 0;
            }
            if (!bullets[index].IsBulletActive()) {
                return bullets[index];
            }
            if (i > bullets.Count) {
                return bullets[0];
            }
        }
    }

    public BulletBomb GetNextInactiveBomb() {
        int i = 0;
        while (true) {
            i++;
            bombIndex++;
            if (bombIndex == bulletBombs.Count) {
                bombIndex = 0;
            }
            if (!bulletBombs[bombIndex].IsBulletActive()) {
                return bulletBombs[bombIndex];
            }
            if (i > bulletBombs.Count) {
                return bulletBombs[0];
            }
        }
    }
	void Update () {
	}
}
