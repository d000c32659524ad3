// Stand-in for ImageEffectBase from Unity's Standard Assets (legacy image effects; not available
// here): a camera effect whose material is made from its shader on first use.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour
{
    public Shader shader;

    private Material m_Material;

    protected virtual void Start()
    {
        // Without a usable shader the effect switches itself off.
        if (!shader || !shader.isSupported)
            enabled = false;
    }

    protected Material material
    {
        get
        {
            if (m_Material == null)
            {
                m_Material = new Material(shader);
                m_Material.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_Material;
        }
    }

    protected virtual void OnDisable()
    {
        if (m_Material)
            DestroyImmediate(m_Material);
    }
}
