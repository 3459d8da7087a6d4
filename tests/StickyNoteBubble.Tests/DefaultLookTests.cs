/*
 * Checks the bubble's default template and two image helpers. The first test confirms that a fresh
 * bubble finds its named parts, styles them, numbers their tab order and starts at inactive
 * opacity. The other two feed small pixel arrays into color mapping and image combining, then read
 * back single pixels through Bubbles.Pixel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;

namespace StickyNoteBubble.Tests
{
    public class DefaultLookTests
    {
        [Fact]
        public void NewBubbleFindsItsPartsStylesThemAndStartsInactive()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);

            Assert.NotNull(helper.TitleThumb);
            Assert.NotNull(helper.ResizeThumb);
            Assert.NotNull(helper.CloseButton);
            Assert.NotNull(helper.IconThumb);
            Assert.IsType<ScrollViewer>(helper.ContentElement);
            Assert.NotNull(helper.ContentArea);
            Assert.NotNull(helper.TextControl);
            Assert.NotNull(helper.ImageElement);
            Assert.NotNull(helper.InkCanvas);

            // Compares the first pixel of the body brush image, in the byte order that
            // Bubbles.Pixel returns.
            NineGridBrush body = (NineGridBrush)Bubbles.Part(bubble, Bubble.Part.Normal).GetValue(Panel.BackgroundProperty);
            Assert.Equal(new byte[] { 0xC8, 0xF7, 0xFB, 0xFF }, Bubbles.Pixel(body.ImageSource, 0, 0));
            foreach (Bubble.Part part in new[] { Bubble.Part.Icon, Bubble.Part.Clear, Bubble.Part.ToggleAudioUI, Bubble.Part.ToggleInput, Bubble.Part.AudioPanel })
            {
                Assert.NotNull(Bubbles.Part(bubble, part).GetValue(FrameworkElement.StyleProperty));
            }

            // Tab order follows the array order, from the text box first to the close button last,
            // and each TabIndex must equal its position.
            Control[] tabOrder =
            {
                helper.TextControl, (Control)Bubbles.Part(bubble, Bubble.Part.Attach), (Control)SNBUIHelper.FindStyleControls(bubble, typeof(Menu)),
                (Control)Bubbles.Part(bubble, Bubble.Part.Clear), (Control)Bubbles.Part(bubble, Bubble.Part.ToggleAudioUI),
                (Control)Bubbles.Part(bubble, Bubble.Part.ToggleInput), (Control)helper.CloseButton
            };
            for (int i = 0; i < tabOrder.Length; i++)
            {
                Assert.Equal(i, tabOrder[i].GetValue(Control.TabIndexProperty));
            }

            // Before any mouse-over the bubble is inactive, so its opacity equals the inactive
            // opacity property.
            Assert.Equal(bubble.GetValue(Bubble.InactiveOpacityProperty), bubble.GetValue(UIElement.OpacityProperty));

            // Visibility is read after layout: the normal body shows and the icon stays collapsed.
            Bubbles.Layout(bubble);
            Assert.Equal(Visibility.Visible, Bubbles.Part(bubble, Bubble.Part.Normal).GetValue(FrameworkElement.VisibilityProperty));
            Assert.Equal(Visibility.Collapsed, helper.IconThumb.GetValue(FrameworkElement.VisibilityProperty));
        }

        [Fact]
        public void MapImageColorsShiftsGraysToTheColourAndLeavesTheRest()
        {
            // Six pixels of four bytes each, matching the stride of 24 below.
            byte[] pixels =
            {
                0xE3, 0xE3, 0xE3, 0xFF,   // the template gray
                0xD3, 0xD3, 0xD3, 0xFF,   // a darker gray keeps its distance
                0xE3, 0xE3, 0xE3, 0x00,   // transparent
                0x10, 0x20, 0x30, 0xFF,   // coloured
                0xFF, 0xFF, 0xFF, 0xFF,   // red clamps at 0xFF
                0x10, 0x10, 0x10, 0xFF,   // green clamps at 0
            };
            ImageData source = new ImageData(6, 1, 96, 96, PixelFormats.ARGB32, new ImagePalette(), pixels, 24,
                                             new IntegerRect(0, 0, 6, 1), new ImageSizeOptions(true, 6, 1));

            // Bytes come back blue, green, red, alpha, so the template gray maps exactly to 0x80,
            // 0x10, 0xFF. Other grays keep their offset from 0xE3 on every channel: 0xD3 lands
            // 0x10 lower at 0x70, 0x00, 0xEF, and white lands 0x1C higher at 0x9C, 0x2C, with red
            // clamped.
            ImageData mapped = SNBInternalHelper.MapImageColors(source, Color.FromArgb(0xFF, 0xFF, 0x10, 0x80));

            Assert.Equal(new byte[] { 0x80, 0x10, 0xFF, 0xFF }, Bubbles.Pixel(mapped, 0, 0));
            Assert.Equal(new byte[] { 0x70, 0x00, 0xEF, 0xFF }, Bubbles.Pixel(mapped, 1, 0));
            Assert.Equal(new byte[] { 0xE3, 0xE3, 0xE3, 0x00 }, Bubbles.Pixel(mapped, 2, 0));
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0xFF }, Bubbles.Pixel(mapped, 3, 0));
            Assert.Equal(new byte[] { 0x9C, 0x2C, 0xFF, 0xFF }, Bubbles.Pixel(mapped, 4, 0));
            // 0x10 sits 0xD3 below the template, which would take green from 0x10 below zero, so
            // it clamps to 0.
            Assert.Equal(0, Bubbles.Pixel(mapped, 5, 0)[1]);
        }

        [Fact]
        public void CombineImagesRefusesEmptyRectanglesAndDrawsTheForegroundOnTopOrAlone()
        {
            ImageData gray = Bubbles.Image(8, 8, 0xE3, 0xE3, 0xE3, 0xFF);
            ImageData red = Bubbles.Image(8, 8, 0x00, 0x00, 0xFF, 0xFF);
            Point origin = new Point(0, 0);
            Point corner = new Point(8, 8);

            // With neither image given there is nothing to combine, so the result is null.
            Assert.Null(SNBInternalHelper.CombineImages(8, 8, null, null));
            // A background rectangle from (0, 0) to (0, 8) has zero width and yields null, and so
            // does a foreground rectangle whose corners are swapped.
            Assert.Null(SNBInternalHelper.CombineImages(8, 8, gray, red, origin, new Point(0, 8), origin, corner));
            Assert.Null(SNBInternalHelper.CombineImages(8, 8, gray, red, origin, corner, corner, origin));

            // The red foreground covers only x 0 to 4, so pixel (1, 4) is red and pixel (6, 4)
            // still shows the gray background.
            ImageData combined = SNBInternalHelper.CombineImages(8, 8, gray, red, origin, corner, origin, new Point(4, 8));

            Assert.Equal(new byte[] { 0x00, 0x00, 0xFF, 0xFF }, Bubbles.Pixel(combined, 1, 4));
            Assert.Equal(new byte[] { 0xE3, 0xE3, 0xE3, 0xFF }, Bubbles.Pixel(combined, 6, 4));
            // With no background and no rectangles, the foreground fills the whole 8 by 8 image,
            // so (6, 4) is red.
            Assert.Equal(new byte[] { 0x00, 0x00, 0xFF, 0xFF }, Bubbles.Pixel(SNBInternalHelper.CombineImages(8, 8, null, red), 6, 4));
        }
    }
}
