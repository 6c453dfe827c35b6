// Stand-in for Unity's asset classes and Resources. Resources.Load reads the game's src/Resources/
// (copied beside the program): text files become TextAssets, a ScriptableObject is read from its JSON
// fields; a Sprite, Texture, AudioClip, Material or Shader that isn't there is a blank placeholder
// (art is not shipped); a prefab is the one given by EngineLoop.Prefab, else null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Load answers from registered prefabs first, then from a cache keyed by requested type and
    /// path, and only then builds the asset from a file of that name with any extension, or from a
    /// placeholder, naming it after the path's last part.
    /// </summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the instance, even through a non-public parameterless constructor; Unity
        /// also runs Awake and OnEnable on it.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Nothing is drawn, so there are no pixels to encode: an empty array.</summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; } = new Texture2D(1, 1);

        /// <summary>
        /// Rect and pivot are dropped, while Unity keeps them on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with the asked name, where Unity gives null for a name it has
        /// no shader for.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>Keeps its shader, render queue, texture and the float and color properties set.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            mainTexture = source.mainTexture;
            foreach (KeyValuePair<string, float> entry in source.m_Floats) m_Floats[entry.Key] = entry.Value;
            foreach (KeyValuePair<string, Color> entry in source.m_Colors) m_Colors[entry.Key] = entry.Value;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture { get; set; }

        public Color color
        {
            get
            {
                Color value;
                return m_Colors.TryGetValue("_Color", out value) ? value : Color.white;
            }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0f;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        private static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        private static string FindFile(string path)
        {
            string full = Path.Combine(Folder, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full)) return file;
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab)) return systemTypeInstance.IsInstanceOfType(prefab) ? prefab : prefab.GetComponent(systemTypeInstance);
            string key = systemTypeInstance.FullName + ":" + path;
            Object found;
            if (cache.TryGetValue(key, out found) && found != null) return found;
            found = Create(path, systemTypeInstance);
            if (found != null)
            {
                found.name = Path.GetFileName(path);
                cache[key] = found;
            }
            return found;
        }

        private static Object Create(string path, Type type)
        {
            string file = FindFile(path);
            if (file != null && (type == typeof(Object) || type == typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(file));
            if (file != null && typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                return asset;
            }
            if (type == typeof(Sprite)) return new Sprite();
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1, 1);
            if (type == typeof(AudioClip)) return new AudioClip();
            if (type == typeof(Material)) return new Material(Shader.Find("Default"));
            if (type == typeof(Shader)) return Shader.Find(path);
            return null;
        }

        /// <summary>
        /// Always empty here, while Unity returns every asset of type T under that folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(cache))
            {
                if (ReferenceEquals(entry.Value, assetToUnload)) cache.Remove(entry.Key);
            }
        }

        /// <summary>
        /// Frees nothing here, whereas Unity unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(() => true); }
    }
}
