// Stand-in for UnityEngine.Renderer and its kinds (Unity engine): materials, property block and flags kept, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        [System.NonSerialized] MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }

        // Unity's rule: the first read gives this renderer its own copy of each shared material; later reads return that copy.
        public Material material { get => m_Materials.Length > 0 ? Own(0) : null; set => sharedMaterial = value; }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }

        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || m.instanceOwner == this) return m;
            return m_Materials[i] = new Material(m) { name = m.name + " (Instance)", instanceOwner = this };
        }

        // Like Unity, the renderer keeps a copy of the block's values.
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.Copy();
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
    }
}
