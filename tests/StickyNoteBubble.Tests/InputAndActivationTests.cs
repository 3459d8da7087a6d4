/*
 * Checks how the bubble reacts to input and activation. Toggling switches editing between text and
 * ink, and the read-only flag reaches both inputs. Mouse-over switches between full and inactive
 * opacity, fitting the content by a scale and saving the scroll offset while inactive. A focused
 * button shows a border unless the focus came from a mouse press.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;

namespace StickyNoteBubble.Tests
{
    public class InputAndActivationTests
    {
        [Fact]
        public void ToggleInputSwitchesBetweenTextAndInk()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            FrameworkElement toggle = Bubbles.Part(bubble, Bubble.Part.ToggleInput);

            toggle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Bubbles.Layout(bubble);

            Assert.Equal(Bubble.InputModeType.Ink, bubble.GetValue(Bubble.InputModeProperty));
            Assert.False(helper.TextControl.IsEnabled);
            Assert.True(helper.InkCanvas.IsEnabled);
            // In ink mode focus goes to the bubble itself and the ink canvas moves to index 2
            // among the content area's children. Switching back focuses the text box and moves it
            // to that index instead.
            Assert.True(bubble.IsFocused);
            Assert.Equal(2, helper.ContentArea.Children.IndexOf(helper.InkCanvas));

            toggle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Bubbles.Layout(bubble);

            Assert.True(helper.TextControl.IsEnabled);
            Assert.False(helper.InkCanvas.IsEnabled);
            Assert.True(helper.TextControl.IsFocused);
            Assert.Equal(2, helper.ContentArea.Children.IndexOf(helper.TextControl));
        }

        [Fact]
        public void ReadOnlyStopsTypingAndInking()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);

            // Setting read-only makes the text box read-only and stops ink editing, and clearing
            // it restores ink editing.
            bubble.IsReadOnly = true;

            Assert.True((bool)helper.TextControl.GetValue(TextBox.IsReadOnlyProperty));
            Assert.Equal(EditingMode.None, helper.InkCanvas.EditingMode);

            bubble.IsReadOnly = false;

            Assert.False((bool)helper.TextControl.GetValue(TextBox.IsReadOnlyProperty));
            Assert.Equal(EditingMode.Ink, helper.InkCanvas.EditingMode);
        }

        [Fact]
        public void MouseOverActivatesAndLeavingScalesTheContentToFit()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            helper.ImageElement.Source = Bubbles.Image(400, 300, 0, 0, 0, 0xFF);
            Bubbles.Layout(bubble);
            // The content area's parent decorator carries the fit-to-size scale.
            TransformDecorator decorator = (TransformDecorator)((IVisual)helper.ContentArea).Parent;

            bubble.SetValue(UIElement.IsMouseOverProperty, true);
            // The offset is set while active, so the test can see it cleared on leave and put back
            // on return.
            helper.ContentElement.SetValue(ScrollViewer.OffsetYProperty, 30.0);

            Assert.Equal(1.0, bubble.GetValue(UIElement.OpacityProperty));

            bubble.SetValue(UIElement.IsMouseOverProperty, false);

            Assert.Equal(bubble.GetValue(Bubble.InactiveOpacityProperty), bubble.GetValue(UIElement.OpacityProperty));
            ScaleTransform scale = (ScaleTransform)decorator.GetValue(TransformDecorator.TransformProperty);
            // 324 is the 300-high image plus the 24 its cell adds, so the content is scaled by 231
            // / 324 to fit, compared to six decimal places.
            Assert.Equal(231.0 / 324, scale.ScaleX, 6);
            Assert.Equal(0.0, helper.ContentElement.GetValue(ScrollViewer.OffsetYProperty));

            bubble.SetValue(UIElement.IsMouseOverProperty, true);

            // Coming back removes the scale entirely and restores the saved offset of 30.
            Assert.Null(decorator.GetValue(TransformDecorator.TransformProperty));
            Assert.Equal(30.0, helper.ContentElement.GetValue(ScrollViewer.OffsetYProperty));
        }

        [Fact]
        public void AFocusedButtonShowsABorderUnlessTheMouseIsPressed()
        {
            Bubble bubble = new Bubble();
            Bubbles.Layout(bubble);
            FrameworkElement close = Bubbles.Part(bubble, Bubble.Part.Close);
            // The button's first visual child is the border that shows focus.
            Border look = (Border)((IVisual)close).Children[0];

            close.Focus();

            Assert.Equal(Colors.Black, ((SolidColorBrush)look.GetValue(Border.BorderBrushProperty)).Color);
            Assert.Equal(1, ((Thickness)look.GetValue(Border.BorderThicknessProperty)).Left.Value);

            bubble.Focus();

            Assert.Equal(Colors.Transparent, ((SolidColorBrush)look.GetValue(Border.BorderBrushProperty)).Color);

            // Mouse.LeftButton is static state, and the finally resets it so later tests see the
            // button released even if Focus throws.
            Mouse.LeftButton = MouseButtonState.Pressed;
            try
            {
                close.Focus();
            }
            finally
            {
                Mouse.LeftButton = MouseButtonState.Released;
            }

            // Focus gained with the left button held leaves the border at zero thickness.
            Assert.Equal(0, ((Thickness)look.GetValue(Border.BorderThicknessProperty)).Left.Value);
        }
    }
}
