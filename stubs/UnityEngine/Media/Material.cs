// Stand-in for Unity's Material, Shader, Texture and RenderTexture, and the UnityEngine.Rendering enums
// (engine not available here): nothing is drawn; a material keeps its named colours, vectors and floats.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        /// <summary>Every shader is supported: there is no graphics card to refuse one.</summary>
        public bool isSupported { get { return true; } }

        /// <summary>The shader of that name (one object per name, so shaders compare equal by name).</summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!byName.TryGetValue(name, out s) || s.destroyed)
                byName[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        // Colours and vectors share one table, as in Unity (SetColor then GetVector reads the same value).
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, float> floats = new Dictionary<string, float>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            vectors = new Dictionary<string, Vector4>(source.vectors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>Tiling of _MainTex, kept in "_MainTex_ST" (xy scale, zw offset) as Unity does.</summary>
        public Vector2 mainTextureScale
        {
            get { Vector4 st; return vectors.TryGetValue("_MainTex_ST", out st) ? new Vector2(st.x, st.y) : Vector2.one; }
            set { Vector4 st; vectors.TryGetValue("_MainTex_ST", out st); vectors["_MainTex_ST"] = new Vector4(value.x, value.y, st.z, st.w); }
        }

        public void SetColor(string name, Color value) { vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }
        public Color GetColor(string name) { Vector4 v = GetVector(name); return new Color(v.x, v.y, v.z, v.w); }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public Vector4 GetVector(string name) { Vector4 v; vectors.TryGetValue(name, out v); return v; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float f; floats.TryGetValue(name, out f); return f; }
        public void SetInt(string name, int value) { floats[name] = value; }

        /// <summary>Would make this material's pass current for GL drawing; nothing is drawn.</summary>
        public bool SetPass(int pass) { return true; }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }

    public enum CullMode { Off, Front, Back }

    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
