/*
 * Shape choices for drawing a gizmo: wire or solid, sphere or cube.
 */
namespace ExitGames.Client.GUI
{
    public enum GizmoType
    {
        WireSphere,
        Sphere,
        WireCube,
        Cube
    }
}
