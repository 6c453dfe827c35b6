// Stand-in for the UnityEngine types of Unity's UI module that live outside UnityEngine.UI: Canvas,
// CanvasGroup, CanvasRenderer, RenderMode, RectOffset, and the plain Mesh and UIVertex. Plain: they keep
// the values set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>Unity lays out and rebuilds the canvases here; nothing is laid out in the stand-in.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private readonly List<Material> m_Materials = new List<Material>();
        private Mesh m_Mesh;

        public int materialCount
        {
            get { return m_Materials.Count; }
            set
            {
                while (m_Materials.Count < value) m_Materials.Add(null);
                if (m_Materials.Count > value) m_Materials.RemoveRange(value, m_Materials.Count - value);
            }
        }

        public void SetMesh(Mesh mesh) { m_Mesh = mesh; }

        public void SetMaterial(Material material, int index) { m_Materials[index] = material; }
    }

    public sealed class Mesh : Object
    {
    }

    public struct UIVertex
    {
        public Vector3 position;
    }

    [System.Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
