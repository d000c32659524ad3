/*
 * Debug helpers. Start collects every BossGate under the object named Levels and sorts them by
 * globalBeatLayer. UpdateLoadLevelCheat polls the keyboard and jumps between scenes: 0 opens the
 * menu, Alt+R reloads the current scene, and 1 to 4 load numbered levels after preparing the
 * levels manager. The static audioMuted flag is shared with FadeAndQuit, which reads it every
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cheat : MonoBehaviour {
	public const bool cheatEnabled = false;

	List<BossGate> beatSwitches = new List<BossGate>();

	public GameObject keyPrefab;

	/// <summary>
	/// When true, FadeAndQuit sets AudioListener.volume to 0 every frame, whatever the fade value.
	/// </summary>
	public static bool audioMuted = false;
	// Use this for initialization
	void Start () {
		GameObject levels = GameObject.Find("Levels");
		// Unity's implicit bool conversion is false when no object is named Levels, so the list
		// stays empty and the sort has nothing to order.
		if (levels)
		{
			foreach (BossGate s in levels.GetComponentsInChildren<BossGate>())
			{
				beatSwitches.Add(s);
			}
		}

		// Orders switches by globalBeatLayer ascending; equal layers compare equal, so their order
		// is not fixed.
		beatSwitches.Sort(delegate(BossGate s1, BossGate s2)
		                  {
			if (s1.globalBeatLayer < s2.globalBeatLayer)
				return -1;
			else if (s1.globalBeatLayer > s2.globalBeatLayer)
				return 1;
			else
				return 0;
		});
	}
	
	void UpdateLoadLevelCheat()
	{
		// GetKey is true on every frame the key is held, so the load call repeats until the scene
		// changes. The LeftAlt check keeps plain number keys apart from Alt combinations.
		if (Input.GetKey(KeyCode.Alpha0) && !Input.GetKey(KeyCode.LeftAlt))
		{
			Application.LoadLevel("Level_Menu");
		}
		if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.R))
		{
			Application.LoadLevel(Application.loadedLevelName);
		}
		
		if (Input.GetKey(KeyCode.Alpha1) && !Input.GetKey(KeyCode.LeftAlt))
		{
			// The manager is reset and given the current scene name before LoadLevel, while
			// Application.loadedLevelName still names the scene being left.
			Globals.levelsManager.InitializeForNewScene();
			Globals.levelsManager.SetPreviousLevel(Application.loadedLevelName);
			Application.LoadLevel("Level1_BeatsAndJumps");
		}
		if (Input.GetKey(KeyCode.Alpha2) && !Input.GetKey(KeyCode.LeftAlt))
		{
			Globals.levelsManager.InitializeForNewScene();
			Globals.levelsManager.SetPreviousLevel(Application.loadedLevelName);
			Application.LoadLevel("Level2_SnakesAndLasers");
		}
		if (Input.GetKey(KeyCode.Alpha3) && !Input.GetKey(KeyCode.LeftAlt))
		{
			Globals.levelsManager.InitializeForNewScene();
			Globals.levelsManager.SetPreviousLevel(Application.loadedLevelName);
			Application.LoadLevel("Level3_Scales");
		}
		if (Input.GetKey(KeyCode.Alpha4) && !Input.GetKey(KeyCode.LeftAlt))
		{
			Globals.levelsManager.InitializeForNewScene();
			Globals.levelsManager.SetPreviousLevel(Application.loadedLevelName);
			Application.LoadLevel("Level4_Test");
		}
	}

	// Update is called once per frame
	void Update () {
	}
}
