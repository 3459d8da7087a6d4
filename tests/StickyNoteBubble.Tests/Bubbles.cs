using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Component;
using System.Windows.Annotations.Storage;
using System.Windows.Controls;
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
        /// Clicks the element of the bubble's tree that has this ID, such as a tools menu item.
        /// </summary>
        internal static void ClickItem(Visual root, string id)
        {
            foreach (Visual child in ((IVisual)root).Children)
            {
                if (child != null && id.Equals(child.GetValue(FrameworkElement.IDProperty)))
                {
                    ((UIElement)child).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    return;
                }
                if (child != null)
                {
                    ClickItem(child, id);
                }
            }
        }

        /// <summary>
        /// The note as annotation XML in a stream, as the bubble puts it on the clipboard.
        /// </summary>
        internal static MemoryStream Store(SNBData data)
        {
            MemoryStream stream = new MemoryStream();
            XmlStreamStore store = new XmlStreamStore(stream);
            Annotation annotation = new Annotation();
            SNBInternalHelper.ConvertToAnnotationFromSNBData(data, annotation, store);
            store.AddAnnotation(annotation);
            store.Flush();
            return stream;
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
