/*
 * Tests how a note travels through the clipboard by the bubble's copy and paste menu items, and
 * the annotation-XML round trip beneath them. A note is SNBData. Bubbles.Store writes one into the
 * annotation stream kept under the CAF format, and GetSNBDataFromMemoryStream reads one back,
 * giving null for a note it will not read. Menu items are clicked by their ID. The system
 * clipboard is shared, so every test that pastes first sets the clipboard with PutOnClipboard.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Xml;
using MS.Internal.Annotations.Component;
using Xunit;
using Bubble = System.Windows.Annotations.Component.StickyNoteBubble;
using Formats = MS.Internal.Annotations.Component.SNBInternalHelper.ClipboardFormats;

namespace StickyNoteBubble.Tests
{
    public class ClipboardTests
    {
        /// <summary>
        /// Name of the clipboard format that carries a whole note as annotation XML.
        /// </summary>
        private static readonly string s_cafFormat = SNBInternalHelper.ro_CAFDataFormat.Name;

        [Fact]
        public void CopyPutsTheNoteOnTheClipboardAsAnnotationXmlAndText()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            // The < and & check two things: plain text keeps them as typed, and the XAML form
            // escapes them, so parsing it and taking InnerText gives the same string.
            helper.TextControl.Text = "Buy <milk> & eggs";
            helper.InkCanvas.Ink.Strokes.Add(new Stroke(new[] { new Point(1, 2), new Point(30, 40) }));
            // A 20 by 10 image whose every pixel is B 0, G 0, R 0xFF, A 0xFF.
            helper.ImageElement.Source = Bubbles.Image(20, 10, 0, 0, 0xFF, 0xFF);

            Bubbles.ClickItem(bubble, "BubbleCopy");

            IDataObject clipboard = Clipboard.GetDataObject();
            Assert.Equal("Buy <milk> & eggs", clipboard.GetData(DataFormats.UnicodeText));
            // The CAF entry holds a MemoryStream, which is decoded back to SNBData to check the
            // text, ink, image width and metadata.
            SNBData data = SNBInternalHelper.GetSNBDataFromMemoryStream((MemoryStream)clipboard.GetData(s_cafFormat));
            Assert.Equal("Buy <milk> & eggs", new XmlDocument { InnerXml = data.Data.Text.Xaml }.InnerText);
            Assert.NotEqual(string.Empty, data.Data.Ink);
            Assert.Equal(20, data.Data.Snippet.Image.PixelWidth);
            Assert.NotNull(data.MetaData.CreationTimeUtc);
            // A bubble whose colour was never set copies the default background colour.
            Assert.Equal(SNBUIHelper.DefaultBackgroundColor, data.MetaData.Color);
        }

        [Fact]
        public void PastingIntoASecondBubbleGivesTheSameNote()
        {
            Bubble first = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(first);
            // This note carries only metadata; pasting it first gives the first bubble its colour,
            // caption, size and position before its content is filled in.
            SNBData look = new SNBData();
            look.MetaData.Color = Color.FromArgb(0xFF, 0xC0, 0xE0, 0xFF);
            look.MetaData.Caption = "Shopping";
            look.MetaData.Size = new Size(250, 200);
            look.MetaData.Position = new Point(40, 25);
            PutOnClipboard(Bubbles.Store(look));
            Bubbles.ClickItem(first, "BubblePaste");
            helper.TextControl.Text = "Buy milk";
            helper.InkCanvas.Ink.Strokes.Add(new Stroke(new[] { new Point(1, 2), new Point(30, 40) }));
            helper.ImageElement.Source = Bubbles.Image(20, 10, 0, 0, 0xFF, 0xFF);

            Bubbles.ClickItem(first, "BubbleCopy");
            Bubble second = new Bubble();
            Bubbles.ClickItem(second, "BubblePaste");

            SNBUIHelper pasted = Bubbles.Helper(second);
            Assert.Equal("Buy milk", pasted.TextControl.Text);
            Assert.Equal(new Point(30, 40), pasted.InkCanvas.Ink.Strokes.Single().Points[1]);
            // Pixel (19, 9) is the image's last pixel, so the whole 20 by 10 image came across.
            Assert.Equal(new byte[] { 0, 0, 0xFF, 0xFF }, Bubbles.Pixel(pasted.ImageElement.Source, 19, 9));
            NineGridBrush body = (NineGridBrush)Bubbles.Part(second, Bubble.Part.Normal).GetValue(Panel.BackgroundProperty);
            // ARGB (0xFF, 0xC0, 0xE0, 0xFF) read in B, G, R, A order gives 0xFF, 0xE0, 0xC0, 0xFF,
            // so the body is drawn in the pasted colour.
            Assert.Equal(new byte[] { 0xFF, 0xE0, 0xC0, 0xFF }, Bubbles.Pixel(body.ImageSource, 0, 0));
            Assert.Equal("Shopping", pasted.TitleText.GetValue(Text.TextContentProperty));
            Assert.Equal(250, ((Length)second.GetValue(FrameworkElement.WidthProperty)).Value);
            Assert.Equal(25, ((Length)second.GetValue(Canvas.TopProperty)).Value);

            // A note of major version 2 is refused on paste, and the text stays "Buy milk".
            SNBData newer = new SNBData();
            newer.Data.Text.Xaml = "<Paragraph>newer</Paragraph>";
            newer.Version.Major = 2;
            PutOnClipboard(Bubbles.Store(newer));
            Bubbles.ClickItem(second, "BubblePaste");

            Assert.Equal("Buy milk", pasted.TextControl.Text);
        }

        [Fact]
        public void PastingTextInkOrABitmapAddsItToTheNote()
        {
            Bubble bubble = new Bubble();
            SNBUIHelper helper = Bubbles.Helper(bubble);
            Ink ink = new Ink();
            ink.Strokes.Add(new Stroke(new[] { new Point(5, 6) }));
            helper.TextControl.Text = "Buy ";

            // Each paste has one format on the clipboard: text joins "Buy " to read "Buy milk",
            // ink adds its stroke, and the bitmap becomes the image.
            PutOnClipboard(DataFormats.UnicodeText, "milk");
            Bubbles.ClickItem(bubble, "BubblePaste");
            PutOnClipboard(StrokeCollection.InkSerializedFormat, new MemoryStream(ink.Save()));
            Bubbles.ClickItem(bubble, "BubblePaste");
            PutOnClipboard(DataFormats.Bitmap, Bubbles.Image(3, 3, 0, 0, 0, 0xFF));
            Bubbles.ClickItem(bubble, "BubblePaste");

            Assert.Equal("Buy milk", helper.TextControl.Text);
            Assert.Equal(new Point(5, 6), helper.InkCanvas.Ink.Strokes.Single().Points[0]);
            Assert.Equal(3, helper.ImageElement.Source.PixelWidth);
        }

        [Fact]
        public void ReplaceMenuPutsTheNewMenuInTheToolbarAndItsItemsWork()
        {
            Bubble bubble = new Bubble();
            Menu oldMenu = (Menu)SNBUIHelper.FindStyleControls(bubble, typeof(Menu));
            Visual toolbar = ((IVisual)oldMenu).Parent;
            // The toolbar and the old menu's index are saved, so the new menu can be checked to
            // take the very same slot.
            int index = ((IVisual)toolbar).Children.IndexOf(oldMenu);
            Menu menu = new Menu();
            MenuItem copy = new MenuItem();
            copy.SetValue(FrameworkElement.IDProperty, "BubbleCopy");
            menu.Items.Add(copy);
            // The clipboard is emptied, so the CAF data found after the click can only come from
            // this copy.
            Clipboard.SetDataObject(null);

            bubble.ReplaceMenu(menu);

            Assert.Same(menu, ((IVisual)toolbar).Children[index]);
            Assert.Null(((IVisual)oldMenu).Parent);
            // The replacement's items get font size 10 and a working copy handler.
            Assert.Equal(10, ((FontSize)copy.GetValue(Control.FontSizeProperty)).Value);

            copy.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Assert.True(Clipboard.GetDataObject().GetDataPresent(s_cafFormat));
        }

        [Fact]
        public void AnnotationXmlKeepsTheMetadataLeavesOutEmptyPartsAndIgnoresTheThumbnail()
        {
            SNBData data = new SNBData();
            data.MetaData.Position = new Point(3, 4);
            data.MetaData.Size = new Size(50.5, 60);
            // Fractional size, Iconized, a half-transparent colour and the caption must survive
            // the round trip; the time may come back in another kind, so it is compared in UTC.
            data.MetaData.CreationTimeUtc = new DateTime(2026, 12, 14, 8, 30, 0, DateTimeKind.Utc);
            data.MetaData.Iconized = true;
            data.MetaData.Color = Color.FromArgb(0x80, 1, 2, 3);
            data.MetaData.Caption = "Shopping";
            data.MetaData.Thumbnail = Bubbles.Image(4, 4, 0, 0, 0, 0xFF);

            MemoryStream stream = Bubbles.Store(data);
            SNBData read = SNBInternalHelper.GetSNBDataFromMemoryStream(stream);

            Assert.Equal(new Point(3, 4), read.MetaData.Position);
            Assert.Equal(new Size(50.5, 60), read.MetaData.Size);
            Assert.Equal(data.MetaData.CreationTimeUtc, ((DateTime)read.MetaData.CreationTimeUtc).ToUniversalTime());
            Assert.True(read.MetaData.Iconized);
            Assert.Equal(data.MetaData.Color, read.MetaData.Color);
            Assert.Equal("Shopping", read.MetaData.Caption);
            // The thumbnail is not stored, and with no snippet image set, no Snippet element is
            // written.
            Assert.Null(read.MetaData.Thumbnail);
            Assert.DoesNotContain("Snippet", Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void AnnotationXmlStoresOnlyTheImagesBytesAndDropsMalformedAudio()
        {
            SNBData data = new SNBData();
            // Both the image and the audio go into the annotation's cargos, one element each, read
            // back here by local name.
            data.Data.Snippet.Image = Bubbles.Image(4, 4, 0, 0, 0, 0xFF);
            data.Data.Audio = new MemoryStream(new byte[] { 1, 2, 3 });
            Annotation annotation = new Annotation();

            SNBInternalHelper.ConvertToAnnotationFromSNBData(data, annotation, new XmlStreamStore(new MemoryStream()));

            XmlElement[] contents = annotation.Cargos.Cast<Resource>().Select(resource => (XmlElement)resource.Contents[0]).ToArray();
            // The Snippet text decodes from base64 to the image's encoded bytes, which must end
            // with the four bytes given.
            byte[] png = Convert.FromBase64String(contents.Single(content => content.LocalName == "Snippet").InnerText);
            Assert.Equal(new byte[] { 0xAE, 0x42, 0x60, 0x82 }, png.Skip(png.Length - 4));
            // Making the Audio text invalid base64 makes the reader drop the audio to null while
            // the snippet still loads, 4 pixels wide.
            contents.Single(content => content.LocalName == "Audio").FirstChild.InnerText = "not base64!";
            SNBData read = new SNBData();
            SNBInternalHelper.ConvertToSNBDataFromAnnotation(annotation, read);
            Assert.Null(read.Data.Audio);
            Assert.Equal(4, read.Data.Snippet.Image.PixelWidth);
        }

        [Fact]
        public void NotesOfAnotherOrNoVersionAreRejected()
        {
            SNBData newer = new SNBData();
            // A differing minor version is refused as well; the second case removes the MajorVer
            // attribute to make a note with no version, which is refused too.
            newer.Version.Minor = 2;
            MemoryStream unversioned = Bubbles.Store(new SNBData());
            string xml = Encoding.UTF8.GetString(unversioned.ToArray()).Replace("MajorVer=\"1\"", "");

            Assert.Null(SNBInternalHelper.GetSNBDataFromMemoryStream(Bubbles.Store(newer)));
            Assert.Null(SNBInternalHelper.GetSNBDataFromMemoryStream(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
        }

        [Fact]
        public void CheckDataFormatFlagsEachFormatAndOnlyANoteItCanRead()
        {
            // With all five formats present every flag is set; putting a version 2 note under CAF
            // clears only Caf, because that flag marks a note that can be read.
            DataObject data = new DataObject();
            data.SetData(s_cafFormat, Bubbles.Store(new SNBData()));
            data.SetData(StrokeCollection.InkSerializedFormat, new MemoryStream());
            data.SetData(DataFormats.UnicodeText, "text");
            data.SetData(DataFormats.Bitmap, Bubbles.Image(1, 1, 0, 0, 0, 0));
            data.SetData(SNBInternalHelper.ro_DropHandlerFormat.Name, "handler");

            Assert.Equal(Formats.Caf | Formats.ISF | Formats.UnicodeText | Formats.Bitmap | Formats.DropHandler, SNBInternalHelper.CheckDataFormat(data));

            SNBData newer = new SNBData();
            newer.Version.Major = 2;
            data.SetData(s_cafFormat, Bubbles.Store(newer));

            Assert.Equal(Formats.ISF | Formats.UnicodeText | Formats.Bitmap | Formats.DropHandler, SNBInternalHelper.CheckDataFormat(data));
        }

        /// <summary>
        /// Replaces everything on the clipboard with a DataObject holding this one format.
        /// </summary>
        private static void PutOnClipboard(string format, object value)
        {
            DataObject data = new DataObject();
            data.SetData(format, value);
            Clipboard.SetDataObject(data);
        }

        private static void PutOnClipboard(MemoryStream note)
        {
            PutOnClipboard(s_cafFormat, note);
        }
    }
}
