using System.IO;
using UnityEngine;
using Xunit;

public class StartupTests : World
{
    string requested;

    GameObject Launcher()
    {
        EngineHost.SceneLoading += name => requested = name;
        GameObject go = new GameObject("Launcher");
        go.SetActive(false);
        go.AddComponent<BuildInfo>().version = "1.0";
        go.AddComponent<GameLauncher>().buildInfo = go.GetComponent<BuildInfo>();
        go.AddComponent<MySaveDataLoader>();
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void FirstStartMakesDefaultSaveAndAsksForMenuAfterATenthOfASecond()
    {
        Launcher();
        EngineHost.Frames(5);
        Assert.True(File.Exists("140.sav"));
        Assert.Null(requested);
        EngineHost.Seconds(0.1f);
        Assert.Equal("Level_Menu", requested);
        Assert.Equal(0, Globals.save_LevelProgress);
    }

    [Fact]
    public void SavedProgressIsReadBackOnStart()
    {
        Globals.save_LevelProgress = 3;
        SaveLoad.Save();
        Globals.save_LevelProgress = 0;
        Launcher();
        EngineHost.Seconds(0.2f);
        Assert.Equal(3, Globals.save_LevelProgress);
        Assert.Equal("Level_Menu", Application.loadedLevelName);
    }

    [Fact]
    public void CorruptSaveIsRewritten()
    {
        File.WriteAllText("140.sav", "not a save");
        Globals.save_LevelProgress = 2;
        SaveLoad.Load();
        Assert.Equal(2, Globals.save_LevelProgress);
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
