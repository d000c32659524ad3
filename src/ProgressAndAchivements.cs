/*
 * Records level completion. Each LevelNCompleted reads the mirror flag, grants that mode's
 * achievement, and raises the stored progress or sets a bonus flag only if it is not already
 * reached. It saves asynchronously only when something changed, then calls HandleCompletion with
 * the level number and mode.
 */
using UnityEngine;

public static class ProgressAndAchivements
{
	/// <summary>
	/// Progress values are ordered, and all mirror values are above the normal ones. So finishing a
	/// normal level after any mirror level never lowers the stored progress.
	/// </summary>
	private const int LEVEL_PROGRESS_1_OVER = 2;
	private const int LEVEL_PROGRESS_2_OVER = 3;
	private const int LEVEL_PROGRESS_3_OVER = 4;
	private const int LEVEL_PROGRESS_MIRROR_1_OVER = 5;
	private const int LEVEL_PROGRESS_MIRROR_2_OVER = 6;
	private const int LEVEL_PROGRESS_MIRROR_3_OVER = 7;

	private static void GrantAchievement(string achievementId)
	{
	}

	public static void HandleCompletion (int level, bool mirror)
	{
	}

	public static void Level1Completed()
	{
		bool mirror = MirrorModeManager.mirrorModeActive;

		if (!mirror)
		{
			GrantAchievement("Achievement1");

			// Progress only rises. For example, with stored progress 5, finishing level 1 normally
			// leaves it at 5 and writes no save.
			if (Globals.save_LevelProgress < LEVEL_PROGRESS_1_OVER)
			{
				Globals.save_LevelProgress = LEVEL_PROGRESS_1_OVER;
                SaveLoad.SaveAsync();
			}
		}
		else
		{
			GrantAchievement("Achievement4");

			if (Globals.save_LevelProgress < LEVEL_PROGRESS_MIRROR_1_OVER)
			{
				Globals.save_LevelProgress = LEVEL_PROGRESS_MIRROR_1_OVER;
                SaveLoad.SaveAsync();
			}
		}

		HandleCompletion(1, mirror);
	}

	public static void Level2Completed()
	{
		bool mirror = MirrorModeManager.mirrorModeActive;

		if (!mirror)
		{
			GrantAchievement("Achievement2");

			if (Globals.save_LevelProgress < LEVEL_PROGRESS_2_OVER)
			{
				Globals.save_LevelProgress = LEVEL_PROGRESS_2_OVER;
                SaveLoad.SaveAsync();
			}
		}
		else
		{
			GrantAchievement("Achievement5");

			if (Globals.save_LevelProgress < LEVEL_PROGRESS_MIRROR_2_OVER)
			{
				Globals.save_LevelProgress = LEVEL_PROGRESS_MIRROR_2_OVER;
                SaveLoad.SaveAsync();
			}
		}

		HandleCompletion(2, mirror);
	}

	public static void Level3Completed()
	{
		bool mirror = MirrorModeManager.mirrorModeActive;

		if (!mirror)
		{
			GrantAchievement("Achievement3");

			if (Globals.save_LevelProgress < LEVEL_PROGRESS_3_OVER)
			{
				Globals.save_LevelProgress = LEVEL_PROGRESS_3_OVER;
                SaveLoad.SaveAsync();
			}
		}
		else
		{
			GrantAchievement("Achievement6");

			if (Globals.save_LevelProgress < LEVEL_PROGRESS_MIRROR_3_OVER)
			{
				Globals.save_LevelProgress = LEVEL_PROGRESS_MIRROR_3_OVER;
                SaveLoad.SaveAsync();
			}
		}

		HandleCompletion(3, mirror);
	}

	public static void Level4Completed()
	{
		bool mirror = MirrorModeManager.mirrorModeActive;

		if (!mirror)
		{
			GrantAchievement("Achievement7");

			// Bonus flags are only ever set, never cleared. The _2 and _3 flags are not touched
			// here.
			if (!Globals.save_bonusStage)
			{
                Globals.save_bonusStage = true;
                SaveLoad.SaveAsync();
			}
		}
		else
		{
			GrantAchievement("Achievement8");

			if (!Globals.save_bonusStageMirror)
			{
                Globals.save_bonusStageMirror = true;
                SaveLoad.SaveAsync();
			}
		}

		HandleCompletion(4, mirror);
	}
}
