/*
 * Tests of startup through the launcher. They check that a first start writes a default save,
 * prints the version and requests the menu after a short delay. They also check that saved
 * progress and bonus flags come back, that an unreadable save is replaced, and that a reveal flag
 * changes the requested scene. Launcher records the last scene name passed to SceneLoading in
 * requested.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartupTests : World
{
    string requested;

    void Launcher()
    {
        EngineHost.SceneLoading += name => requested = name;
        Level.Launcher("1.0");
    }

    [Fact]
    public void FirstStartMakesDefaultSaveAndAsksForMenuAfterATenthOfASecond()
    {
        // Console output is captured only while the launcher starts, and the finally block
        // restores it even if the launch throws.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try { Launcher(); } finally { Console.SetOut(console); }
        Assert.Contains("140 version: [1.0]", log.ToString());
        // The save exists after 5 frames, but the menu must not be requested until 0.1 s later.
        EngineHost.Frames(5);
        Assert.True(File.Exists("140.sav"));
        Assert.Null(requested);
        EngineHost.Seconds(0.1f);
        Assert.Equal("Level_Menu", requested);
        Assert.Equal(0, Globals.save_LevelProgress);
    }

    static bool[] Flags()
    {
        return new[] { Globals.save_bonusStage, Globals.save_bonusStageMirror, Globals.save_bonusStage_2,
            Globals.save_bonusStageMirror_2, Globals.save_bonusStage_3, Globals.save_bonusStageMirror_3 };
    }

    /// <summary>
    /// Takes the six flags in the same order that Flags returns them; new bool[6] clears them all.
    /// </summary>
    static void SetFlags(params bool[] f)
    {
        Globals.save_bonusStage = f[0]; Globals.save_bonusStageMirror = f[1]; Globals.save_bonusStage_2 = f[2];
        Globals.save_bonusStageMirror_2 = f[3]; Globals.save_bonusStage_3 = f[4]; Globals.save_bonusStageMirror_3 = f[5];
    }

    [Fact]
    public void SavedValuesAreReadBackOnStart()
    {
        bool[] flags = { true, false, false, true, true, false };
        Globals.save_LevelProgress = 3;
        SetFlags(flags);
        SaveLoad.Save();
        Globals.save_LevelProgress = 0;
        SetFlags(new bool[6]);
        Launcher();
        EngineHost.Seconds(0.2f);
        Assert.Equal(3, Globals.save_LevelProgress);
        Assert.Equal(flags, Flags());
        Assert.Equal("Level_Menu", Application.loadedLevelName);
        // The flags are static, so clearing them keeps them from leaking into other tests.
        SetFlags(new bool[6]);
    }

    [Fact]
    public void CorruptSaveIsRewritten()
    {
        // The first Load cannot read this text and keeps the in-memory 2. The second Load, with
        // progress set to 0, reads 2 back, which shows the file was replaced with a save of 2.
        File.WriteAllText("140.sav", "not a save");
        Globals.save_LevelProgress = 2;
        SaveLoad.Load();
        Assert.Equal(2, Globals.save_LevelProgress);
        Globals.save_LevelProgress = 0;
        SaveLoad.Load();
        Assert.Equal(2, Globals.save_LevelProgress);
    }

    [Fact]
    public void RevealSceneIsAskedForWhenTheSaveSaysSo()
    {
        MySaveDataLoader.showRevealScene = true;
        Launcher();
        EngineHost.Seconds(0.2f);
        Assert.Equal("Level4Reveal", requested);
    }
}
