// Stand-in for Unity's immediate-mode drawing: GL, Graphics and Gizmos (engine not available here). There is no
// renderer, so drawing calls do nothing; GL keeps its culling switch.
namespace UnityEngine
{
    public sealed class GL
    {
        public const int LINES = 1;

        internal static bool invertCulling;

        public static void SetRevertBackfacing(bool revertBackFaces) { invertCulling = revertBackFaces; }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public sealed class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
