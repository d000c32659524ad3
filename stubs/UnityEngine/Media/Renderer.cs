// Stand-in for Unity's Renderer, MeshRenderer, LineRenderer and Light (engine not available here): nothing is
// drawn; they keep their values. `material` is the renderer's own copy of the shared material, made on first use.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material sharedValue, instance;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return sharedValue; }
            set { sharedValue = value; }
        }

        /// <summary>This renderer's own material: the shared one is copied the first time it is asked for.</summary>
        public Material material
        {
            get
            {
                if (sharedValue != null && !ReferenceEquals(sharedValue, instance))
                {
                    instance = new Material(sharedValue) { name = sharedValue.name + " (Instance)" };
                    sharedValue = instance;
                }
                return sharedValue;
            }
            set { sharedValue = value; }
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map)
        {
            // The copy refers to the same material but makes its own copy when it needs one.
            instance = null;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[2];
        internal Color startColor = Color.white, endColor = Color.white;

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length) positions[index] = position;
            else Debug.LogError("LineRenderer.SetPosition index out of bounds");
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map)
        {
            base.OnCloned(original, map);
            positions = (Vector3[])positions.Clone();
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }
}
