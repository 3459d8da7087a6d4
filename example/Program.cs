/*
 * Builds a canvas holding one StickyNoteBubble, lays the bubble out with unlimited room, and
 * prints its size and the element type found for each part. It then works the bubble the way a
 * user would, by raising drag and click events on those parts and by switching Expanded. The
 * handlers move and resize the bubble by writing its Canvas.Left/Top and Width/Height, and take it
 * off its parent panel when it is closed or deleted. The part lookups come after the measure pass,
 * because measuring ensures the bubble's visuals.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Annotations.Component;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.StickyNotes;

namespace Example
{
    /// <summary>
    /// A host program: it puts a sticky-note bubble on a canvas, lays it out, prints what it sees,
    /// and answers the bubble's events while a user (played here by raising the events the
    /// framework would raise) works with it.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Canvas canvas = new Canvas();
            StickyNoteBubble bubble = new StickyNoteBubble();
            bubble.BubbleDragged += OnBubbleDragged;
            bubble.BubbleResized += OnBubbleResized;
            bubble.BubbleExpanded += delegate { Console.WriteLine("expanded: {0}", bubble.Expanded); };
            bubble.BubbleClosed += OnBubbleRemoved;
            bubble.BubbleDeleted += OnBubbleRemoved;
            canvas.Children.Add(bubble);
            // With infinite room on both axes, nothing caps the bubble, so it measures to its own
            // pixel size or its content.
            Size infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            FrameworkElement.MeasureChildHelper(bubble, infinite, infinite);
            // Arranging to exactly DesiredSize makes the ComputedSize printed next equal the
            // measured size.
            FrameworkElement.ArrangeChildHelper(bubble, bubble.DesiredSize, bubble.DesiredSize);

            Console.WriteLine("bubble: {0} x {1}, opacity {2:0.00}", bubble.ComputedSize.Width, bubble.ComputedSize.Height,
                              bubble.GetValue(UIElement.OpacityProperty));
            foreach (StickyNoteBubble.Part part in Enum.GetValues(typeof(StickyNoteBubble.Part)))
            {
                if (part == StickyNoteBubble.Part.Unknown)
                {
                    continue;
                }
                // A part that no element in the tree carries prints as "-".
                FrameworkElement element = FindPart(bubble, part);
                Console.WriteLine("  {0,-18} {1}", part, element == null ? "-" : element.GetType().Name);
            }

            FindPart(bubble, StickyNoteBubble.Part.Title).RaiseEvent(new DragDeltaEventArgs(40, 25));
            FindPart(bubble, StickyNoteBubble.Part.Resize).RaiseEvent(new DragDeltaEventArgs(-20, 15));
            bubble.Expanded = false;
            Console.WriteLine("iconized: {0} x {1}", Value(bubble, FrameworkElement.WidthProperty), Value(bubble, FrameworkElement.HeightProperty));
            bubble.Expanded = true;
            Console.WriteLine("restored: {0} x {1} at {2}, {3}", Value(bubble, FrameworkElement.WidthProperty), Value(bubble, FrameworkElement.HeightProperty),
                              Value(bubble, Canvas.LeftProperty), Value(bubble, Canvas.TopProperty));

            // Record a second of audio and play it to the end; the playback clock runs on its own
            // thread, so the host works on the bubble inside its context's access.
            Click(bubble, StickyNoteBubble.Part.ToggleAudioUI);
            Click(bubble, StickyNoteBubble.Part.AudioRecordButton);
            // The one-second gap between the two record clicks gives the recording its length, and
            // the 1.5-second wait below leaves room to play it to the end.
            Thread.Sleep(1000);
            Click(bubble, StickyNoteBubble.Part.AudioRecordButton);
            Click(bubble, StickyNoteBubble.Part.AudioPlayButton);
            Thread.Sleep(1500);
            using (bubble.Context.Access())
            {
                Console.WriteLine("audio note: {0}, played to {1}", bubble.GetValue(StickyNoteBubble.AudioStateProperty),
                                  bubble.GetValue(StickyNoteBubble.BubbleClipInfoProperty));
            }

            // Type a line and detach the note to the desktop sticky-note program.
            ((TextBox)Find(bubble, element => element is TextBox)).Text = "Call the plumber";
            Click(bubble, StickyNoteBubble.Part.Attach);
            // Each note prints its colour as two hex digits per channel, and its creation time in
            // the universal sortable format.
            foreach (CreateNewStickyNoteArgs note in StickyNoteCoordinator.Coordinator.Notes)
            {
                Console.WriteLine("desktop note: {0} x {1}, colour {2:X2}{3:X2}{4:X2}, created {5:u}, text {6}", note.Width, note.Height,
                                  note.Color.R, note.Color.G, note.Color.B, note.CreationTime, note.Text);
            }

            Click(bubble, StickyNoteBubble.Part.Close);
            // If BubbleClosed reached OnBubbleRemoved, the canvas's only child is gone and this
            // prints 0.
            Console.WriteLine("bubbles on the canvas: {0}", canvas.Children.Count);
        }

        /// <summary>
        /// Raises a bubbling Click on the part inside the bubble's context access, so the click
        /// does not run alongside the playback thread. A part that no element carries makes
        /// FindPart return null, and the call then throws.
        /// </summary>
        private static void Click(StickyNoteBubble bubble, StickyNoteBubble.Part part)
        {
            using (bubble.Context.Access())
            {
                FindPart(bubble, part).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Adds the drag's change to the current position. For example, from Left and Top of 0,
        /// changes of 40 and 25 put the bubble at 40, 25. A second drag adds to that.
        /// </summary>
        private static void OnBubbleDragged(object sender, BubbleDraggedEventArgs e)
        {
            StickyNoteBubble bubble = (StickyNoteBubble)sender;
            bubble.SetValue(Canvas.LeftProperty, new Length(Value(bubble, Canvas.LeftProperty) + e.HorizontalChange));
            bubble.SetValue(Canvas.TopProperty, new Length(Value(bubble, Canvas.TopProperty) + e.VerticalChange));
            Console.WriteLine("dragged to {0}, {1}", Value(bubble, Canvas.LeftProperty), Value(bubble, Canvas.TopProperty));
        }

        /// <summary>
        /// Sizes from the args' original size plus the change, not from the current Width and
        /// Height, so repeated events do not add up. For example, an original width of 200 and a
        /// change of -20 give 180.
        /// </summary>
        private static void OnBubbleResized(object sender, BubbleResizedEventArgs e)
        {
            StickyNoteBubble bubble = (StickyNoteBubble)sender;
            bubble.SetValue(FrameworkElement.WidthProperty, new Length(e.OriginalWidth + e.HorizontalChange));
            bubble.SetValue(FrameworkElement.HeightProperty, new Length(e.OriginalHeight + e.VerticalChange));
            Console.WriteLine("resized to {0} x {1}", Value(bubble, FrameworkElement.WidthProperty), Value(bubble, FrameworkElement.HeightProperty));
        }

        /// <summary>
        /// Close and delete share this handler. The bubble must sit directly in a Panel for the
        /// cast to hold, and the printed event name tells the two events apart.
        /// </summary>
        private static void OnBubbleRemoved(object sender, RoutedEventArgs e)
        {
            Visual bubble = (Visual)sender;
            ((Panel)((IVisual)bubble).Parent).Children.Remove(bubble);
            Console.WriteLine("removed: {0}", e.RoutedEventID.Name);
        }

        /// <summary>
        /// Returns the stored number of a Length and ignores its unit, so an Auto length prints its
        /// number as if it were pixels.
        /// </summary>
        private static double Value(DependencyObject element, DependencyProperty lengthProperty)
        {
            return ((Length)element.GetValue(lengthProperty)).Value;
        }

        /// <summary>
        /// The element of the bubble's tree that is marked as the given part, as a user would find
        /// it on screen.
        /// </summary>
        private static FrameworkElement FindPart(Visual root, StickyNoteBubble.Part part)
        {
            return Find(root, element => (StickyNoteBubble.Part)element.GetValue(StickyNoteBubble.PartProperty) == part);
        }

        /// <summary>
        /// Searches depth first and tests each child before going into it, so the first match in
        /// tree order wins. The root itself is never tested, and null slots are passed over.
        /// </summary>
        private static FrameworkElement Find(Visual root, Predicate<FrameworkElement> match)
        {
            foreach (Visual child in ((IVisual)root).Children)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null && match(element))
                {
                    return element;
                }
                FrameworkElement found = child == null ? null : Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
