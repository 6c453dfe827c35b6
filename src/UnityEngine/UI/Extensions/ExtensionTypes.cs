/*
 * Enums and one interface for UI extensions: gradient direction and scope, navigation mode, color
 * picker channels, and IBoxSelectable, which exposes selected and preSelected flags plus the
 * object's Transform.
 */
namespace UnityEngine.UI.Extensions
{
    public enum GradientDir
    {
        Vertical,
        Horizontal,
        DiagonalLeftToRight,
        DiagonalRightToLeft
    }

    public enum GradientMode
    {
        Global,
        Local
    }

    public interface IBoxSelectable
    {
        bool selected { get; set; }

        bool preSelected { get; set; }

        Transform transform { get; }
    }

    public enum NavigationMode
    {
        Auto,
        Manual
    }
}

namespace UnityEngine.UI.Extensions.ColorPicker
{
    public enum ColorValues
    {
        R,
        G,
        B,
        A,
        Hue,
        Saturation,
        Value
    }
}
