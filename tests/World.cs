using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine world in a temporary working directory for each test (the save file lies there).</summary>
public abstract class World : IDisposable
{
    readonly string oldDir = Directory.GetCurrentDirectory();
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected World()
    {
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        EngineHost.NewWorld();
        Globals.save_LevelProgress = 0;
        Globals.save_bonusStage = Globals.save_bonusStage_2 = Globals.save_bonusStage_3 = false;
        Globals.save_bonusStageMirror = Globals.save_bonusStageMirror_2 = Globals.save_bonusStageMirror_3 = false;
        MirrorModeManager.mirrorModeActive = MirrorModeManager.respawnFromMirror = false;
        MySaveDataLoader.savedataLoaded = false;
        MySaveDataLoader.showRevealScene = false;
    }

    public void Dispose()
    {
        // A level completion saves on its own thread (SaveLoad.SaveAsync): let it open its file before the folder goes.
        bool progressed = Globals.save_LevelProgress > 0 || Globals.save_bonusStage || Globals.save_bonusStageMirror;
        for (int i = 0; progressed && i < 100 && !File.Exists(Path.Combine(dir, "140.sav")); i++)
            System.Threading.Thread.Sleep(10);
        Directory.SetCurrentDirectory(oldDir);
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    protected static GameObject Make(string name, Vector3 position, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }
}
