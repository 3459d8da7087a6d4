/*
 * Checks how the sticky-note content area lays out its image, text box and ink canvas. The image
 * sits in a cell padded by 12 on each side, and the text box goes below that cell at the cell's
 * width less 24. The ink canvas spans the whole area. Each test builds its children, measures and
 * arranges them through the private helpers, then compares computed sizes and layout offsets.
 */
using System;
using System.Windows;
using System.Windows.Annotations.Component;
using System.Windows.Controls;
using System.Windows.Ink;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;

namespace StickyNoteBubble.Tests
{
    public class ContentAreaTests
    {
        /// <summary>
        /// An unbounded constraint, so the area reports whatever size its content asks for.
        /// </summary>
        private static readonly Size s_infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);

        [Fact]
        public void BubbleLaysOutItsImageTextAndInk()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            helper.ImageElement.Source = Bubbles.Image(100, 50, 0, 0, 0, 0xFF);
            helper.InkCanvas.Ink.Strokes.Add(new Stroke(new[] { new Point(40, 10), new Point(140, 90) }));

            Bubbles.Layout(bubble);

            StickyNoteBubbleContentArea area = helper.ContentArea;
            // The image cell is 50 + 24 = 74 tall, so the text starts at y 74 and fills whatever
            // height of the area is left below that.
            Assert.Equal(new Vector(12, 12), helper.ImageElement.LayoutOffset);
            Assert.Equal(new Vector(12, 74), helper.TextControl.LayoutOffset);
            Assert.Equal(area.ComputedSize.Height - 74, helper.TextControl.ComputedSize.Height);
            Assert.Equal(area.ComputedSize, helper.InkCanvas.ComputedSize);
            // The area size comes from the ink, whose stroke ends at (140, 90), beyond the 124 by
            // 74 image cell, leaving the text 90 - 74 = 16 high.
            Assert.Equal(new Size(140, 90), area.ComputedSize);
        }

        [Fact]
        public void TheImageCellAddsTwentyFourAndTheTextGetsTheWidthLessTwentyFour()
        {
            TextBox text = new TextBox();
            text.SetValue(FrameworkElement.WidthProperty, new Length(1000));
            text.SetValue(FrameworkElement.HeightProperty, new Length(20));
            Image image = new Image();
            image.Source = Bubbles.Image(200, 40, 0, 0, 0, 0xFF);
            StickyNoteBubbleContentArea area = Area(text, image, new InkCanvas());

            // The result is wider than the 100 allowed: the image cell is 200 + 24 wide and 40 +
            // 24 + 20 = 84 tall, and the text box asks for 1000 wide but gets 224 - 24 = 200.
            Size size = Layout(area, new Size(100, double.PositiveInfinity));

            Assert.Equal(new Size(224, 84), size);
            Assert.Equal(new Size(200, 20), text.ComputedSize);
            Assert.Equal(new Vector(12, 64), text.LayoutOffset);
        }

        [Fact]
        public void InkReachesFromTheOriginAndNoInkTakesNoRoom()
        {
            InkCanvas ink = new InkCanvas();
            ink.Ink.Strokes.Add(new Stroke(new[] { new Point(40, 10), new Point(140, 60) }));
            StickyNoteBubbleContentArea area = Area(ink);

            // The stroke starts at (40, 10), but the size runs from the origin to its far corner,
            // giving 140 by 60 rather than 100 by 50.
            Assert.Equal(new Size(140, 60), Layout(area, s_infinite));

            ink.Ink.Strokes.Clear();

            // With no strokes the ink adds nothing, so the area collapses to zero.
            Assert.Equal(new Size(0, 0), Layout(area, s_infinite));
        }

        private static StickyNoteBubbleContentArea Area(params UIElement[] children)
        {
            StickyNoteBubbleContentArea area = new StickyNoteBubbleContentArea();
            foreach (UIElement child in children)
            {
                area.Children.Add(child);
            }
            return area;
        }

        private static Size Layout(UIElement element, Size constraint)
        {
            // Measures within the constraint, then arranges at exactly the measured size, so
            // offsets and computed sizes are set before the asserts read them.
            Size size = FrameworkElement.MeasureChildHelper(element, constraint, constraint);
            FrameworkElement.ArrangeChildHelper(element, size, size);
            return size;
        }
    }
}
