// Stand-in for Unity's Mesh and MeshFilter (engine not available here): a mesh keeps its vertex data (arrays are
// copied in and out, as in Unity); MeshFilter.mesh is the filter's own copy, made on first use.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] verticesValue = new Vector3[0], normalsValue = new Vector3[0];
        Vector4[] tangentsValue = new Vector4[0];
        Vector2[] uvValue = new Vector2[0];
        int[] indices = new int[0];
        MeshTopology topology;

        public Vector3[] vertices { get { return (Vector3[])verticesValue.Clone(); } set { verticesValue = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])normalsValue.Clone(); } set { normalsValue = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])tangentsValue.Clone(); } set { tangentsValue = (Vector4[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvValue.Clone(); } set { uvValue = (Vector2[])value.Clone(); } }

        public int[] triangles
        {
            get { return topology == MeshTopology.Triangles ? (int[])indices.Clone() : new int[0]; }
            set { SetIndices(value, MeshTopology.Triangles, 0); }
        }

        /// <summary>Sets the indices of the (single) submesh; each must name an existing vertex.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            foreach (int i in indices)
            {
                if (i < 0 || i >= verticesValue.Length)
                {
                    Debug.LogError("Mesh.SetIndices: index " + i + " is out of bounds (" + verticesValue.Length + " vertices)");
                    return;
                }
            }
            this.indices = (int[])indices.Clone();
            this.topology = topology;
        }

        internal Mesh Copy()
        {
            // The arrays are never changed in place, so the copy may share them.
            return new Mesh
            {
                name = name + " Instance", verticesValue = verticesValue, normalsValue = normalsValue,
                tangentsValue = tangentsValue, uvValue = uvValue, indices = indices, topology = topology
            };
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh meshValue;
        bool own;

        /// <summary>This filter's own mesh: a new empty one if none is set, a copy of a shared one on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (meshValue == null) meshValue = new Mesh();
                else if (!own) meshValue = meshValue.Copy();
                own = true;
                return meshValue;
            }
            set { meshValue = value; own = true; }
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map)
        {
            own = false;
        }
    }
}
