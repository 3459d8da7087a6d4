using System;
using System.Reflection;
using System.Windows;
using System.Windows.Annotations.Component;
using System.Windows.Media;
using MS.Internal.Annotations.Component;

namespace StickyNoteBubble.Tests
{
    /// <summary>
    /// What the tests need to reach inside a bubble and to build images.
    /// </summary>
    internal static class Bubbles
    {
        internal static SNBUIHelper Helper(System.Windows.Annotations.Component.StickyNoteBubble bubble)
        {
            return (SNBUIHelper)typeof(System.Windows.Annotations.Component.StickyNoteBubble)
                .GetField("_helper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bubble);
        }

        internal static FrameworkElement Part(UIElement root, System.Windows.Annotations.Component.StickyNoteBubble.Part part)
        {
            return SNBUIHelper.FindStyleControls(root, (int)part, false);
        }

        /// <summary>
        /// Lays the bubble out at its own size, as a host's layout pass would.
        /// </summary>
        internal static void Layout(UIElement element)
        {
            Size infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            FrameworkElement.MeasureChildHelper(element, infinite, infinite);
            FrameworkElement.ArrangeChildHelper(element, element.DesiredSize, element.DesiredSize);
        }

        /// <summary>
        /// An image of the given size whose every pixel is the four bytes B, G, R, A.
        /// </summary>
        internal static ImageData Image(int width, int height, params byte[] bgra)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = bgra[i % 4];
            }
            return new ImageData(width, height, 96, 96, PixelFormats.ARGB32, new ImagePalette(), pixels, width * 4,
                                 new IntegerRect(0, 0, width, height), new ImageSizeOptions(true, width, height));
        }

        /// <summary>
        /// The bytes B, G, R, A of one pixel.
        /// </summary>
        internal static byte[] Pixel(ImageData image, int x, int y)
        {
            byte[] pixel = new byte[4];
            image.Copy(new IntegerRect(x, y, 1, 1), PixelFormats.ARGB32, pixel, 4, 0);
            return pixel;
        }
    }
}
