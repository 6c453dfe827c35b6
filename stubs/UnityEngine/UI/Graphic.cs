// Stand-in for UnityEngine.UI's graphics (Unity's UI module): Graphic, MaskableGraphic, Image, RawImage,
// Text, GraphicRaycaster, BaseMeshEffect and VertexHelper. Plain: they keep the values set and nothing is
// drawn; SetNativeSize sizes the RectTransform to the picture as Unity does.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        protected Graphic()
        {
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        /// <summary>Unity's default UI material, shared by every graphic that has none set.</summary>
        public virtual Material defaultMaterial
        {
            get
            {
                if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultMaterial;
            }
        }

        /// <summary>The material set, or the default UI material when none is.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetNativeSize()
        {
        }

        /// <summary>Sizes the RectTransform to w x h with its anchors together, as SetNativeSize does.</summary>
        internal void SetSize(float w, float h)
        {
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(w, h);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_FillAmount = 1f;

        protected Image()
        {
        }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }

        /// <summary>Kept between 0 and 1, as in Unity.</summary>
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        /// <summary>Sizes the image to its sprite's texture in pixels; nothing happens without a sprite.</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite == null || m_Sprite.texture == null) return;
            SetSize(m_Sprite.texture.width, m_Sprite.texture.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        protected RawImage()
        {
        }

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

        /// <summary>Sizes the image to its texture in pixels; nothing happens without a texture.</summary>
        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            SetSize(m_Texture.width, m_Texture.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private int m_MaxSize = 40;

        protected Text()
        {
        }

        /// <summary>Setting null stores an empty string, as in Unity.</summary>
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }

        /// <summary>No font is loaded, so the width is estimated: half the font size for each character
        /// of the longest line.</summary>
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_Text.Split('\n')) longest = Mathf.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster()
        {
        }
    }

    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected BaseMeshEffect()
        {
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>The vertices and triangles of a graphic's mesh, as the mesh effects edit them.</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        /// <summary>Fills the list with three vertices for each triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Vertices[i]);
        }

        /// <summary>Adds the triangles of a stream that holds three vertices for each.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            foreach (UIVertex v in verts)
            {
                m_Indices.Add(m_Vertices.Count);
                m_Vertices.Add(v);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
