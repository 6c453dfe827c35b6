// Stand-in for Unity's rendering components: Camera, Renderer (MeshRenderer, SkinnedMeshRenderer,
// SpriteRenderer, LineRenderer), MaterialPropertyBlock, Light and RenderTexture. Nothing is drawn: they
// keep the values set. Camera.main is the first enabled camera tagged "MainCamera", and the camera's
// viewport/screen to world conversions are the real perspective math of its transform and field of view.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Object o in EngineLoop.LiveObjects(typeof(Camera), false))
                {
                    Camera camera = (Camera)o;
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        private float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>Renders to the target texture; nothing is drawn in the stand-in.</summary>
        public void Render() { }

        /// <summary>A point of the viewport (0..1 across, z = distance in front of the camera) in world space.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * PixelWidth / PixelHeight;
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
        }

        /// <summary>The inverse of ViewportToWorldPoint: x and y across the viewport, z the distance in front.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * PixelWidth / PixelHeight;
            if (local.z == 0f) return new Vector3(0.5f, 0.5f, 0f);
            return new Vector3((local.x / halfWidth + 1f) * 0.5f, (local.y / halfHeight + 1f) * 0.5f, local.z);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public void Clear() { m_Floats.Clear(); }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0f;
        }
    }

    public class Renderer : Component
    {
        private Material m_Material;
        [NonSerialized] private bool m_Instanced;
        private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_Instanced = false; }
        }

        /// <summary>This renderer's own copy of its material, made on first use as in Unity (a default material when it has none).</summary>
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Material = m_Material != null ? new Material(m_Material) { name = m_Material.name + " (Instance)" } : new Material(Shader.Find("Default"));
                    m_Instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_Block != null)
            {
                foreach (KeyValuePair<string, float> entry in m_Block.m_Floats) dest.SetFloat(entry.Key, entry.Value);
            }
        }

        /// <summary>Keeps a copy of the block; null removes it.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_Block = null;
                return;
            }
            m_Block = new MaterialPropertyBlock();
            foreach (KeyValuePair<string, float> entry in properties.m_Floats) m_Block.SetFloat(entry.Key, entry.Value);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public void SetVertexCount(int count) { Array.Resize(ref m_Positions, count); }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_Positions, Mathf.Min(positions.Length, m_Positions.Length));
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
