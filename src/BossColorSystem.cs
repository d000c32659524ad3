/*
 * Flickers the level's colour scheme when the boss is hit. Start builds one list of ColorChange
 * components per colour folder. Each hit advances hitCount and starts a seven-frame flicker in
 * Update between folder hitCount and folder hitCount-1, which ends on the new folder. UpdateColor
 * points the colour sphere's matching ColorChange entries at a folder's target materials and sets
 * the player white or black from a fixed index table per boss type. A respawn after any hit
 * restores folder 0 and a white player.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossColorSystem : MonoBehaviour {
	public Level1BossSequence bossSequence;
	public GravityBoss gravityBoss;
	
	public ColorSphere colorSphere;
	
	public List<Transform> colorFolders;
	
	bool playerIsWhite = true;
	
	int hitCount;
	
	List<List<ColorChange>> colorLists = new List<List<ColorChange>>();
	
	int frameSwapCount;
	bool colorChangeActive = false;
	
	public bool trailer;
	
	void Start () {
		if (bossSequence) {
			bossSequence.bossHit += BossHit;
		}
		if (gravityBoss) {
			gravityBoss.hasBeenHit += OnGravityBossHit;
		}
		Globals.player.GetComponent<MyCharacterController>().Respawned += Respawn;
		Globals.player.GetComponent<MyCharacterController>().Killed += Kill;
		
		// colorLists[i] lines up with colorFolders[i], so a hit count can index either one.
		for (int i=0;i<colorFolders.Count;i++) {
			colorLists.Add(new List<ColorChange>());
			foreach (ColorChange c in colorFolders[i].GetComponentsInChildren<ColorChange>()) {
				colorLists[i].Add(c);
			}
		}
	}
	
	void OnGravityBossHit () {
		BossHit(null);	
	}
	
	void Kill () {
		// Death only whitens the player; the level colours stay until Respawn.
		if (gameObject.active && hitCount > 0) {
			Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.white,1f);
		}
	}
	
	void Respawn () {
		if (gameObject.active && hitCount > 0) {
			UpdateColor(0);
			hitCount = 0;
			colorChangeActive = false;
			Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.white,1f);
		}
	}
	
	void BossHit (BossCube cube) {
		hitCount ++;
		frameSwapCount = 0;
		colorChangeActive = true;
		// The count wraps: with 4 folders, hits give 1, 2, 3, then 1 again, and the flicker then
		// alternates between folders 1 and 0.
		if (hitCount >= colorFolders.Count) {
			hitCount = 1;
		}
	}
	
	void UpdateColor (int index) {
		if (bossSequence) {
			if (index == 0 || index == 1 || index == 3 || index == 5 || index == 7 || index == 8) {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.white,1f);
			} else {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.black,1f);
			}
		} else if (gravityBoss) {
			if (index == 0 || index == 2 || index == 4 || index == 6 || index == 8 || index == 10) {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.white,1f);
			} else {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.black,1f);
			}
		}
		// This check runs after the boss checks, so when trailer is set its table decides the
		// final player colour.
		if (trailer) {
			if (index == 0 || index == 2 || index == 4 || index == 6 || index == 7) {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.white,1f);
			} else {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.SetColor(Color.black,1f);
			}
		}
		// A sphere entry is retargeted only when it shares a sharedMaterial with an entry in the
		// chosen folder; other sphere entries keep their current target.
		for (int i=0;i<colorLists[index].Count;i++) {
			ColorChange current = colorLists[index][i];
			List<ColorChange> sphereColorList = colorSphere.GetColorChanges();
			for (int j=0;j<sphereColorList.Count;j++) {
				ColorChange sphereColorChange = sphereColorList[j];
				if (sphereColorChange.sharedMaterial == current.sharedMaterial) {
					sphereColorChange.targetColorMaterial = current.targetColorMaterial;
				}
			}
		}
	}
	
	void Update () {
		if (colorChangeActive) {
			// Frames 0, 2, 4 and 6 show the new folder and frames 1, 3 and 5 show the previous
			// one. The count stops at 7, so the new folder is the last one applied.
			if (frameSwapCount == 0 || frameSwapCount == 2 || frameSwapCount == 4 || frameSwapCount == 6) {
				UpdateColor(hitCount);
			} else if (frameSwapCount == 1 || frameSwapCount == 3 || frameSwapCount == 5) {
				UpdateColor(hitCount - 1);
			}
			
			frameSwapCount ++;
			if (frameSwapCount == 7) {
				colorChangeActive = false;
			}
		}
	}
}
