/*
 * Pushes a mesh and a list of materials into the CanvasRenderer on the same GameObject. SetData
 * does the work and appears in the component's context menu, and ExecuteInEditMode lets the script
 * run outside Play mode.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasRenderer))]
public class SetCanvasRendererMesh : MonoBehaviour
{
    public Mesh                 mesh;
    /// <summary>
    /// Each list index becomes the renderer material slot of the same number.
    /// </summary>
    public List<Material>       materials = new List<Material>();

    [ContextMenu("SetData")]
    public void SetData()
    {
        Debug.Log("Setting data");
        // RequireComponent keeps a CanvasRenderer on the object, so this lookup finds one.
        var render          = GetComponent<CanvasRenderer>();
        render.SetMesh(mesh);
        // The slot count is set before filling the slots, so every index the loop uses exists; two
        // materials give slots 0 and 1.
        render.materialCount = materials.Count;
        for (int idx = 0; idx < materials.Count; ++idx)
        {
            render.SetMaterial(materials[idx], idx);
        }
    }
}
