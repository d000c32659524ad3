/*
 * Fires the boss cubes in turn on music beats. When nothing is queued, every active BossCube8 and
 * BossCube4 is queued. Each beat then shoots either one BossCube8 or, once those are used up, up
 * to two BossCube4s. A player respawn empties both queues, so the next beat starts a fresh round.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletBossSequence : MonoBehaviour {
    public List<BossCube8> bossCubes8;
    public List<BossCube4> bossCubes4;
    private List<BossCube8> shootQueue8 = new List<BossCube8>();
    private List<BossCube4> shootQueue4 = new List<BossCube4>();
    void Start () {
        GetComponent<BeatListener>().onBeat += new BeatListener.OnBeat(OnBeat);
        Globals.player.GetComponent<MyCharacterController>().Respawned += new MyCharacterController.PlayerKilledHandler(OnRespawned);
    }

    void OnRespawned () {
        shootQueue8.Clear();
        shootQueue4.Clear();
    }

    void OnBeat() {
        if (shootQueue8.Count == 0 && shootQueue4.Count == 0) {
            for (int i = 0; i < bossCubes8.Count; i++) {
                BossCube8 cube = bossCubes8[i];
                if (cube.gameObject.active) {
                    shootQueue8.Add(cube);
                }
            }
            for (int i = 0; i < bossCubes4.Count; i++) {
                BossCube4 cube = bossCubes4[i];
                if (cube.gameObject.active) {
                    shootQueue4.Add(cube);
                }
            }
        }

        int shootCount = 0;
        // Each shot adds 2, so the loop ends after one BossCube8. The inner loop ignores the count
        // and can fire two BossCube4s. For example, three 8-cubes and two 4-cubes take four beats,
        // and the fifth beat refills the queues.
        while (shootCount < 2 && (shootQueue4.Count > 0 || shootQueue8.Count > 0)) {
            if (shootQueue8.Count > 0) {
                BossCube8 cube = shootQueue8[0];
                cube.Shoot();
                shootQueue8.RemoveAt(0);
                shootCount += 2;

            } else {
                for (int i = 0; i < 2; i++) {
                    if (shootQueue4.Count > 0) {
                        BossCube4 cube = shootQueue4[0];
                        cube.Shoot();
                        shootQueue4.RemoveAt(0);
                        shootCount += 2;
                    }
                }
            }
        }
    }

	void Update () {
	}
}
