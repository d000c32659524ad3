/*
 * Exercises the colour systems through the simulated engine host and reads back the shader
 * properties and colours they write into materials. Scene builds a beat clock, a player, a camera
 * whose first child is a fade quad, a death handler, and a floor and killer under a levels object,
 * then adds the levels manager and colour systems. Objects placed through Scene's callback already
 * exist when those systems are created. Tests then step frames or seconds and trigger kills,
 * beats, spheres and effects. Each test ends by checking that the host reported no errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ColorTests : World
{
    /// <summary>
    /// The beat-blink test treats 4 × Step, about 0.857 s, as the moment listeners on beat id 4
    /// react, and checks state 0.02 s before and 0.02 s after that time.
    /// </summary>
    const float Step = 3f / 14f;
    readonly ITestOutputHelper log;
    public ColorTests(ITestOutputHelper log) { this.log = log; }

    MyCharacterController player;
    GameObject levels;
    Renderer fade;

    // Beat clock, player at x=0 on a floor, camera with its fade quad, death, a killer at x=6, then LevelsManager and colour systems.
    void Scene(Action inLevels = null)
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(0f, 1f, 0f));
        CameraScript cam = Level.Camera(player.gameObject);
        cam.defaultOffset = new Vector3(0f, 0f, 10f);
        fade = cam.transform.GetChild(0).GetComponent<Renderer>();
        fade.sharedMaterial = Mat(Color.clear);
        Level.Death(0.5f);
        levels = Level.Levels(new Vector3(0f, 1f, 0f));
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(19f, -1f, 0f), new Vector3(50f, 1f, 1f), "Default"));
        Level.Killer(levels.transform, new Vector3(6f, -0.25f, 0f), new Vector3(1f, 0.5f, 1f));
        // The callback runs after levels exists and before LevelsManager and ColorSystems are
        // added. Spheres, colour changes and cubes it places are therefore already in the level
        // when those systems start.
        if (inLevels != null) inLevels();
        Level.LevelsManager();
        Level.ColorSystems();
    }

    /// <summary>
    /// Each call makes a new Standard-shader material, so two objects share a material only when a
    /// test passes them the same instance.
    /// </summary>
    static Material Mat(Color color) { return new Material(Shader.Find("Standard")) { color = color }; }

    static Renderer Mesh(string name, Transform parent, Material material, params Type[] types)
    {
        // The mesh is placed at its parent's position, or at the origin when there is no parent. A
        // MeshRenderer comes first, ahead of any extra component types, and the object is left
        // inactive for the caller to activate.
        GameObject go = Level.Inactive(name, parent, parent ? parent.position : Vector3.zero, new[] { typeof(MeshRenderer) }.Concat(types).ToArray());
        go.GetComponent<Renderer>().sharedMaterial = material;
        return go.GetComponent<Renderer>();
    }

    static ColorChange Change(Transform parent, Material shared, Material target, bool block = false)
    {
        GameObject go = Level.Inactive("ColorChange", parent, parent.position, typeof(ColorChange));
        go.GetComponent<ColorChange>().sharedMaterial = shared;
        go.GetComponent<ColorChange>().targetColorMaterial = target;
        go.GetComponent<ColorChange>().is_blockColorChange = block;
        return Level.Active(go).GetComponent<ColorChange>();
    }

    // A colour sphere on beat layer 0 whose expand curve adds 60 over 2 s; its colour changes are made by changes.
    ColorSphere Sphere(Vector3 position, Action<Transform> changes)
    {
        GameObject go = Level.Inactive("ColorSphere", levels.transform, position, typeof(ColorSphere));
        ColorSphere sphere = go.GetComponent<ColorSphere>();
        sphere.openCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // The expand curve runs from 0 to 60 over 2 s, so one second after StartExpand the radius
        // is about 30, which the first test checks within 25 to 35.
        sphere.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 60f));
        sphere.halfCircle = Level.Active(Mesh("HalfCircle", go.transform, Mat(Color.white)).gameObject);
        // changes receives the sphere's transform, so its ColorChange objects become children
        // while the sphere is still inactive.
        changes(go.transform);
        return Level.Active(go).GetComponent<ColorSphere>();
    }

    [Fact]
    public void ExpandingSphereAndDeathRippleAreWrittenToTheBlockAndKillerMaterials()
    {
        ColorSphere sphere = null;
        Material blue = Mat(Color.blue);
        Scene(() => sphere = Sphere(new Vector3(5f, 2f, 0f), t => Change(t, Level.blockMaterial, blue, true)));
        EngineHost.Frames(2);
        // After two frames the floor uses a copy of Level.blockMaterial. The copy holds white in
        // _Color, the sphere's blue target in _Color2, the sphere centre (5,2,0,1) and a zero
        // radius.
        Material block = levels.transform.Find("Floor").GetComponent<Renderer>().sharedMaterial;
        Assert.NotSame(Level.blockMaterial, block);
        Assert.Equal(Color.white, block.GetColor("_Color"));
        Assert.Equal(Color.blue, block.GetColor("_Color2"));
        Assert.Equal(new Vector4(5f, 2f, 0f, 1f), block.GetVector("_Center"));
        Assert.Equal(0f, block.GetFloat("_Radius"));

        sphere.StartExpand();
        EngineHost.Seconds(1f);
        Assert.InRange(block.GetFloat("_Radius"), 25f, 35f);
        Assert.Equal(sphere.GetCurrentRadius(), block.GetFloat("_Radius"));
        EngineHost.Seconds(1.1f);
        // Once the 2 s curve has run, the radius is parked at 1000, and blue becomes both the base
        // _Color and the system's current block colour.
        Assert.Equal(1000f, block.GetFloat("_Radius"));
        Assert.Equal(Color.blue, block.GetColor("_Color"));
        Assert.Equal(Color.blue, Globals.colorChangeSystem.GetCurrentBlockColor());

        Material killer = levels.GetComponentInChildren<Killer>().GetComponent<Renderer>().sharedMaterial;
        Assert.NotSame(Level.killerMaterial, killer);
        Assert.Equal(0.85f, killer.GetFloat("_Scale"), 4);
        Assert.Equal(Time.time, killer.GetFloat("_TotalTime"));
        // The kill starts a death ripple whose value is 35 to 45 after 0.25 s. The block copy's
        // _Death and _Radius both hold that value, centred on the player, and so does the killer's
        // _Death with _DeathPos. A second later the killer's _Death is back to 0 and the block
        // radius is back to 1000.
        player.Kill();
        EngineHost.Seconds(0.25f);
        float death = Globals.colorChangeSystem.GetDeathValue();
        log.WriteLine("death value after 0.25 s: " + death);
        Assert.InRange(death, 35f, 45f);
        Vector4 at = player.transform.position;
        Assert.Equal(death, block.GetFloat("_Death"));
        Assert.Equal(death, block.GetFloat("_Radius"));
        Assert.Equal(at, block.GetVector("_Center"));
        Assert.Equal(death, killer.GetFloat("_Death"));
        Assert.Equal(at, killer.GetVector("_DeathPos"));
        EngineHost.Seconds(1f);
        Assert.Equal(0f, killer.GetFloat("_Death"));
        Assert.Equal(1000f, block.GetFloat("_Radius"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ScreenFlashFadesTheCameraQuadFromItsColourBackToTheBase()
    {
        Scene();
        GameObject go = Level.Active(Level.Inactive("Flash", null, Vector3.zero, typeof(ScreenFlash)));
        ScreenFlash flash = go.GetComponent<ScreenFlash>();
        flash.flashColor = Color.white;
        flash.flashTime = 0.5f;
        EngineHost.Frames(2);
        Assert.False(fade.enabled);
        // One frame after StartFlash the quad is on with alpha 1 − 1/30. Another 0.25 s of the 0.5
        // s flashTime removes 0.5 more, and the red channel tracks the alpha. The quad is off once
        // the remaining 0.25 s has passed.
        flash.StartFlash();
        EngineHost.Frame();
        Assert.True(fade.enabled);
        Assert.Equal(1f - 1f / 30f, fade.sharedMaterial.color.a, 3);
        EngineHost.Seconds(0.25f);
        Color c = fade.sharedMaterial.color;
        Assert.Equal(0.5f - 1f / 30f, c.a, 3);
        Assert.Equal(c.a, c.r);
        EngineHost.Seconds(0.25f);
        Assert.False(fade.enabled);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void BeatBlinksAnObjectAndStartsTheBackgroundCubesDeathRipple()
    {
        Material bg = Mat(Color.gray);
        Renderer cube = null;
        Scene(() => cube = Level.Active(Mesh("BGCube", levels.transform, bg).gameObject).GetComponent<Renderer>());
        // The background-cube component and the blinking mesh both listen only on beat id 4.
        GameObject cubes = Level.Inactive("BGCubes", null, Vector3.zero, typeof(BeatListener), typeof(ColorChangeBossBGCube));
        cubes.GetComponent<BeatListener>().beatIds = new List<int> { 4 };
        cubes.GetComponent<ColorChangeBossBGCube>().bgCubeMaterial = bg;
        Level.Active(cubes);
        Renderer blink = Mesh("Blink", null, Mat(Color.red), typeof(BeatListener), typeof(ObjectBlinkEffect));
        blink.GetComponent<BeatListener>().beatIds = new List<int> { 4 };
        Level.Active(blink.gameObject);
        EngineHost.Seconds(0.75f);
        // The kill at 0.75 s comes before beat 4, so the cube's ripple waits for the beat. Just
        // before it, the cube still uses bg. Just after, it uses a copy whose _Death matches the
        // system's death value and whose _DeathPos is the player, while bg keeps _Death at 0.
        player.Kill();
        // The wait is measured from Time.time, so the check lands 0.02 s before 4 × Step however
        // long the setup took.
        EngineHost.Seconds(4 * Step - Time.time - 0.02f);
        Assert.Same(bg, cube.sharedMaterial);
        Assert.Equal(Color.red, blink.sharedMaterial.color);
        EngineHost.Seconds(0.04f);
        Assert.NotSame(bg, cube.sharedMaterial);
        Assert.InRange(cube.sharedMaterial.GetFloat("_Death"), 10f, 80f);
        Assert.Equal(Globals.colorChangeSystem.GetDeathValue(), cube.sharedMaterial.GetFloat("_Death"));
        Assert.Equal((Vector4)player.transform.position, cube.sharedMaterial.GetVector("_DeathPos"));
        Assert.Equal(0f, bg.GetFloat("_Death"));
        // At the beat the blink moves the colour off red, with green between 0.8 and 1, and red
        // returns within 0.4 s.
        Assert.InRange(blink.sharedMaterial.color.g, 0.8f, 1f);
        EngineHost.Seconds(0.4f);
        Assert.Equal(Color.red, blink.sharedMaterial.color);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void SpawnAndEndOfLevelEffectsHoldThePlayerWhileTheirBeamsFollowTheCurves()
    {
        Scene();
        AnimationCurve shrink = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f));
        GameObject white = Level.Active(Level.Inactive("WhiteScreen", null, Vector3.zero));
        GameObject spawn = Level.Inactive("SpawnEffects", null, Vector3.zero, typeof(MeshRenderer), typeof(LevelSpawnEffects));
        LevelSpawnEffects spawnEffects = spawn.GetComponent<LevelSpawnEffects>();
        spawnEffects.whiteScreen = white;
        spawnEffects.whiteScreenCurve = shrink;
        Level.Active(spawn);
        Renderer beam = Level.Active(Mesh("Beam", null, Mat(Color.white)).gameObject).GetComponent<Renderer>();
        beam.transform.localScale = new Vector3(2f, 10f, 1f);
        GameObject end = Level.Inactive("EndEffects", null, Vector3.zero, typeof(EndOfLevelEffects));
        end.GetComponent<EndOfLevelEffects>().beamObject = beam.gameObject;
        end.GetComponent<EndOfLevelEffects>().beamCurve = shrink;
        Level.Active(end);
        EngineHost.Seconds(0.5f);
        // Before StartEffects the white screen already sits at scale (30,30,1) and the beam
        // renderer is off.
        Assert.Equal(new Vector3(30f, 30f, 1f), white.transform.localScale);
        Assert.False(beam.enabled);

        // While the spawn effects run, the player stays at x=0 even though the right arrow is
        // held. The white screen shrinks and is deactivated within about 2 s, after which the
        // player moves.
        spawn.SendMessage("StartEffects");
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(1.25f);
        Assert.Equal(0f, player.transform.position.x);
        Assert.InRange(white.transform.localScale.x, 10f, 20f);
        EngineHost.Seconds(0.8f);
        Assert.False(white.activeSelf);
        EngineHost.Seconds(0.2f);
        Assert.True(player.transform.position.x > 0.5f);

        // At 0.25 s the shrink curve gives 0.5, so the beam's starting width of 2 becomes about 1
        // (checked within 0.6 to 1.4), and its alpha equals half that width. By 0.55 s the beam
        // object is inactive and the player has not moved.
        end.SendMessage("StartEffects");
        EngineHost.Seconds(0.25f);
        Assert.True(beam.enabled);
        Assert.InRange(beam.transform.localScale.x, 0.6f, 1.4f);
        Assert.Equal(beam.transform.localScale.x / 2f, beam.sharedMaterial.color.a, 4);
        float x = player.transform.position.x;
        EngineHost.Seconds(0.3f);
        Assert.False(beam.gameObject.activeSelf);
        Assert.Equal(x, player.transform.position.x);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void SpectrumBarsRiseToTheirCurveTheSlaveCopiesTheMasterAndTrianglesRiseWithTheSphere()
    {
        ColorSphere sphere = null;
        Scene(() => sphere = Sphere(new Vector3(5f, 2f, 0f), t => { }));
        AnimationCurve curve = new AnimationCurve(new Keyframe(-5f, 0f), new Keyframe(5f, 1f));
        GameObject go = Level.Inactive("Bars", null, Vector3.zero, typeof(MeshFilter), typeof(BoxVisuals));
        BoxVisuals master = go.GetComponent<BoxVisuals>();
        master.scaleCurve = curve;
        master.visualsWidth = 20f;
        Level.Active(go);
        go = Level.Inactive("SlaveBars", null, Vector3.zero, typeof(MeshFilter), typeof(BoxVisuals));
        go.GetComponent<BoxVisuals>().master = master;
        go.GetComponent<BoxVisuals>().segmentWidth = 1f;
        go.GetComponent<BoxVisuals>().visualsWidth = 20f;
        MeshFilter slave = Level.Active(go).GetComponent<MeshFilter>();
        go = Level.Inactive("Triangles", null, Vector3.zero, typeof(MeshFilter), typeof(TriangleVisuals));
        TriangleVisuals triangles = go.GetComponent<TriangleVisuals>();
        triangles.scaleCurve = curve;
        triangles.visualsWidth = 20f;
        triangles.translateColorSphere0 = sphere;
        MeshFilter triangleMesh = Level.Active(go).GetComponent<MeshFilter>();
        EngineHost.Seconds(2f);
        Vector3[] bars = master.GetComponent<MeshFilter>().mesh.vertices;
        // With visualsWidth 20 the master mesh has 10 bars of 4 vertices each. The first two
        // vertices form a top at 10 + 10 × curve(x/4), and the third sits at −15.03.
        Assert.Equal(10 * 4, bars.Length);
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(10f + 10f * curve.Evaluate(bars[4 * i].x * 0.25f), bars[4 * i].y, 2);
            Assert.Equal(bars[4 * i + 1].y, bars[4 * i].y);
            Assert.Equal(-15.03f, bars[4 * i + 2].y, 3);
        }
        Vector3[] copy = slave.mesh.vertices;
        // The slave, with segmentWidth 1, copies each master vertex with x halved and y and z
        // unchanged.
        Assert.Equal(bars.Select(v => new Vector3(v.x * 0.5f, v.y, v.z)), copy);
        // The triangle mesh has 5 vertices per triangle. Vertex 4 of the tenth triangle is one
        // unit above the tenth bar's top, and vertex 2 sits at −15. One second into the sphere's
        // expansion that peak has risen by about 10.
        float top = triangleMesh.mesh.vertices[5 * 9 + 4].y;
        Assert.Equal(-15f, triangleMesh.mesh.vertices[2].y, 3);
        Assert.Equal(bars[4 * 9].y + 1f, top, 2);
        sphere.StartExpand();
        EngineHost.Seconds(1f);
        Assert.Equal(top + 10f, triangleMesh.mesh.vertices[5 * 9 + 4].y, 0);
        Assert.Empty(EngineHost.Errors);
    }

    static void Palette(Color[] expected, ColorChange[] changes)
    {
        // Colours are compared by the length of their RGBA difference, which must round to 0 at
        // four decimals, so small float errors left by a blend still pass.
        for (int k = 0; k < expected.Length; k++) Assert.Equal(0f, ((Vector4)(expected[k] - changes[k].targetColorMaterial.color)).magnitude, 4);
    }

    [Fact]
    public void Boss4ColourChangesSwapToTheFirstPaletteThenBlendToTheNextAndResetOnRespawn()
    {
        // Four background materials plus the block material. Each palette gives one colour per
        // layer in the same order, with index 4 for the block.
        Material[] layers = { Mat(Color.black), Mat(Color.black), Mat(Color.black), Mat(Color.black), Level.blockMaterial };
        Color[][] palettes = { new[] { Color.white, Color.gray, Color.gray, Color.gray, Color.white }, new[] { Color.red, Color.red, Color.red, Color.red, Color.blue }, new[] { Color.green, Color.green, Color.green, Color.green, Color.yellow } };
        ColorSphere sphere = null;
        Transform[] folders = new Transform[3];
        Scene(() =>
        {
            // The sphere holds one ColorChange per layer, all aimed at white. Each palette folder
            // holds another five changes with that palette's colours.
            sphere = Sphere(new Vector3(5f, 2f, 0f), t => { foreach (Material m in layers) Change(t, m, Mat(Color.white)); });
            for (int f = 0; f < 3; f++)
            {
                folders[f] = Level.Active(Level.Inactive("Palette" + f, levels.transform, Vector3.zero)).transform;
                for (int k = 0; k < 5; k++) Change(folders[f], layers[k], Mat(palettes[f][k]));
            }
        });
        GameObject go = Level.Inactive("Boss4Colors", null, Vector3.zero, typeof(BossColorSystemBoss4));
        BossColorSystemBoss4 colors = go.GetComponent<BossColorSystemBoss4>();
        colors.gravityBoss = Level.Inactive("GravityBoss", null, Vector3.zero, typeof(GravityBoss)).GetComponent<GravityBoss>();
        colors.colorSphere = sphere;
        colors.colorFolders = folders.ToList();
        ColorChange[] changes = sphere.GetComponentsInChildren<ColorChange>();
        // The sphere's own five changes, in the order GetComponentsInChildren returns them, serve
        // as the four background changes and the wall change.
        colors._BGColorChange = changes[0];
        colors._BGColorChange1 = changes[1];
        colors._BGColorChange2 = changes[2];
        colors._BGColorChange3 = changes[3];
        colors._wallColorChange = changes[4];
        Level.Active(go);
        EngineHost.Frames(2);
        Material block = levels.transform.Find("Floor").GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(Color.white, block.GetColor("_Color2"));

        Color start = player.visualPlayer.GetColor();
        // Within 0.1 s of the first ChangeColor, the sphere's changes hold palette 1 and _Color2
        // holds its blue. The player turns black or white depending on whether the starting red
        // channel is above 0.5.
        colors.ChangeColor();
        EngineHost.Seconds(0.1f);
        Palette(palettes[1], changes);
        Assert.Equal(Color.blue, block.GetColor("_Color2"));
        Assert.Equal(start.r > 0.5f ? Color.black : Color.white, player.visualPlayer.GetColor());

        // The second ChangeColor blends rather than swaps. At 0.25 s layer 3 is about halfway from
        // red to green, layer 0 is still red, and _Color2's green is partway toward yellow. By
        // 0.85 s all five changes match palette 2 and the player's colour has flipped back.
        colors.ChangeColor();
        EngineHost.Seconds(0.25f);
        Assert.Equal(0.5f, changes[3].targetColorMaterial.color.g, 1);
        Assert.Equal(Color.red, changes[0].targetColorMaterial.color);
        Assert.InRange(block.GetColor("_Color2").g, 0.2f, 0.45f);
        EngineHost.Seconds(0.6f);
        Palette(palettes[2], changes);
        Assert.Equal(0f, ((Vector4)(Color.yellow - block.GetColor("_Color2"))).magnitude, 4);
        Assert.Equal(start.r > 0.5f ? Color.white : Color.black, player.visualPlayer.GetColor());

        // Within a second of the kill, the changes reset to palette 0 and _Color2 returns to
        // white.
        player.Kill();
        EngineHost.Seconds(1f);
        Palette(palettes[0], changes);
        Assert.Equal(Color.white, block.GetColor("_Color2"));
        Assert.Empty(EngineHost.Errors);
    }
}
