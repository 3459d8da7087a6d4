using System;
using System.Windows;
using System.Windows.Annotations.Component;
using System.Windows.Controls;
using System.Windows.Media;

namespace Example
{
    /// <summary>
    /// A host program: it puts a sticky-note bubble on a canvas, lays it out, and prints what it
    /// sees.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Canvas canvas = new Canvas();
            StickyNoteBubble bubble = new StickyNoteBubble();
            canvas.Children.Add(bubble);
            Size infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            FrameworkElement.MeasureChildHelper(bubble, infinite, infinite);
            FrameworkElement.ArrangeChildHelper(bubble, bubble.DesiredSize, bubble.DesiredSize);

            Console.WriteLine("bubble: {0} x {1}, opacity {2:0.00}", bubble.ComputedSize.Width, bubble.ComputedSize.Height,
                              bubble.GetValue(UIElement.OpacityProperty));
            foreach (StickyNoteBubble.Part part in Enum.GetValues(typeof(StickyNoteBubble.Part)))
            {
                if (part == StickyNoteBubble.Part.Unknown)
                {
                    continue;
                }
                FrameworkElement element = FindPart(bubble, part);
                Console.WriteLine("  {0,-18} {1}", part, element == null ? "-" : element.GetType().Name);
            }
        }

        /// <summary>
        /// The element of the bubble's tree that is marked as the given part, as a user would find
        /// it on screen.
        /// </summary>
        private static FrameworkElement FindPart(Visual root, StickyNoteBubble.Part part)
        {
            foreach (Visual child in ((IVisual)root).Children)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null && (StickyNoteBubble.Part)element.GetValue(StickyNoteBubble.PartProperty) == part)
                {
                    return element;
                }
                FrameworkElement found = child == null ? null : FindPart(child, part);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
