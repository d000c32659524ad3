// Stand-in for the part of Unity's player loop that runs audio and legacy animation (engine not available here):
// nothing is heard or drawn, so each frame only moves the clocks of playing sounds and animation states.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class MediaEngine
    {
        // Filled by the components' constructors (and by OnCloned for Instantiate copies); destroyed ones are dropped.
        internal static readonly List<AudioSource> sources = new List<AudioSource>();
        internal static readonly List<Animation> animations = new List<Animation>();
        internal static readonly List<Camera> cameras = new List<Camera>();

        internal static void Advance(float dt)
        {
            AudioSettings.dspTime += dt;
            sources.RemoveAll(s => s.destroyed);
            foreach (AudioSource s in sources.ToArray())
                s.Advance(dt);
            animations.RemoveAll(a => a.destroyed);
            foreach (Animation a in animations.ToArray())
                a.Advance(dt);
        }

        internal static void Clear()
        {
            sources.Clear();
            animations.Clear();
            cameras.Clear();
            AudioSettings.dspTime = 0;
            AudioListener.volume = 1f;
            Screen.Reset();
            Cursor.visible = true;
            QualitySettings.SetQualityLevel(0);
            GL.invertCulling = false;
        }
    }
}
