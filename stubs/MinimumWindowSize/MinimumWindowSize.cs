// Stand-in for MinimumWindowSize: stores the window's minimum size (0 by 0 when none is set).
public static class MinimumWindowSize
{
    public static int Width { get; private set; }
    public static int Height { get; private set; }

    public static void Set(int minWidth, int minHeight)
    {
        Width = minWidth;
        Height = minHeight;
    }

    public static void Reset()
    {
        Width = 0;
        Height = 0;
    }
}
