/*
 * Static helpers that load assets from Unity's Resources folders by path. LoadConfig reads a text
 * asset and parses it as a JSON array with LitJson; LoadGameObject instantiates a copy of a
 * prefab, and its overload also parents it with a reset local transform. The other methods return
 * Resources.Load results as they come.
 */
using UnityEngine;
using LitJson;

public class Resourcer
{
    /// <summary>
    /// Returns null both when no text asset exists at the path and when its text is empty;
    /// otherwise the JSON must be an array of T.
    /// </summary>
    public static T[] LoadConfig<T>(string path)
    {
        string jsonStr = null;

        TextAsset jsonText = Resources.Load<TextAsset>(path);
        if (jsonText != null)
        {
            jsonStr = jsonText.text;
        }

        if (!string.IsNullOrEmpty(jsonStr))
        {
            return JsonMapper.ToObject<T[]>(jsonStr);
        }

        return null;
    }

  

    public static Sprite[] LoadSprites(string path)
    {
        return Resources.LoadAll<Sprite>(path);
    }

    /// <summary>
    /// 加载2d贴图
    /// </summary>
    /// <returns>The texture.</returns>
    /// <param name="path">贴图的路径</param>
    public static Texture LoadTexture(string path)
    {
        return Resources.Load<Texture>(path);
    }

    /// <summary>
    /// 加载Shader
    /// </summary>
    /// <returns>The shader.</returns>
    /// <param name="path">Shader的路径</param>
    public static Shader LoadShader(string path)
    {
        return Resources.Load<Shader>(path);
    }

    /// <summary>
    /// 动态加载material
    /// </summary>
    /// <returns>The material.</returns>
    /// <param name="path">Material的路径</param>
    public static Material LoadMaterial(string path)
    {
        return Resources.Load<Material>(path);
    }

    /// <summary>
    /// 动态加载音频Clip
    /// </summary>
    /// <returns>The audio clip.</returns>
    /// <param name="path">音频文件的路径</param>
    public static AudioClip LoadAudioClip(string path)
    {
        return Resources.Load<AudioClip>(path);
    }

    /// <summary>
    /// 动态加载GameObject
    /// </summary>
    /// <returns>The game object.</returns>
    /// <param name="path">s.</param>
    public static GameObject LoadGameObject(string path)
    {
        GameObject obj = Resources.Load<GameObject>(path);
        if (obj != null)
        {
            // The loaded prefab asset itself is not returned; the caller gets a new scene
            // instance.
            return (GameObject)MonoBehaviour.Instantiate(obj);
        }
        return null;
    }

    /// <summary>
    /// 动态加载GameObject
    /// </summary>
    /// <returns>The game object.</returns>
    /// <param name="path">s.</param>
    public static GameObject LoadGameObject(string path, Transform parent)
    {
        GameObject obj = LoadGameObject(path);
        if (obj != null && parent != null)
        {
            // SetParent keeps the world pose here, so the local values are reset afterwards to
            // place the object at the parent's origin with unit scale; with a null parent the
            // object stays unparented.
            obj.transform.SetParent(parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
        }
        return obj;
    }
}
