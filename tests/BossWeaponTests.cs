using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BossWeaponTests : World
{
    readonly ITestOutputHelper log;
    public BossWeaponTests(ITestOutputHelper log) { this.log = log; }

    MyCharacterController player;
    Transform level;

    void Scene()
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(0f, 0.0125f, 0f));
        Level.Camera(player.gameObject);
        Level.Death(0.5f);
        level = Level.Levels(new Vector3(0f, 0.5f, 0f)).transform;
        Level.Active(Level.Box("Floor", level, new Vector3(0f, -1f, 0f), new Vector3(60f, 1f, 1f), "Default"));
        Level.LevelsManager();
    }

    GameObject Obj(string name, Vector3 pos, params Type[] types)
    {
        GameObject go = Level.Inactive(name, level, pos, types);
        if (go.GetComponent<Renderer>()) go.GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        return go;
    }

    static BeatListener Beats(GameObject go, params int[] ids)
    {
        BeatListener l = go.GetComponent<BeatListener>() ?? go.AddComponent<BeatListener>();
        l.beatIds = new List<int>(ids);
        return l;
    }

    SphereWeaponLaser Orb(Vector3 pos, Vector3 enterTarget)
    {
        GameObject go = Obj("Orb", pos, typeof(SphereCollider), typeof(AudioSource), typeof(SphereWeaponLaser));
        go.GetComponent<SphereCollider>().isTrigger = true;
        SphereWeaponLaser orb = go.GetComponent<SphereWeaponLaser>();
        orb.shootBeatSlow = Beats(go, 0, 8);
        GameObject gfx = Level.Active(Obj("Gfx", pos, typeof(Animation), typeof(MeshRenderer)));
        gfx.transform.SetParent(go.transform, true);
        AnimationClip clip = new AnimationClip { name = "charge", length = 0.5f };
        orb.animationNode = gfx.GetComponent<Animation>();
        orb.animationNode.AddClip(clip, clip.name);
        orb.animationNode.clip = clip;
        orb.gfxLaser = Level.Active(Obj("Laser", pos, typeof(MeshRenderer)));
        orb.gfxLaser.transform.localScale = new Vector3(0.3f, 1f, 1f);
        orb.laserWidthAnimation = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        orb.chargeSound = orb.shootAudioToPitch = go.GetComponent<AudioSource>();
        orb.shootSoundLayer = Level.Active(Obj("ShootLayer", pos, typeof(AudioSyncLayer))).GetComponent<AudioSyncLayer>();
        orb.enterSceneTarget = Level.Active(Obj("EnterTarget", enterTarget)).transform;
        orb.enterSceneSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        orb.arenaEnterPos = Level.Active(Obj("ArenaEnter", new Vector3(-10f, 0f, 0f))).transform;
        return Level.Active(go).GetComponent<SphereWeaponLaser>();
    }

    [Fact]
    public void Explore()
    {
        Scene();
        GameObject laserBoss = Level.Active(Obj("EndBossLaser", new Vector3(0f, 6f, 0f), typeof(BoxCollider), typeof(MeshRenderer), typeof(EndBossLaser)));
        GameObject initial = Obj("EndBossInitial", new Vector3(0f, 6f, 0f), typeof(BoxCollider), typeof(MeshRenderer), typeof(EndBossInitial));
        initial.GetComponent<EndBossInitial>().NextBoss = laserBoss;
        initial.transform.localScale = new Vector3(4f, 1f, 1f);
        Level.Active(initial);
        SphereWeaponLaser orb = Orb(new Vector3(3f, 10f, 0f), new Vector3(0f, 0.5f, 0f));
        int hits = 0, misses = 0;
        orb.hitEvent += () => hits++;
        orb.missEvent += () => misses++;
        orb.preShotEvent += b => log.WriteLine(Time.time + " preshot " + b);
        for (int i = 0; i < 400; i++)
        {
            EngineHost.Frame();
            if (i % 10 == 0) log.WriteLine(i + " t=" + Time.time + " orb " + orb.transform.position + " init " + initial.activeSelf + " laser " + laserBoss.activeSelf + " beam " + orb.gfxLaser.transform.localScale + " " + orb.gfxLaser.transform.position + " m=" + misses);
        }
        log.WriteLine(string.Join("\n", EngineHost.Errors));
    }
}
