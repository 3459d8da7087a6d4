/*
 * Checks that clicking the attach button of an attached bubble passes its text, title, size,
 * color, ink, background image and creation time to the sticky-note coordinator as a new note. The
 * test reads that note back as the coordinator's last recorded one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Microsoft.StickyNotes;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;

namespace StickyNoteBubble.Tests
{
    public class DetachTests
    {
        [Fact]
        public void TheDetachButtonHandsTheNoteToTheDesktopProgram()
        {
            // Taken in UTC before the click, so the note's creation time can be bounded on both
            // sides.
            DateTime before = DateTime.UtcNow;
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            helper.TextControl.Text = "Call the plumber";
            helper.TitleText.SetValue(Text.TextContentProperty, "Home");
            helper.InkCanvas.Ink.Strokes.Add(new Stroke(new[] { new Point(1, 2) }));
            helper.ImageElement.Source = Bubbles.Image(6, 4, 0, 0, 0, 0xFF);
            bubble.SetValue(FrameworkElement.WidthProperty, new Length(250.7));
            bubble.SetValue(FrameworkElement.HeightProperty, new Length(200.2));

            Assert.True((bool)bubble.GetValue(Bubble.AttachedProperty));

            Bubbles.Part(bubble, Bubble.Part.Attach).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            CreateNewStickyNoteArgs note = StickyNoteCoordinator.Coordinator.Notes.Last();
            // The plain text arrives wrapped in a Paragraph element.
            Assert.Equal("<Paragraph>Call the plumber</Paragraph>", note.Text);
            Assert.Equal("Home", note.Caption);
            // Width 250.7 and height 200.2 arrive as 250 and 200, so the sizes are truncated, not
            // rounded.
            Assert.Equal(new[] { 250, 200 }, new[] { note.Width, note.Height });
            Assert.Equal(SNBUIHelper.DefaultBackgroundColor, note.Color);
            Assert.NotEmpty(note.Base64Ink);
            Assert.Equal(6, note.Background.PixelWidth);
            Assert.InRange(note.CreationTime, before, DateTime.UtcNow);
        }
    }
}
