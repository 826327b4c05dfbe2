using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Sizes the window's images for the screen's DPI. The named PNG files of the toolbar are not in
/// the tree, so LoadIcon keeps the image the designer set (a blank placeholder) at the asked size.
/// </summary>
internal static class ImageLoader
{
    static float Scale(Control control)
    {
        if (control == null)
        {
            return 1f;
        }
        using (Graphics graphics = control.CreateGraphics())
        {
            return graphics.DpiX / 96f;
        }
    }

    public static void PrepareToolStrip(ToolStrip toolStrip)
    {
        float scale = Scale(toolStrip);
        toolStrip.ImageScalingSize = new Size((int)(toolStrip.ImageScalingSize.Width * scale), (int)(toolStrip.ImageScalingSize.Height * scale));
    }

    public static Image LoadIcon(string name, int size, Control control, Image image)
    {
        int pixels = (int)(size * Scale(control));
        return new Bitmap(image ?? new Bitmap(pixels, pixels), pixels, pixels);
    }

    public static int ScaleWidth(int width, Control control)
    {
        return (int)(width * Scale(control));
    }

    public static Image ScaleImage(Image image, Control control)
    {
        float scale = Scale(control);
        return scale == 1f ? image : new Bitmap(image, (int)(image.Width * scale), (int)(image.Height * scale));
    }

    public static void ScaleImageList(ImageList imageList, Control control)
    {
        float scale = Scale(control);
        // A new size empties the list, so it changes only when the screen is not at 96 DPI.
        if (scale == 1f)
        {
            return;
        }
        imageList.ImageSize = new Size((int)(imageList.ImageSize.Width * scale), (int)(imageList.ImageSize.Height * scale));
    }

    public static void ScaleContextMenu(ContextMenuStrip menu)
    {
        PrepareToolStrip(menu);
    }

    public static void SetDoubleBuffered(Control control, bool value)
    {
        typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(control, value, null);
    }
}
