/*
 * Tests of level-completion progress, the 140.sav save file and how SaveLoad.Load reads it back,
 * all run against the real working directory. The constructor resets mirror mode and two bonus
 * flags, which are static and shared between tests. WaitForSave polls the file until it can be
 * deserialized, and SaveAppearsWithin checks that no save reappears after the file was deleted.
 * The last theory writes hand-built BinaryFormatter streams through Renamer and ProgressOnly to
 * check which saves Load accepts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;
using Xunit;

public class ProgressTests : World
{
    public ProgressTests()
    {
        MirrorModeManager.mirrorModeActive = false;
        Globals.save_bonusStage = Globals.save_bonusStageMirror = false;
    }

    static void StartGame()
    {
        Level.Launcher("1.0");
        EngineHost.Seconds(0.2f);
    }

    // SaveAsync writes on its own thread: poll (bounded) until the file holds a whole save.
    static SaveData WaitForSave()
    {
        // A missing or empty file is skipped. A Deserialize failure on a partly written file is
        // swallowed and retried every 5 ms, and after 5 s a TimeoutException is thrown.
        for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < 5000; Thread.Sleep(5))
        {
            if (!File.Exists("140.sav") || new FileInfo("140.sav").Length == 0) continue;
            try { using (Stream s = File.OpenRead("140.sav")) return (SaveData)new BinaryFormatter().Deserialize(s); }
            catch (Exception) { }
        }
        throw new TimeoutException("140.sav was not written");
    }

    // A write that should not happen would land within this bound.
    static bool SaveAppearsWithin(int ms)
    {
        // True as soon as the file exists, so the caller must delete it first for the result to
        // mean anything.
        for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(5))
            if (File.Exists("140.sav")) return true;
        return false;
    }

    /// <summary>
    /// Indexed by level-1, so levels 1 to 4 map to entries 0 to 3.
    /// </summary>
    static readonly Action[] completed =
    {
        ProgressAndAchivements.Level1Completed, ProgressAndAchivements.Level2Completed,
        ProgressAndAchivements.Level3Completed, ProgressAndAchivements.Level4Completed
    };

    [Fact]
    public void CompletedLevelIsSavedAndReadBackOnTheNextStart()
    {
        StartGame();
        Assert.Equal("Level_Menu", Application.loadedLevelName);
        // Deleting the file first means WaitForSave can only read the save caused by this
        // completion.
        File.Delete("140.sav");
        ProgressAndAchivements.Level1Completed();
        Assert.Equal(2, WaitForSave().levelProgress);
        // Clears the in-memory progress and the loaded flag so the second start has to read the
        // file again.
        EngineHost.NewWorld();
        Globals.save_LevelProgress = 0;
        MySaveDataLoader.savedataLoaded = false;
        StartGame();
        Assert.Equal(2, Globals.save_LevelProgress);
        Assert.Equal("Level_Menu", Application.loadedLevelName);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Completing level n sets progress to n+1 in normal mode and n+4 in mirror mode. Progress
    /// starts at expected-1, so each completion raises it by one and saves. A repeat at equal
    /// progress, and another at 7, must neither lower progress nor write a save.
    /// </summary>
    [Theory]
    [InlineData(1, false, 2)]
    [InlineData(2, false, 3)]
    [InlineData(3, false, 4)]
    [InlineData(1, true, 5)]
    [InlineData(2, true, 6)]
    [InlineData(3, true, 7)]
    public void CompletionRaisesProgressAndSavesOnlyWhenItRose(int level, bool mirror, int expected)
    {
        MirrorModeManager.mirrorModeActive = mirror;
        Globals.save_LevelProgress = expected - 1;
        completed[level - 1]();
        Assert.Equal(expected, Globals.save_LevelProgress);
        Assert.Equal(expected, WaitForSave().levelProgress);
        File.Delete("140.sav");
        completed[level - 1]();
        Globals.save_LevelProgress = 7;
        completed[level - 1]();
        Assert.Equal(7, Globals.save_LevelProgress);
        Assert.False(SaveAppearsWithin(300));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Level4CompletionSetsItsBonusFlagAndSavesOnce(bool mirror)
    {
        MirrorModeManager.mirrorModeActive = mirror;
        // Progress already holds what level 4 would set (4, or 7 in mirror mode), so only the
        // bonus flag changes. One save is still expected, and a second completion must not save.
        Globals.save_LevelProgress = mirror ? 7 : 4;
        ProgressAndAchivements.Level4Completed();
        SaveData saved = WaitForSave();
        Assert.Equal(new[] { !mirror, mirror }, new[] { saved.bonusStageUnlocked, saved.bonusStageUnlockedMirror });
        Assert.Equal(new[] { !mirror, mirror }, new[] { Globals.save_bonusStage, Globals.save_bonusStageMirror });
        Assert.Equal(mirror ? 7 : 4, saved.levelProgress);
        File.Delete("140.sav");
        ProgressAndAchivements.Level4Completed();
        Assert.False(SaveAppearsWithin(300));
    }

    // Stores the given assembly and type names, as another build or another type would.
    sealed class Renamer : SerializationBinder
    {
        /// <summary>
        /// Only BindToName is exercised, because the formatter here only serializes; it writes
        /// whatever names are set in these fields.
        /// </summary>
        public string assembly, type;
        public override void BindToName(Type t, out string assemblyName, out string typeName) { assemblyName = assembly; typeName = type; }
        public override Type BindToType(string assemblyName, string typeName) { return null; }
    }

    // A save lacking every field but levelProgress.
    [Serializable]
    sealed class ProgressOnly : ISerializable
    {
        /// <summary>
        /// Written under the name SaveData by Renamer, this yields a SaveData stream holding only
        /// levelProgress=3.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) { info.AddValue("levelProgress", 3); }
    }

    /// <summary>
    /// The first stream carries a different assembly version and still loads 3, so both Loads give
    /// 3. A foreign type name or a missing field is rejected and keeps the in-memory 1. The second
    /// Load, run after progress is set to 0, still reads 1, which shows the file was rewritten with
    /// 1.
    /// </summary>
    [Theory]
    [InlineData("Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null", "SaveData", true, 3)]
    [InlineData("Game", "SaveDataOld", true, 1)]
    [InlineData("Game", "SaveData", false, 1)]
    public void SaveOfAnotherBuildIsReadButAForeignTypeOrMissingFieldIsRewritten(string assembly, string type, bool complete, int expected)
    {
        using (Stream s = File.Create("140.sav"))
            new BinaryFormatter { Binder = new Renamer { assembly = assembly, type = type } }
                .Serialize(s, complete ? new SaveData { levelProgress = 3 } : (object)new ProgressOnly());
        Globals.save_LevelProgress = 1;
        SaveLoad.Load();
        Assert.Equal(expected, Globals.save_LevelProgress);
        Globals.save_LevelProgress = 0;
        SaveLoad.Load();
        Assert.Equal(expected, Globals.save_LevelProgress);
    }
}
