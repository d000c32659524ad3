// Stand-in for Unity's Screen, Resolution, Cursor and QualitySettings (engine not available here): there is no
// display; they keep the values the game sets, on a display whose largest mode (the last) is 1920x1080.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed class Screen
    {
        internal static Resolution[] modes;

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }

        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }

        static Screen() { Reset(); }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            modes = new[]
            {
                new Resolution { width = 1280, height = 720, refreshRate = 60 },
                new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            };
            SetResolution(1920, 1080, true);
        }
    }

    public sealed class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public sealed class QualitySettings
    {
        static int level;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }
}
