// Stand-in for the haptics plug-in: the selection tap is a device effect, plain here.
public static class Haptics
{
    public static void FireSelectionFeedback()
    {
    }
}
