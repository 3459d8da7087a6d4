/*
 * Checks the events a bubble raises and the size and visibility changes that go with them. Drag
 * deltas and clicks are raised on its inner thumbs and buttons, which Bubbles reaches through the
 * helper or by Part ID. Each test uses a fresh bubble, so the numbers expected come from a new
 * bubble's default size of 306 by 231.
 */
using System;
using System.Windows;
using System.Windows.Annotations.Component;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;

namespace StickyNoteBubble.Tests
{
    public class BubbleEventTests
    {
        [Fact]
        public void DraggingTheTitleRaisesBubbleDraggedWithTheChanges()
        {
            Bubble bubble = new Bubble();
            BubbleDraggedEventArgs dragged = null;
            bubble.BubbleDragged += (sender, e) => dragged = e;

            // The title thumb's delta of (12, -7) must come through BubbleDragged unchanged.
            Bubbles.Helper(bubble).TitleThumb.RaiseEvent(new DragDeltaEventArgs(12, -7));

            Assert.Equal(12, dragged.HorizontalChange);
            Assert.Equal(-7, dragged.VerticalChange);
        }

        [Fact]
        public void DraggingTheGripRaisesBubbleResizedFromTheCurrentSize()
        {
            Bubble bubble = new Bubble();
            BubbleResizedEventArgs resized = null;
            bool dragged = false;
            bubble.BubbleResized += (sender, e) => resized = e;
            bubble.BubbleDragged += delegate { dragged = true; };

            Bubbles.Helper(bubble).ResizeThumb.RaiseEvent(new DragDeltaEventArgs(-20, 15));

            // Resizing reports the size before the drag plus the raw changes, here 306 by 231 with
            // (-20, 15), and it must not also raise BubbleDragged.
            Assert.Equal(new[] { 306.0, 231.0, -20.0, 15.0 }, new[] { resized.OriginalWidth, resized.OriginalHeight, resized.HorizontalChange, resized.VerticalChange });
            Assert.False(dragged);
        }

        [Fact]
        public void ExpandedSwapsTheBubbleAndItsIconAndRaisesBubbleExpandedOnAChange()
        {
            Bubble bubble = new Bubble();
            int expandedEvents = 0;
            bubble.BubbleExpanded += delegate { expandedEvents++; };

            // Setting false twice raises one event, because only a real change fires
            // BubbleExpanded; collapsed, the body is hidden, the icon shows and the width becomes
            // 32.
            bubble.Expanded = false;
            bubble.Expanded = false;

            Assert.Equal(1, expandedEvents);
            Assert.Equal(Visibility.Collapsed, Bubbles.Part(bubble, Bubble.Part.Normal).GetValue(UIElement.VisibilityProperty));
            Assert.Equal(Visibility.Visible, Bubbles.Part(bubble, Bubble.Part.Icon).GetValue(UIElement.VisibilityProperty));
            Assert.Equal(32, ((Length)bubble.GetValue(FrameworkElement.WidthProperty)).Value);

            // Expanding again is a change, so it raises the second event and shows the body.
            bubble.Expanded = true;

            Assert.Equal(2, expandedEvents);
            Assert.Equal(Visibility.Visible, Bubbles.Part(bubble, Bubble.Part.Normal).GetValue(UIElement.VisibilityProperty));
        }

        [Fact]
        public void CloseAndDeleteButtonsRaiseTheirEvents()
        {
            Bubble bubble = new Bubble();
            string raised = "";
            bubble.BubbleClosed += delegate { raised += "closed "; };
            bubble.BubbleDeleted += delegate { raised += "deleted"; };

            // The order in the string shows Close raises BubbleClosed and Clear raises
            // BubbleDeleted, one each.
            Bubbles.Part(bubble, Bubble.Part.Close).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Bubbles.Part(bubble, Bubble.Part.Clear).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            Assert.Equal("closed deleted", raised);
        }

        [Fact]
        public void ExpandBubbleRestoresOnlyAPositionAndSizeSetInFull()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            // Left and Top are both set, but only Width is set, not Height, so the position is
            // complete and the size is not.
            bubble.SetValue(Canvas.LeftProperty, new Length(40));
            bubble.SetValue(Canvas.TopProperty, new Length(25));
            bubble.SetValue(FrameworkElement.WidthProperty, new Length(250));

            // A collapse then expand restores Left 40 and Top 25; a size is restored only when
            // both sides were set, so Width goes back to unset and reads the default 306.
            helper.ExpandBubble(false);
            helper.ExpandBubble(true);

            Assert.Equal(40, ((Length)bubble.GetValue(Canvas.LeftProperty)).Value);
            Assert.Equal(25, ((Length)bubble.GetValue(Canvas.TopProperty)).Value);
            Assert.Same(UnsetValue.Instance, bubble.ReadLocalValue(FrameworkElement.WidthProperty));
            Assert.Equal(306, ((Length)bubble.GetValue(FrameworkElement.WidthProperty)).Value);

            bubble.SetValue(FrameworkElement.HeightProperty, new Length(200));
            bubble.SetValue(FrameworkElement.WidthProperty, new Length(250));
            // Now the size is complete, 250 by 200, but the position is not, with Left alone and
            // Top cleared.
            bubble.ClearValue(Canvas.TopProperty);

            // This round restores 250 by 200 and leaves Left unset, since a half-set position is
            // not restored.
            helper.ExpandBubble(false);
            helper.ExpandBubble(true);

            Assert.Equal(250, ((Length)bubble.GetValue(FrameworkElement.WidthProperty)).Value);
            Assert.Equal(200, ((Length)bubble.GetValue(FrameworkElement.HeightProperty)).Value);
            Assert.Same(UnsetValue.Instance, bubble.ReadLocalValue(Canvas.LeftProperty));
        }
    }
}
