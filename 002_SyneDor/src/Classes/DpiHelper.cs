namespace SyneDor.Classes;

public static class DpiHelper
{
    /// <summary>
    /// Logical pixels (at 96 DPI) to the pixels of the control's display: 20 stays 20 at 96 DPI, 30 at 144 DPI.
    /// </summary>
    public static int Scale(int px, Control control)
    {
        using var graphics = control.CreateGraphics();
        return (int)Math.Round(px * graphics.DpiX / 96f);
    }
}
