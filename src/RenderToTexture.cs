using System.Collections;
using UnityEngine;

/// <summary>
/// Renders a character model to a PNG for the shop cards. Nothing is drawn here, so no file is
/// written and the card keeps its default image.
/// </summary>
public class RenderToTexture : Singleton<RenderToTexture>
{
    /// <summary>
    /// Meant to write path + pngName with a background for the rarity; the caller loads the file
    /// if it exists.
    /// </summary>
    public IEnumerator Render(Transform model, string path, string pngName, int rarity)
    {
        Debug.Log("RenderToTexture: " + pngName + " not rendered, nothing is drawn");
        yield return null;
    }
}
