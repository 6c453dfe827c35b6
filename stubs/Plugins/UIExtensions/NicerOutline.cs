// Stand-in for UI Extensions' NicerOutline, a mesh effect that outlines a UI text: drawing is
// plain, so the mesh is left as it is.
namespace UnityEngine.UI.Extensions
{
    public class NicerOutline : BaseMeshEffect
    {
        public override void ModifyMesh(VertexHelper vh)
        {
        }
    }
}
