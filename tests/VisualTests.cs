using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class VisualTests : World
{
    readonly ITestOutputHelper output;
    public VisualTests(ITestOutputHelper output) { this.output = output; }

    static string Shown(VisualShapes s)
    {
        var names = new Dictionary<PlayerShapeAnimation, string> {
            { s.jumpFromCircle, "jumpFromCircle" }, { s.jumpFromSquare, "jumpFromSquare" }, { s.landRun, "landRun" }, { s.landStand, "landStand" },
            { s.runLeft, "runLeft" }, { s.runRight, "runRight" }, { s.stopLeft, "stopLeft" }, { s.stopRight, "stopRight" }, { s.idle, "idle" }, { s.idleCircle, "idleCircle" } };
        return string.Join("+", names.Where(kv => kv.Key.transform.GetChild(0).gameObject.activeSelf).Select(kv => kv.Value));
    }

    [Fact]
    public void Explore()
    {
        Level.BeatMaster();
        MyCharacterController p = Level.Player(new Vector3(0f, 1f, 0f));
        Level.Camera(p.gameObject);
        Level.Active(Level.Box("Floor", null, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 1f), "Default"));
        Level.Active(Level.Box("Wall", null, new Vector3(6f, 1f, 0f), new Vector3(1f, 4f, 1f), "Default"));
        VisualShapes s = (VisualShapes)p.visualPlayer;
        VisualJumpRotation rot = s.gameObject.AddComponent<VisualJumpRotation>();
        string last = "";
        Action<string> step = (what) => {
            string now = Shown(s);
            if (now != last || EngineHost.frame % 4 == 0) output.WriteLine(EngineHost.frame + " " + what + ": " + now + " pos=" + p.transform.position + " ground=" + p.IsOnGround() + " rot=" + s.transform.localEulerAngles.z);
            last = now;
        };
        for (int i = 0; i < 30; i++) { EngineHost.Frame(); step("wait"); }
        EngineHost.Hold(KeyCode.RightArrow);
        for (int i = 0; i < 20; i++) { EngineHost.Frame(); step("right"); }
        EngineHost.Hold(KeyCode.Space);
        for (int i = 0; i < 20; i++) { EngineHost.Frame(); step("jump"); }
        EngineHost.Release(KeyCode.Space);
        for (int i = 0; i < 40; i++) { EngineHost.Frame(); step("fall"); }
        EngineHost.Release(KeyCode.RightArrow);
        for (int i = 0; i < 30; i++) { EngineHost.Frame(); step("stop"); }
        foreach (var e in EngineHost.Errors) output.WriteLine(e.ToString());
    }
}
