// Stand-in for Unity UI (uGUI): CanvasRenderer keeps the mesh and materials it is given; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Mesh m_Mesh;
        private Material[] m_Materials = new Material[0];

        public int materialCount
        {
            get { return m_Materials.Length; }
            set { Array.Resize(ref m_Materials, Math.Max(0, value)); }
        }

        public void SetMesh(Mesh mesh) { m_Mesh = mesh; }

        public void SetMaterial(Material material, int index)
        {
            if (index < 0 || index >= m_Materials.Length)
            {
                Debug.LogError("CanvasRenderer.SetMaterial: index " + index + " is out of range (materialCount " + m_Materials.Length + ")");
                return;
            }
            m_Materials[index] = material;
        }
    }
}
