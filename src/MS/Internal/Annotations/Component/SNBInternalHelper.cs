/*
 * Static helpers behind the sticky note component: they composite, recolor and convert images
 * between ImageData and GDI+ Bitmap, look up resource images and localized strings, and report
 * which clipboard formats a data object offers. Saving goes through
 * ConvertToAnnotationFromSNBData, which clears an annotation's cargo and rebuilds it as XML
 * Resources, metadata first, with CreateMetaDataContent, CreateSnippetContent, AddCargo and the
 * base64 helpers. Loading runs GetSNBDataFromMemoryStream into ConvertToSNBDataFromAnnotation,
 * where GetDataVersion must accept the data before GetAnnotationContent and GetMetaDataContent
 * copy fields into SNBData. The only shared state is two static resource managers, one created on
 * first use and one at class initialization.
 */
namespace MS.Internal.Annotations.Component
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;
    using System.Resources;
    using System.Windows.Annotations.Storage;
    using MS.Internal.Annotations;
    using System.Windows.Annotations;
    using System.Xml;
    using System.Windows.Ink;
    using System.Windows.Resources;
    using Point = System.Windows.Point;
    using Size = System.Windows.Size;
    using Color = System.Windows.Media.Color;
    using ColorConverter = System.Windows.Media.ColorConverter;
    using PixelFormat = System.Drawing.Imaging.PixelFormat;

    /// <summary>
    /// This helper class provides a series of static methods used by the StickyNoteBubble.
    /// </summary>
    /// <remarks>
    /// This class encapsulates the logic to cliping, saving, combine and transform images.
    /// All methods in this class are internal.
    /// </remarks>
    class SNBInternalHelper
    {
        /// <summary>
        /// Holds no instance state; every other member of the class is static, so callers use it
        /// without creating an instance.
        /// </summary>
        public SNBInternalHelper()
        {
        }   

        //--------------------------------------------------
        // CODE HELPERS / CONVERTERS
        //--------------------------------------------------

        /// <summary>
        ///  Combine 2 images based on input width and height  
        /// </summary>
        internal static ImageData CombineImages(int width, int height, ImageData background, ImageData foreground)
        {
            // Passes the full canvas rectangle for both images, so each is stretched to fill width
            // by height; for width 200 and height 100 both are drawn into the rectangle from (0,0)
            // to (200,100).
            return CombineImages(width, height, background, foreground,
                                 new Point(0, 0), new Point(width, height),
                                 new Point(0, 0), new Point(width, height));
        }
        /// <summary>
        ///  Combine 2 images based on input position within one image 
        /// </summary>
        internal static ImageData CombineImages(int width, int height, ImageData background, ImageData foreground, 
                                                Point ptb0, Point ptb1,
                                                Point ptf0, Point ptf1)
        {
            // Gives null when there is nothing to draw or when a supplied image's target rectangle
            // has zero or negative width or height; for example ptb0 (10,10) and ptb1 (10,50) give
            // a width of 0, so a background with that rectangle yields null. A null image skips
            // its own size check.
            if ((background == null && foreground == null) ||
                (background != null && (ptb1.X-ptb0.X <= 0 || ptb1.Y-ptb0.Y <= 0)) ||
                (foreground != null && (ptf1.X-ptf0.X <= 0 || ptf1.Y-ptf0.Y <= 0))
               )
            {
                return null;
            }

            ImageData imageData = null;
            // Created outside the try so the finally runs only once a bitmap exists; its 32-bit
            // ARGB layout matches the ARGB32 format handed to ImageData below.
            Bitmap finalBitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            try
            {
                // The Graphics object is disposed in the inner finally, before the bitmap's pixels
                // are locked and read.
                Graphics g = Graphics.FromImage(finalBitmap);
                try
                {
                    //Image background should always exist in stickynote
                    if (background != null)
                    {
                        // Drawn first so the foreground lands on top; alpha is kept so transparent
                        // parts of each image blend instead of turning opaque, and DrawImage
                        // scales the source into the target rectangle.
                        using (Bitmap backgroundBitmap = GetBitmapFromImageDataInternal(background, true))
                        {
                            g.DrawImage(backgroundBitmap, new RectangleF((float)ptb0.X, (float)ptb0.Y, (float)(ptb1.X - ptb0.X), (float)(ptb1.Y - ptb0.Y)));
                        }
                    }
                    //only foreground may be null, eg. when there is no ink in stickynote.
                    if (foreground != null)
                    {
                        // Drawn after the background, also with alpha kept, into its own
                        // rectangle, which may differ from the background's.
                        using (Bitmap foregroundBitmap = GetBitmapFromImageDataInternal(foreground, true))
                        {
                            g.DrawImage(foregroundBitmap, new RectangleF((float)ptf0.X, (float)ptf0.Y, (float)(ptf1.X - ptf0.X), (float)(ptf1.Y - ptf0.Y)));
                        }
                    }
                }
                finally
                {
                    if (g != null) g.Dispose();
                }
                
                // Locks the whole canvas read-only in the same 32-bit ARGB format, exposing Scan0
                // and Stride for the ImageData constructor.
                BitmapData rawFinalPixels = finalBitmap.LockBits(new Rectangle(0,0,width,height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                
                // The DPI is the background's, or the foreground's when only a foreground is
                // given. The pixels are copied from Scan0 while the bitmap is still locked, and
                // the lock is released only afterwards.
                ImageData dpiSource = background != null ? background : foreground;
                imageData = new ImageData(                                    //Direct from ImageSource to ImageData
                                                        width,
                                                        height,
                                                        dpiSource.DpiX,
                                                        dpiSource.DpiY,
                                                        System.Windows.Media.PixelFormats.ARGB32,
                                                        new ImagePalette(),
                                                        rawFinalPixels.Scan0,
                                                        rawFinalPixels.Stride,
                                                        true,
                                                        new IntegerRect(0, 0, width, height),
                                                        new ImageSizeOptions(true, width, height));
                finalBitmap.UnlockBits(rawFinalPixels);

            }
            finally
            {
                // The bitmap is disposed on every path, including when drawing or ImageData
                // creation throws.
                if (finalBitmap != null) finalBitmap.Dispose();
            }

            return imageData;
        }

        /// <summary>
        /// Convert UINT to System.Windows.Media.Color.
        /// </summary>
        internal static Color ColorFromUINT(uint argb)
        {
            // Unpacks a 0xAARRGGBB value byte by byte; for 0x80FF4020 this gives A 128, R 255, G
            // 64 and B 32.
            Color color = new Color();
            color.A = (byte)((argb & 0xff000000) >> 24);
            color.R = (byte)((argb & 0x00ff0000) >> 16);
            color.G = (byte)((argb & 0x0000ff00) >>  8);
            color.B = (byte)( argb & 0x000000ff);
            return color;
        }

        /// <summary>
        /// A static method for retriving ImageData from the StickyNoteBubble's image resources.
        /// </summary>
        /// <param name="name">The named resource to retrieve.</param>
        internal static ImageData LoadImage(string name)
        {
            // The resource manager is created on the first call and reused for every later lookup.
            if (_imagesResourceManager == null)
            {
                _imagesResourceManager = new TrustedResourceManager("images", typeof(System.Windows.Annotations.Component.StickyNoteBubble).Assembly);
            }

            // The named resource is expected to be a byte array of encoded image data; a missing
            // name gives null here and the method returns null rather than throwing.
            object obj = _imagesResourceManager.GetObject(name);
            if (obj != null)
            {
                // The stream wraps the resource bytes without copying them and is handed to
                // ImageData for decoding.
                MemoryStream stream = new MemoryStream((byte[])obj);
                return new ImageData(stream);
            }

            return null;
        }

        /// <summary>
        /// Static manager for images being used.
        /// </summary>
        private static TrustedResourceManager _imagesResourceManager;

        internal static void Trace(string s)
        {
            string.Format(CultureInfo.InvariantCulture, "StickyNoteBubble -> {0}", s);
        }

        /// <summary>
        /// Map gray pixels of the image to shades of the given color.
        /// </summary>
        internal static ImageData MapImageColors(ImageData srcImage, Color mapColor)
        {
            // A null source gives null; otherwise the result is a new image and srcImage is left
            // unchanged, since only the copied bytes are edited.
            if (srcImage == null) return null;
            ImageData retImage;
            int width;
            int height;
            int stride;

            double dpiX;
            double dpiY;
            System.Windows.Media.PixelFormat format;

            byte[] rawPixels;
            // Size, resolution, format and pixels are all read while the image's UI context is
            // held, and rawPixels receives a packed copy with no row padding.
            using (srcImage.UIContext.Access())
            {
                width = srcImage.PixelWidth;
                height = srcImage.PixelHeight;
                // Packed row length in bytes; for a 32-bit image 100 pixels wide this is 400. The
                // loop below indexes four bytes per pixel, so the source is expected in a 32-bit
                // format.
                stride = srcImage.PixelWidth * srcImage.Format.BitsPerPixel / 8;

                dpiX = srcImage.DpiX;
                dpiY = srcImage.DpiY;
                format = srcImage.Format;

                rawPixels = new byte[stride * height];
                srcImage.Copy(new IntegerRect(0, 0, width, height), format, rawPixels, stride, 0);
            }

            // Each channel is shifted by the difference between this reference gray and the target
            // color, so a gray pixel of exactly 0xe3 becomes mapColor and other grays keep their
            // distance from it.
            int gray = 0xe3;
            int offRTemplate = gray - mapColor.R;
            int offGTemplate = gray - mapColor.G;
            int offBTemplate = gray - mapColor.B;
            // Walks pixels as four bytes in blue, green, red, alpha order; fully transparent
            // pixels and any pixel whose three color bytes differ are left untouched.
            for (int i = 0; i < width * height; ++i)
            {
                if(rawPixels[i*4 + 3] != 0 && rawPixels[i*4 + 0] == rawPixels[i*4 + 1] && rawPixels[i*4 + 1] == rawPixels[i*4 + 2])
                {
                    // Example: mapColor (R 255, G 240, B 100) gives offsets -28, -13 and 127, so a
                    // gray pixel of 200 becomes R 228, G 213, B 73.
                    int cR = rawPixels[i*4 + 2] - offRTemplate;
                    int cG = rawPixels[i*4 + 1] - offGTemplate;
                    int cB = rawPixels[i*4 + 0] - offBTemplate;
                    
                    // Results are clamped to 0..255 before being narrowed to bytes; a gray of 250
                    // with offset -28 would give 278 and is stored as 255.
                    cB = cB < 0 ? 0 : cB;
                    cG = cG < 0 ? 0 : cG;
                    cR = cR < 0 ? 0 : cR;

                    cB = cB > 0xff ? 0xff : cB;
                    cG = cG > 0xff ? 0xff : cG;
                    cR = cR > 0xff ? 0xff : cR;

                    rawPixels[i*4 + 0] = (byte)cB;
                    rawPixels[i*4 + 1] = (byte)cG;
                    rawPixels[i*4 + 2] = (byte)cR;
                }
            }

            // Alpha bytes were not changed, so transparency carries over; the new image keeps the
            // source's resolution and format with a stride of width*4.
            retImage = new ImageData(width, height, dpiX, dpiY, format, new ImagePalette(), rawPixels, width*4, new IntegerRect(0, 0, width, height), new ImageSizeOptions(true, width, height));
            return retImage;
        }

        /// <summary>
        /// Convert System.Windows.Media.ImageData to System.Drawing.Bitmap, without Alpha channel.
        /// </summary>
        internal static Bitmap GetBitmapFromImageData(ImageData imageData)
        {
            // Uses the 24-bit RGB path, so any transparency in the source is dropped; the caller
            // owns and must dispose the returned Bitmap.
            return GetBitmapFromImageDataInternal(imageData, false);
        }

        /// <summary>
        /// Reads an annotation from XML in the stream and converts it into SNBData; a null or empty
        /// stream, a stream with no annotation, or an unsupported data version all give null.
        /// </summary>
        internal static SNBData GetSNBDataFromMemoryStream(MemoryStream stream)
        {
            SNBData data = null;
            if (stream != null && stream.Length != 0)
            {
                XmlStreamStore xmlStore = new XmlStreamStore(stream);
                Annotation annotation = xmlStore.FindSingleAnnotation("//anc:Annotation");
                if (annotation != null)
                {
                    // data is created before conversion so a partial result can be discarded: the
                    // finally clears it whenever conversion did not finish, and only
                    // NotSupportedException is absorbed, so any other exception still reaches the
                    // caller.
                    bool succeeded = false;
                    data = new SNBData();
                    try
                    {
                        ConvertToSNBDataFromAnnotation(annotation, data);
                        succeeded = true;
                    }
                    catch (NotSupportedException)
                    {
                        succeeded = false; //old annotation data is not supported and cannot be converted.
                    }
                    finally
                    {
                        if (!succeeded) data = null;
                    }
                }
            }
            return data; 
        }

        /// <summary>
        /// Rebuilds the annotation's cargo from data: every existing Resource is removed, then
        /// metadata is added first, followed by ink, text, audio and thumbnail only when present
        /// and non-empty, and the snippet last when it has any field. Nothing happens if any
        /// argument is null.
        /// </summary>
        internal static void ConvertToAnnotationFromSNBData(SNBData data, Annotation annotation, AnnotationStore store)
        {
            if (annotation == null || data == null || store == null)
                return;

            // A fresh document per call matters because CreateMetaDataContent appends its root to
            // the document, and an XmlDocument accepts only one root element.
            XmlDocument xmlDoc = new XmlDocument();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace(SNBConstants.c_schemaPrefix, SNBConstants.c_schemaNamespaceUri);
            nsmgr.AddNamespace(SNBConstants.c_mediaPrefix, SNBConstants.c_mediaNamespaceUri);

            IList cargos = annotation.Cargos;
            cargos.Clear(); // remove all preexisting cargos

            AddCargo(store,xmlDoc,cargos,CreateMetaDataContent(data, xmlDoc));

            XmlNode tempNode, nodeValue;

            // Ink is stored as the string already held in data, placed unchanged as the text of a
            // binary child.
            if (data.Data.Ink != null && data.Data.Ink.Length > 0)
            {
                tempNode = xmlDoc.CreateElement(SNBConstants.c_inkElementName, SNBConstants.c_mediaNamespaceUri);
                nodeValue = tempNode.AppendChild(xmlDoc.CreateElement(SNBConstants.c_binaryElementName, SNBConstants.c_mediaNamespaceUri));
                nodeValue.InnerText = data.Data.Ink;

                AddCargo(store, xmlDoc, cargos, tempNode);
            }

            // Assigning InnerXml parses the XAML as markup, so it becomes child elements rather
            // than escaped text; markup that is not well-formed makes this assignment throw.
            if (data.Data.Text != null && data.Data.Text.Xaml.Length > 0)
            {
                tempNode = xmlDoc.CreateElement(SNBConstants.c_textElementName, SNBConstants.c_mediaNamespaceUri);
                nodeValue = tempNode.AppendChild(xmlDoc.CreateElement(SNBConstants.c_xamlElementName, SNBConstants.c_mediaNamespaceUri));
                nodeValue.InnerXml = data.Data.Text.Xaml;

                AddCargo(store, xmlDoc, cargos, tempNode);
            }

            // Audio is read from the start of the stream and stored as base64; a read failure
            // yields an empty element rather than an exception.
            if (data.Data.Audio != null && data.Data.Audio.Length > 0)
            {
                tempNode = xmlDoc.CreateElement(SNBConstants.c_audioElementName, SNBConstants.c_mediaNamespaceUri);
                nodeValue = tempNode.AppendChild(xmlDoc.CreateElement(SNBConstants.c_binaryElementName, SNBConstants.c_mediaNamespaceUri));
                nodeValue.InnerText = ConvertStreamToBase64String(data.Data.Audio);

                AddCargo(store, xmlDoc, cargos, tempNode);
            }

            // The thumbnail is encoded as JPEG, while the snippet image uses PNG;
            // GetAnnotationContent skips thumbnail cargo, so it is only ever written here.
            if (data.MetaData.Thumbnail != null)
            {
                tempNode = xmlDoc.CreateElement(SNBConstants.c_thumbnailElementName, SNBConstants.c_mediaNamespaceUri);
                nodeValue = tempNode.AppendChild(xmlDoc.CreateElement(SNBConstants.c_binaryElementName, SNBConstants.c_mediaNamespaceUri));
                nodeValue.InnerText = ConvertImageDataToBase64String(data.MetaData.Thumbnail, new ImageEncoderJpeg());
                
                AddCargo(store, xmlDoc, cargos, tempNode);
            }

            // Placed last; CreateSnippetContent returns null when no snippet field is set, and
            // AddCargo then adds nothing.
            AddCargo(store,xmlDoc,cargos,CreateSnippetContent(data,xmlDoc));
        }

        /// <summary>
        /// Wraps content in one new Resource from the store: a list contributes each item to that
        /// same Resource, a single object is added alone, and null adds no Resource at all.
        /// </summary>
        private static void AddCargo(AnnotationStore store, XmlDocument xmlDoc, IList cargos, object content)
        {
            if (content != null)
            {
                Resource res = store.CreateResource();

                if (content is IList)
                {
                    IList cargoList = (IList)content;
                    for (int i=0;i<cargoList.Count;i++)
                    {
                        res.Contents.Add(cargoList[i]);
                    }
                }
                else
                {
                    res.Contents.Add(content);
                }
                cargos.Add(res);
            }
        }

        /// <summary>
        /// The version check runs before any content is copied, so an annotation without an
        /// accepted metadata element fails with NotSupportedException and data receives none of its
        /// content.
        /// </summary>
        internal static void ConvertToSNBDataFromAnnotation(Annotation annotation, SNBData data)
        {
            if (annotation == null || data == null)
                return;

            XmlDocument xmlDoc = new XmlDocument();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace(SNBConstants.c_schemaPrefix, SNBConstants.c_schemaNamespaceUri);
            nsmgr.AddNamespace(SNBConstants.c_mediaPrefix, SNBConstants.c_mediaNamespaceUri);
            bool newDataFormat = GetDataVersion(annotation, nsmgr, data);
            if (newDataFormat) 
            {
                GetAnnotationContent(annotation, nsmgr, data);
            }
            else
            {
                throw new NotSupportedException("Cannot open unsupported (old) annotation data format.");
            }
        }

        /// <summary>
        /// Given an identifier and optiona formatting arguments, obtains and formats a localized string.
        /// </summary>
        /// <param name="id">Identifier of the string to retrieve.</param>
        /// <param name="args">Optional formatting arguments to pass to the string.Format method.</param>
        internal static string GetLocString(string id, params object[] args)
        {
            //
            // Get the string.
            //
            string message = _resourceManager.GetString(id);
            // An unknown id falls back to the string named Unavailable and the arguments are
            // ignored; a found string is formatted only when arguments are given, so without them
            // it is returned as-is even if it contains braces.
            if (message == null)
            {
                message = _resourceManager.GetString("Unavailable");
            }
            else if (args.Length > 0)
            {
                message = string.Format(message, args);
            }

            return message;
        }

        /// <summary>
        /// Created when the class is first initialized; GetString looks up strings for the calling
        /// thread's current UI culture.
        /// </summary>
        static ResourceManager _resourceManager = new ResourceManager("StringTable", typeof(SNBInternalHelper).Assembly);

        /// <summary>
        /// Flag values, one bit each, so several formats combine into a single result;
        /// CheckDataFormat sets only Caf, ISF, UnicodeText, Bitmap and DropHandler.
        /// </summary>
        internal enum ClipboardFormats
        {
            None        = 0x0000, // 0000 0000b
            Caf         = 0x0001, // 0000 0001b
            UnicodeText = 0x0002, // 0000 0010b
            Bitmap      = 0x0004, // 0000 0100b
            Html        = 0x0008, // 0000 1000b
            Rtf         = 0x0010, // 0001 0000b
            ISF         = 0x0020, // 0010 0000b
            DropHandler = 0x0040  // 0100 0000b
        }

        //Check available DataFormat and return flags
        internal static ClipboardFormats CheckDataFormat(IDataObject dataObj)
        {
            ClipboardFormats ret = ClipboardFormats.None;
            // The custom format counts only if its payload parses into SNBData, so data in an
            // unsupported version is not reported as Caf.
            if (dataObj.GetDataPresent(ro_CAFDataFormat.Name))
            {
                MemoryStream memStream = (MemoryStream)dataObj.GetData(ro_CAFDataFormat.Name);
                if (SNBInternalHelper.GetSNBDataFromMemoryStream(memStream) != null)
                    ret |= ClipboardFormats.Caf;
            }
            // The remaining checks only test presence; their payloads are not read here.
            if (dataObj.GetDataPresent(StrokeCollection.InkSerializedFormat, true))
            {
                ret |= ClipboardFormats.ISF;
            }
            if (dataObj.GetDataPresent(System.Windows.DataFormats.UnicodeText, true))
            {
                ret |= ClipboardFormats.UnicodeText;
            }
            if (dataObj.GetDataPresent(System.Windows.DataFormats.Bitmap, true))
            {
                ret |= ClipboardFormats.Bitmap;
            }
            if (dataObj.GetDataPresent(ro_DropHandlerFormat.Name))
            {
                ret |= ClipboardFormats.DropHandler;
            }
            return ret;         
        }

        /// <summary>
        /// DataFormats.GetFormat looks up the named format and registers it if it is new, so each
        /// field holds a stable id and name for the process.
        /// </summary>
        internal static readonly DataFormats.Format ro_CAFDataFormat = 
                DataFormats.GetFormat(SNBConstants.ro_CAFDataFormatName);

        internal static readonly DataFormats.Format ro_DropHandlerFormat = 
                DataFormats.GetFormat(SNBConstants.ro_DropHandlerFormatName);

        //--------------------------------------------------
        // CARGO
        //--------------------------------------------------

        /// <summary>
        /// Serialize meta-data into a XmlNode
        /// </summary>
        private static XmlNode CreateMetaDataContent(SNBData data, XmlDocument xmlDoc)
        {
            // The metadata element becomes the document's root element, which is why
            // ConvertToAnnotationFromSNBData needs a new document each time; the version
            // attributes written here are what GetDataVersion checks when reading.
            XmlNode nodeRoot = xmlDoc.AppendChild(xmlDoc.CreateElement(SNBConstants.c_metaDataElementName, SNBConstants.c_schemaNamespaceUri));
            ((XmlElement)nodeRoot).SetAttribute(SNBConstants.c_majorVerAttributeName, data.Version.Major.ToString(CultureInfo.InvariantCulture));
            ((XmlElement)nodeRoot).SetAttribute(SNBConstants.c_minorVerAttributeName, data.Version.Minor.ToString(CultureInfo.InvariantCulture));
            
            XmlNode tempNode, structPoint;
            
            // Optional fields are written only when set, so a missing CreateTime, Position or Size
            // element reads back as null in GetMetaDataContent.
            if(data.MetaData.CreationTimeUtc != null)
            {
                tempNode = nodeRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_createTimeElementName, SNBConstants.c_schemaNamespaceUri));
                tempNode.InnerText = XmlConvert.ToString((DateTime)data.MetaData.CreationTimeUtc);
            }

            if (data.MetaData.Position != null)
            {
                // Top holds Y and Left holds X; GetMetaDataContent rebuilds the Point from Left
                // then Top.
                structPoint  = nodeRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_positionElementName, SNBConstants.c_schemaNamespaceUri));
                Point p = (Point)data.MetaData.Position;
                tempNode = structPoint.AppendChild(xmlDoc.CreateElement(SNBConstants.c_topElementName, SNBConstants.c_schemaNamespaceUri));
                tempNode.InnerText = p.Y.ToString(CultureInfo.InvariantCulture);
                tempNode = structPoint.AppendChild(xmlDoc.CreateElement(SNBConstants.c_leftElementName, SNBConstants.c_schemaNamespaceUri));
                tempNode.InnerText = p.X.ToString(CultureInfo.InvariantCulture);
            }
            
            if (data.MetaData.Size != null)
            {
                structPoint = nodeRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_sizeElementName, SNBConstants.c_schemaNamespaceUri));
                Size s = (Size)data.MetaData.Size;
                tempNode = structPoint.AppendChild(xmlDoc.CreateElement(SNBConstants.c_widthElementName, SNBConstants.c_schemaNamespaceUri));
                tempNode.InnerText = s.Width.ToString(CultureInfo.InvariantCulture);
                tempNode = structPoint.AppendChild(xmlDoc.CreateElement(SNBConstants.c_heightElementName, SNBConstants.c_schemaNamespaceUri));
                tempNode.InnerText = s.Height.ToString(CultureInfo.InvariantCulture);
            }
            
            if (data.MetaData.Caption != null && data.MetaData.Caption.Length > 0)
            {
                tempNode = nodeRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_captionElementName, SNBConstants.c_schemaNamespaceUri));
                tempNode.InnerText = data.MetaData.Caption;
            }
            
            // Iconized and Color are always written; a bool formats as True or False, which
            // Convert.ToBoolean reads back.
            tempNode = nodeRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_iconedElementName, SNBConstants.c_schemaNamespaceUri));
            tempNode.InnerText = data.MetaData.Iconized.ToString(CultureInfo.InvariantCulture);

            tempNode = nodeRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_colorElementName, SNBConstants.c_schemaNamespaceUri));
            ColorConverter conv = new ColorConverter();
            // Color is written with ColorConverter and the invariant culture and read back with
            // the same converter, so the text round-trips to the same color.
            tempNode.InnerText = (string)conv.ConvertTo(null, CultureInfo.InvariantCulture,
                                                        data.MetaData.Color,
                                                        typeof(string));

            return nodeRoot;
        }

        /// <summary>
        /// Builds the snippet element without attaching it to the document, adding Image (PNG
        /// base64), Context and ContextUri children only for non-empty values.
        /// </summary>
        private static XmlNode CreateSnippetContent(SNBData data, XmlDocument xmlDoc)
        {
            XmlNode fieldRoot = xmlDoc.CreateElement(SNBConstants.c_snippetElementName, SNBConstants.c_mediaNamespaceUri);
            XmlNode tempNode;
            if (data.Data.Snippet.Image != null)
            {
                tempNode = fieldRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_imageElementName, SNBConstants.c_mediaNamespaceUri));
                tempNode.InnerText = ConvertImageDataToBase64String(data.Data.Snippet.Image, new ImageEncoderPng());
            }
            if (data.Data.Snippet.ContextInfo != null && data.Data.Snippet.ContextInfo.Length > 0)
            {
                tempNode = fieldRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_contextElementName, SNBConstants.c_mediaNamespaceUri));
                tempNode.InnerText = data.Data.Snippet.ContextInfo;
            }
            if (data.Data.Snippet.ContextUri != null && data.Data.Snippet.ContextUri.Length > 0)
            {
                tempNode = fieldRoot.AppendChild(xmlDoc.CreateElement(SNBConstants.c_contextUriElementName, SNBConstants.c_mediaNamespaceUri));
                tempNode.InnerText = data.Data.Snippet.ContextUri;
            }

            // An element with no children means no snippet data, so null is returned and no
            // Resource is created for it.
            if (!fieldRoot.HasChildNodes)
                fieldRoot = null;
            
            return fieldRoot;
        }

        /// <summary>
        /// Returns whether the data being loaded is of a supported file format.
        /// </summary>
        /// <remarks>
        /// An annotation will contain data of the following format:
        /// <Annotation>
        ///     <Resource/> (0..n)
        ///     <Resource>
        ///          <!-- Meta data -->
        ///          <v:MetaData MajorVer="1" MinorVer="1">
        ///     </Resource>
        ///     <Resource/> (0..n)
        /// </Annotation>
        /// </remarks>
        private static bool GetDataVersion(Annotation annotation, XmlNamespaceManager nsmgr, SNBData data)
        {
            // Stays false unless a metadata element with a supported version is found.
            bool isSupportedVersion = false;
            for (int i = 0; i < annotation.Cargos.Count; i++)
            {
                Resource res = annotation.Cargos[i] as Resource;
                // Only a Resource whose sole content is the metadata element is considered;
                // metadata sharing a Resource with other content is not recognized here.
                if (res.Contents.Count == 1) // Meta data should be the sole content of its Resource wrapper
                {
                    XmlNode node = res.Contents[0] as XmlNode; // converted by app caller
                    
                    // node.Name includes any prefix, so the element is recognized only when its
                    // qualified name equals the metadata constant; the namespace is not compared
                    // here.
                    if (node is XmlElement &&
                        node.Name == SNBConstants.c_metaDataElementName)
                    {
                        XmlElement element = node as XmlElement;
                        if (!element.HasAttribute(SNBConstants.c_majorVerAttributeName) ||
                            !element.HasAttribute(SNBConstants.c_minorVerAttributeName))
                        {
                            // Missing version attributes end the search with false.
                            break;
                        }

                        // Verify file version (one file per app per version)
                        int major = Convert.ToInt32(element.GetAttribute(SNBConstants.c_majorVerAttributeName), CultureInfo.InvariantCulture);
                        // Attribute text that is not an integer makes Convert.ToInt32 throw
                        // FormatException, which GetSNBDataFromMemoryStream does not absorb.
                        int minor = Convert.ToInt32(element.GetAttribute(SNBConstants.c_minorVerAttributeName), CultureInfo.InvariantCulture);
                        isSupportedVersion = SNBData.IsVersionSupported(major,minor);

                        // The first metadata element decides the result: an unsupported version
                        // ends the search even if a later cargo holds a supported one.
                        if (!isSupportedVersion)
                        {
                            break;
                        }

                        // The version is copied into data only when supported, so a rejected
                        // annotation leaves data.Version unchanged.
                        data.Version.Major = major;
                        data.Version.Minor = minor;

                        break;
                    }
                }
            }
            
            return isSupportedVersion;
        }

        /// <summary>
        /// Returns the content of an annotation (excluding meta data).
        /// </summary>
        private static void GetAnnotationContent(Annotation annotation, XmlNamespaceManager nsmgr, SNBData data)
        {
            // Every content node of every Resource is examined, so when two cargos carry the same
            // kind of data the later one overwrites the earlier.
            for (int i = 0; i < annotation.Cargos.Count; i++)
            {
                Resource res = annotation.Cargos[i] as Resource;
                for(int j = 0; j < res.Contents.Count; ++j)
                {
                    XmlNode node = res.Contents[j] as XmlNode; // converted by app caller
                    if (node != null)
                    {
                        // Nodes are dispatched by namespace first, then by qualified name; nodes
                        // in other namespaces and contents that are not XML nodes are skipped.
                        if (node.NamespaceURI == SNBConstants.c_schemaNamespaceUri)
                        {
                            switch (node.Name)
                            {
                                case SNBConstants.c_metaDataElementName:
                                    GetMetaDataContent(node, nsmgr, data);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (node.NamespaceURI == SNBConstants.c_mediaNamespaceUri)
                        {
                            switch (node.Name)
                            {
                                case SNBConstants.c_thumbnailElementName:
                                    // early out - we compute this so ignore if anybody sets it
                                    break;
                                case SNBConstants.c_textElementName:
                                    // The child names searched for here and below are literal, so
                                    // they must stay equal to the constants used when writing, and
                                    // the media prefix must match the one registered in nsmgr.
                                    XmlNode textNode = node.SelectSingleNode("media:RichTextBoxXAML", nsmgr);
                                    if (textNode == null) // root is empty for this cargo
                                    {
                                        break;
                                    }
                                    // InnerXml keeps the child markup, mirroring how the text
                                    // cargo was written with InnerXml.
                                    data.Data.Text.Xaml = textNode.InnerXml;
                                    break;
                                case SNBConstants.c_inkElementName:
                                    XmlNode inkNode = node.SelectSingleNode("media:binary", nsmgr);
                                    if (inkNode == null) // root is empty for this cargo
                                    {
                                        break;
                                    }
                                    data.Data.Ink = inkNode.InnerText;
                                    break;
                                case SNBConstants.c_audioElementName:
                                    XmlNode audioNode = node.SelectSingleNode("media:binary", nsmgr);
                                    if (audioNode == null) // root is empty for this cargo
                                    {
                                        break;
                                    }
                                    // Invalid base64 sets Audio to null instead of throwing, since
                                    // ConvertStreamFromBase64String absorbs FormatException.
                                    data.Data.Audio = ConvertStreamFromBase64String(audioNode.InnerText);
                                    break;

                                case SNBConstants.c_snippetElementName:
                                    XmlNode image = node.SelectSingleNode("media:Image", nsmgr);
                                    if (image != null)
                                    {
                                        // Unlike audio, malformed base64 here throws
                                        // FormatException from ConvertImageDataFromBase64String,
                                        // which propagates out of this method.
                                        data.Data.Snippet.Image = ConvertImageDataFromBase64String(image.InnerText);
                                    }
                                    XmlNode context = node.SelectSingleNode("media:Context", nsmgr);
                                    if (context != null)
                                    {
                                        data.Data.Snippet.ContextInfo = context.InnerText;
                                    }
                                    XmlNode contextUri = node.SelectSingleNode("media:ContextUri", nsmgr);
                                    if (contextUri != null)
                                    {
                                        data.Data.Snippet.ContextUri = contextUri.InnerText;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private static void GetMetaDataContent(XmlNode rootNode, XmlNamespaceManager nsmgr, SNBData data)
        {
            // These three are reset first so fields missing from the XML end up null; Iconized,
            // Color and Caption keep their previous values when absent.
            data.MetaData.CreationTimeUtc = null;
            data.MetaData.Position = null;
            data.MetaData.Size = null;

            // DateTime Field
            XmlNode node = rootNode.SelectSingleNode("sb:CreateTime", nsmgr);
            if (node != null)
            {
                // XmlConvert.ToDateTime throws FormatException for text that is not an XML date.
                data.MetaData.CreationTimeUtc = XmlConvert.ToDateTime(node.InnerText);
            }

            // Position Field
            XmlNode nodeTop = rootNode.SelectSingleNode("sb:Position/sb:Top", nsmgr);
            XmlNode nodeLeft = rootNode.SelectSingleNode("sb:Position/sb:Left", nsmgr);
            // Position is set only when both Top and Left exist; values pass through float, so 0.1
            // comes back as about 0.100000001490116.
            if ((nodeTop != null) && (nodeLeft != null))
            {
                float fValueTop = Convert.ToSingle(nodeTop.InnerText, CultureInfo.InvariantCulture);
                float fValueLeft = Convert.ToSingle(nodeLeft.InnerText, CultureInfo.InvariantCulture);
                data.MetaData.Position = new Point(fValueLeft, fValueTop);
            }

            // Size Field
            XmlNode nodeW = rootNode.SelectSingleNode("sb:Size/sb:Width", nsmgr);
            XmlNode nodeH = rootNode.SelectSingleNode("sb:Size/sb:Height", nsmgr);
            // Size needs both Width and Height; like Position, each value is narrowed to float.
            if ((nodeW != null) && (nodeH != null))
            {
                float fValueWidth = Convert.ToSingle(nodeW.InnerText, CultureInfo.InvariantCulture);
                float fValueHeight = Convert.ToSingle(nodeH.InnerText, CultureInfo.InvariantCulture);
                data.MetaData.Size = new Size(fValueWidth, fValueHeight);
            }

            // Minimize State Field
            XmlNode valueNode = rootNode.SelectSingleNode("sb:Iconized", nsmgr);
            if (valueNode != null)
            {
                data.MetaData.Iconized = Convert.ToBoolean(valueNode.InnerText, CultureInfo.InvariantCulture);
            }

            // Color
            XmlNode nodeC = rootNode.SelectSingleNode("sb:Color", nsmgr);
            if (nodeC != null)
            {
                ColorConverter conv = new ColorConverter();
                // Text the converter cannot parse makes ConvertFrom throw.
                data.MetaData.Color = (Color)conv.ConvertFrom(null, CultureInfo.InvariantCulture, nodeC.InnerText);
            }

            // Caption
            XmlNode nodeCaption = rootNode.SelectSingleNode("sb:Caption", nsmgr);
            if (nodeCaption != null)
            {
                data.MetaData.Caption = nodeCaption.InnerText;
            }
        }

        //-------------------------------------------------------------
        // RESOURCE HELPERS
        //-------------------------------------------------------------

        //********************************************************************
        // STREAMS
        //********************************************************************

        //
        //string to binary
        //

        //use this method when converting stream directly into a xml node (not ImageData)
        private static string ConvertStreamToBase64String(Stream stream)
        {
            // A null stream gives an empty string, which produces an empty binary element.
            if (stream == null) return string.Empty;
            string output;
            bool succeeded = true;
            byte[] byteArray = null;
            try
            {
                // Rewinds first so the whole stream is encoded regardless of its current position;
                // a stream that cannot seek raises NotSupportedException and gives an empty
                // string.
                stream.Position = 0;
                byteArray = new byte[stream.Length];
                stream.Read(byteArray, 0, (int)stream.Length);
            }
            catch (Exception e)
            {
                succeeded = false;
                // Only IOException and NotSupportedException are absorbed; other exceptions are
                // rethrown after the finally runs, where succeeded is already false so no null
                // array is encoded.
                if (!(e is IOException) && !(e is NotSupportedException)) throw;
            }
            finally
            {
                output = succeeded ? Convert.ToBase64String(byteArray) : string.Empty;
            }
            return output;
        }

        private static Stream ConvertStreamFromBase64String(string str)
        {
            // Null or empty text gives null, so an empty binary element yields no audio.
            if (str == null || str.Length == 0) return null;

            MemoryStream memoryStream = null;
            bool succeeded = true;
            try
            {
                byte[] byteArray = Convert.FromBase64String(str);
                memoryStream = new MemoryStream(byteArray);
            }
            catch (Exception e)
            {
                succeeded = false;
                // Only malformed base64 is absorbed, giving null; any other exception is rethrown.
                if (!(e is FormatException)) throw;
            }
            finally
            {
                if (!succeeded) memoryStream = null;
            }
            // The returned stream is positioned at 0 over the decoded bytes.
            return memoryStream;
        }

        //
        //ImageData to binary
        //

        private static string ConvertImageDataToBase64String(ImageData imageData, ImageEncoder imageEncoder)
        {
            string output;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                try
                {
                    // The encoder receives one frame; both callers pass a new encoder, so each
                    // output holds only this image.
                    imageEncoder.Add(imageData);
                    imageEncoder.Save(memoryStream); //save to memory stream
                    memoryStream.Close();
                    // ToArray is still readable after Close on a MemoryStream, and returns only the
                    // image's bytes, not the unused end of the internal buffer.
                    output = Convert.ToBase64String(memoryStream.ToArray());
                
                }
                catch (Exception) // may fail to convert image (e.g. which has zero sized width or height)
                {
                    // Any failure gives an empty string, so the written element is present but
                    // empty.
                    output = "";
                }
            }
            return output;
        }

        private static ImageData ConvertImageDataFromBase64String(string text)
        {
            ImageData imageData = null;
            bool succeeded = true;
            // Decoding happens before the try, so malformed base64 throws FormatException to the
            // caller; only a SerializationException from ImageData is turned into null.
            byte[] byteArray = Convert.FromBase64String(text);
            MemoryStream memoryStream = new MemoryStream(byteArray);
            try
            {
                imageData = new ImageData(memoryStream);
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                succeeded = false;
            }
            finally
            {
                // The stream is closed on every path once ImageData construction has been
                // attempted.
                memoryStream.Close();
                if (!succeeded) imageData = null;
            }
            return imageData;
        }

        /// <summary>
        /// Returns a new GDI+ bitmap of the same pixel size holding a copy of imageData's pixels,
        /// or null for null input.
        /// </summary>
        private static Bitmap GetBitmapFromImageDataInternal(ImageData imageData, bool keepTransparency)
        {
            if (imageData == null) 
            {
                return null;
            }

            // All reads of imageData happen while its UI context is held.
            using (imageData.UIContext.Access())
            {
                int width = imageData.PixelWidth;
                int height = imageData.PixelHeight;

            
                //
                //create managed memory Bitmap
                //

                Bitmap bitmap;
                // With keepTransparency the copy uses 32-bit ARGB and keeps alpha, which
                // CombineImages relies on for blending; otherwise it uses 24-bit RGB and the alpha
                // channel is lost.
                if (keepTransparency)
                {
                    bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                    BitmapData rawPixels = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    // Pixels are copied straight into the locked bitmap memory using the bitmap's
                    // own stride, then the lock is released before returning.
                    imageData.Copy(new IntegerRect(0, 0, width, height), System.Windows.Media.PixelFormats.ARGB32, rawPixels.Scan0, rawPixels.Stride, 0);
                    bitmap.UnlockBits(rawPixels);
                }
                else
                {
                    bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    BitmapData rawPixels = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    // GDI+ pads each row to a multiple of four bytes, so passing rawPixels.Stride
                    // rather than width*3 keeps rows aligned; a width of 5 gives 15 bytes of
                    // pixels and a stride of 16.
                    imageData.Copy(new IntegerRect(0, 0, width, height), System.Windows.Media.PixelFormats.RGB24, rawPixels.Scan0, rawPixels.Stride, 0);
                    bitmap.UnlockBits(rawPixels);
                }

                // The caller owns the returned bitmap and must dispose it.
                return bitmap;
            }
        }
    }
}
