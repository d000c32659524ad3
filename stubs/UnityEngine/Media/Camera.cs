// Stand-in for Unity's Camera (engine not available here): nothing is rendered; a camera keeps its view values
// and builds its orthographic projection from orthographicSize and the aspect of its rect on the Screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        const float Near = 0.3f, Far = 1000f;
        Matrix4x4 customProjection;
        bool hasCustomProjection;

        public Camera()
        {
            MediaEngine.cameras.Add(this);
        }

        /// <summary>The first active, enabled camera whose object is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                MediaEngine.cameras.RemoveAll(c => c.destroyed);
                return MediaEngine.cameras.Find(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

        /// <summary>Set, it stays as given until ResetProjectionMatrix; otherwise it follows size and aspect.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (hasCustomProjection) return customProjection;
                Matrix4x4 m = Matrix4x4.zero;
                m.m00 = 1f / (orthographicSize * aspect);
                m.m11 = 1f / orthographicSize;
                m.m22 = -2f / (Far - Near);
                m.m23 = -(Far + Near) / (Far - Near);
                m.m33 = 1f;
                return m;
            }
            set
            {
                customProjection = value;
                hasCustomProjection = true;
            }
        }

        public void ResetProjectionMatrix()
        {
            hasCustomProjection = false;
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map)
        {
            MediaEngine.cameras.Add(this);
        }
    }
}
