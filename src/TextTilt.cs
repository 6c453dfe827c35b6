/*
 * Slants UI text by moving every vertex above the graphic's local y = 0 to the right by
 * tiltAmount, which leaves lower vertices in place.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class TextTilt : BaseMeshEffect
{
    public float tiltAmount;

    protected TextTilt()
    {
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        var list = new List<UIVertex>();
        // Expands the mesh into a triangle list, with six vertices per quad, so each vertex can be
        // edited on its own.
        vh.GetUIVertexStream(list);

        for (int i = 0; i < list.Count; i++)
        {
            var vertex = list[i];
            // The test uses the vertex position relative to the pivot, so with a centered pivot a
            // glyph's upper corners move and its lower corners stay.
            if (vertex.position.y > 0)
            {
                var vertex2 = list[i];
                vertex2.position.x += tiltAmount;
                list[i] = vertex2;
            }
        }

        // The mesh is rebuilt from the edited triangle list, so vertices that were not moved are
        // kept as they were.
        vh.Clear();
        vh.AddUIVertexTriangleStream(list);
    }
}
