// Stand-in for the UI framework API that the sticky-note bubble calls: colours, brushes, drawing,
// transforms and images. No released framework with this API runs here, so this is a plain
// replacement written from the component's calls. Images hold real pixels and are decoded and
// encoded with System.Drawing; a DrawingContext keeps what is drawn on it, and nothing renders.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace System.Windows
{
    /// <summary>
    /// Base of objects that can be made unchangeable to be shared. Nothing here changes a shared
    /// brush or pen, so there is nothing to guard.
    /// </summary>
    public abstract class Changeable
    {
        public void MakeUnchangeable()
        {
        }
    }

    public static class SystemColors
    {
        public static readonly Media.Color Control = Media.Color.FromArgb(0xFF, 0xF0, 0xF0, 0xF0);
        public static readonly Media.Color ControlDarkDark = Media.Color.FromArgb(0xFF, 0x69, 0x69, 0x69);
    }

    public static class SystemBrushes
    {
        public static readonly Media.Brush ControlDark = new Media.SolidColorBrush(Media.Color.FromArgb(0xFF, 0xA0, 0xA0, 0xA0));
    }

    public static class FontStyles
    {
        public static readonly Media.FontStyle Normal = Media.FontStyle.Normal;
    }

    public static class FontWeights
    {
        public static readonly Media.FontWeight Normal = Media.FontWeight.Normal;
    }

    public static class FontStretches
    {
        public static readonly Media.FontStretch Normal = Media.FontStretch.Normal;
    }
}

namespace System.Windows.Media
{
    public enum FontStyle { Normal }

    public enum FontWeight { Normal }

    public enum FontStretch { Normal }

    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color color = new Color();
            color.A = a;
            color.R = r;
            color.G = g;
            color.B = b;
            return color;
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }
    }

    public static class Colors
    {
        public static readonly Color Transparent = Color.FromArgb(0, 0xFF, 0xFF, 0xFF);
        public static readonly Color Black = Color.FromArgb(0xFF, 0, 0, 0);
        public static readonly Color White = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
        public static readonly Color Red = Color.FromArgb(0xFF, 0xFF, 0, 0);
    }

    /// <summary>
    /// Converts a colour to and from text of the form #AARRGGBB.
    /// </summary>
    public class ColorConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Color color = (Color)value;
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = ((string)value).Trim();
            if (text.Length != 9 || text[0] != '#')
            {
                throw new FormatException("A colour is written #AARRGGBB.");
            }
            uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    public abstract class Brush : Changeable
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    public class LinearGradientBrush : Brush
    {
        /// <summary>
        /// The start colour, end colour and angle are dropped, so this brush holds no gradient at
        /// all, unlike the framework's gradient brush, which keeps these values and paints with
        /// them.
        /// </summary>
        public LinearGradientBrush(Color startColor, Color endColor, double angle)
        {
        }
    }

    public class ImageBrush : Brush
    {
        public ImageBrush(ImageData image)
        {
            ImageSource = image;
        }

        public ImageData ImageSource { get; private set; }
    }

    /// <summary>
    /// An image stretched around fixed margins; nothing is rendered, so the margins are not kept.
    /// </summary>
    public class NineGridBrush : ImageBrush
    {
        public NineGridBrush(ImageData image, int leftMargin, int rightMargin, int topMargin, int bottomMargin) : base(image)
        {
        }
    }

    public static class Brushes
    {
        public static readonly Brush Transparent = new SolidColorBrush(Colors.Transparent);
        public static readonly Brush Black = new SolidColorBrush(Colors.Black);
    }

    public class Pen : Changeable
    {
        /// <summary>
        /// The brush and thickness are not kept, so a pen from this stub carries no stroke
        /// settings, unlike the framework's pen, which keeps both and uses them when a geometry is
        /// outlined.
        /// </summary>
        public Pen(Brush brush, double thickness)
        {
        }
    }

    public abstract class Transform
    {
    }

    public class TranslateTransform : Transform
    {
        /// <summary>
        /// Both offsets are dropped, so this transform moves nothing, unlike the framework's
        /// translate transform, which keeps x and y.
        /// </summary>
        public TranslateTransform(double x, double y)
        {
        }
    }

    public class ScaleTransform : Transform
    {
        /// <summary>
        /// Only scaleX is kept and scaleY is dropped, unlike the framework's scale transform, which
        /// keeps both factors.
        /// </summary>
        public ScaleTransform(double scaleX, double scaleY)
        {
            ScaleX = scaleX;
        }

        public double ScaleX { get; private set; }
    }

    public abstract class PathSegment
    {
        protected PathSegment(Point point)
        {
            Point = point;
        }

        public Point Point { get; private set; }
    }

    public class StartSegment : PathSegment
    {
        public StartSegment(Point point, bool isStroked) : base(point)
        {
        }
    }

    public class LineSegment : PathSegment
    {
        public LineSegment(Point point, bool isStroked) : base(point)
        {
        }
    }

    public class PathFigure
    {
        public PathFigure(PathSegment[] segments)
        {
            Segments = segments;
        }

        public PathSegment[] Segments { get; private set; }
    }

    public abstract class Geometry
    {
    }

    public class PathGeometry : Geometry
    {
        public PathGeometry(PathFigure[] figures)
        {
            Figures = figures;
        }

        public PathFigure[] Figures { get; private set; }
    }

    /// <summary>
    /// Keeps each geometry drawn on it.
    /// </summary>
    public class DrawingContext
    {
        private readonly List<Geometry> _drawn = new List<Geometry>();

        public IList<Geometry> Drawn
        {
            get { return _drawn; }
        }

        public void DrawGeometry(Brush brush, Pen pen, Geometry geometry)
        {
            _drawn.Add(geometry);
        }
    }

    /// <summary>
    /// Renders visuals into an image. Nothing is rendered here, so the image is left as it is.
    /// </summary>
    public class ImageVisualManager
    {
        public ImageVisualManager(ImageData image)
        {
        }

        public void Render(Visual visual)
        {
        }
    }

    public sealed class PixelFormat
    {
        internal PixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; private set; }
    }

    /// <summary>
    /// ARGB32 keeps each pixel as the bytes B, G, R, A; RGB24 as B, G, R.
    /// </summary>
    public static class PixelFormats
    {
        public static readonly PixelFormat ARGB32 = new PixelFormat(32);
        public static readonly PixelFormat RGB24 = new PixelFormat(24);
    }

    public sealed class ImagePalette
    {
    }

    public struct IntegerRect
    {
        public IntegerRect(int x, int y, int width, int height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }

    /// <summary>
    /// The pixel size an image is scaled to when resize is set.
    /// </summary>
    public struct ImageSizeOptions
    {
        public ImageSizeOptions(bool resize, int pixelWidth, int pixelHeight) : this()
        {
            Resize = resize;
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        public bool Resize { get; private set; }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }
    }

    /// <summary>
    /// An image with its own pixels, kept as ARGB32. It is decoded from a PNG or JPEG stream, built
    /// from raw pixels, or cropped and scaled from another image.
    /// </summary>
    public class ImageData
    {
        private readonly byte[] _pixels;

        /// <summary>
        /// Decodes a PNG or JPEG stream.
        /// </summary>
        public ImageData(Stream stream)
        {
            using (Bitmap bitmap = new Bitmap(stream))
            {
                PixelWidth = bitmap.Width;
                PixelHeight = bitmap.Height;
                DpiX = bitmap.HorizontalResolution > 0 ? bitmap.HorizontalResolution : 96;
                DpiY = bitmap.VerticalResolution > 0 ? bitmap.VerticalResolution : 96;
                _pixels = new byte[PixelWidth * PixelHeight * 4];
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, PixelWidth, PixelHeight), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int y = 0; y < PixelHeight; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, _pixels, y * PixelWidth * 4, PixelWidth * 4);
                }
                bitmap.UnlockBits(bits);
            }
        }

        /// <summary>
        /// Builds an image from raw pixels of the given format, cropped to sourceRect and scaled as
        /// sizeOptions says.
        /// </summary>
        public ImageData(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat format, ImagePalette palette,
                         byte[] pixels, int stride, IntegerRect sourceRect, ImageSizeOptions sizeOptions)
            : this(ToArgb(pixels, pixelWidth, pixelHeight, format, stride), pixelWidth, dpiX, dpiY, sourceRect, sizeOptions)
        {
        }

        /// <summary>
        /// Builds an image from raw pixels in unmanaged memory; the pixels are always copied.
        /// </summary>
        public ImageData(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat format, ImagePalette palette,
                         IntPtr pixels, int stride, bool copyPixels, IntegerRect sourceRect, ImageSizeOptions sizeOptions)
            : this(ToArgb(Read(pixels, stride * pixelHeight), pixelWidth, pixelHeight, format, stride), pixelWidth, dpiX, dpiY, sourceRect, sizeOptions)
        {
        }

        /// <summary>
        /// Crops sourceRect out of another image and scales it as sizeOptions says; the pixels are
        /// always copied at once.
        /// </summary>
        public ImageData(ImageData source, bool copyPixels, IntegerRect sourceRect, ImageSizeOptions sizeOptions, bool delayCreation)
            : this(source._pixels, source.PixelWidth, source.DpiX, source.DpiY, sourceRect, sizeOptions)
        {
        }

        private ImageData(byte[] argb, int argbWidth, double dpiX, double dpiY, IntegerRect sourceRect, ImageSizeOptions sizeOptions)
        {
            PixelWidth = sizeOptions.Resize ? sizeOptions.PixelWidth : sourceRect.Width;
            PixelHeight = sizeOptions.Resize ? sizeOptions.PixelHeight : sourceRect.Height;
            DpiX = dpiX;
            DpiY = dpiY;
            _pixels = new byte[PixelWidth * PixelHeight * 4];
            for (int y = 0; y < PixelHeight; y++)
            {
                int sourceY = sourceRect.Y + y * sourceRect.Height / PixelHeight;
                for (int x = 0; x < PixelWidth; x++)
                {
                    int sourceX = sourceRect.X + x * sourceRect.Width / PixelWidth;
                    Array.Copy(argb, (sourceY * argbWidth + sourceX) * 4, _pixels, (y * PixelWidth + x) * 4, 4);
                }
            }
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public double DpiX { get; private set; }

        public double DpiY { get; private set; }

        /// <summary>
        /// The width in 1/96 inch units.
        /// </summary>
        public double Width
        {
            get { return PixelWidth * 96.0 / DpiX; }
        }

        public double Height
        {
            get { return PixelHeight * 96.0 / DpiY; }
        }

        public PixelFormat Format
        {
            get { return PixelFormats.ARGB32; }
        }

        public UIContext UIContext
        {
            get { return UIContext.CurrentContext; }
        }

        public ImageData Copy()
        {
            return new ImageData(_pixels, PixelWidth, DpiX, DpiY, new IntegerRect(0, 0, PixelWidth, PixelHeight), new ImageSizeOptions());
        }

        /// <summary>
        /// Copies the pixels of rect into buffer, converted to format, starting at offset.
        /// </summary>
        public void Copy(IntegerRect rect, PixelFormat format, byte[] buffer, int stride, int offset)
        {
            int bytesPerPixel = format.BitsPerPixel / 8;
            for (int y = 0; y < rect.Height; y++)
            {
                for (int x = 0; x < rect.Width; x++)
                {
                    int source = ((rect.Y + y) * PixelWidth + rect.X + x) * 4;
                    Array.Copy(_pixels, source, buffer, offset + y * stride + x * bytesPerPixel, bytesPerPixel);
                }
            }
        }

        public void Copy(IntegerRect rect, PixelFormat format, IntPtr buffer, int stride, int offset)
        {
            byte[] pixels = new byte[stride * rect.Height];
            Copy(rect, format, pixels, stride, 0);
            Marshal.Copy(pixels, 0, buffer + offset, pixels.Length);
        }

        internal Bitmap ToBitmap()
        {
            Bitmap bitmap = new Bitmap(PixelWidth, PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, PixelWidth, PixelHeight), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Copy(new IntegerRect(0, 0, PixelWidth, PixelHeight), PixelFormats.ARGB32, bits.Scan0, bits.Stride, 0);
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        private static byte[] Read(IntPtr pixels, int length)
        {
            byte[] buffer = new byte[length];
            Marshal.Copy(pixels, buffer, 0, length);
            return buffer;
        }

        private static byte[] ToArgb(byte[] pixels, int width, int height, PixelFormat format, int stride)
        {
            int bytesPerPixel = format.BitsPerPixel / 8;
            byte[] argb = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int target = (y * width + x) * 4;
                    Array.Copy(pixels, y * stride + x * bytesPerPixel, argb, target, bytesPerPixel);
                    if (bytesPerPixel == 3)
                    {
                        argb[target + 3] = 0xFF;
                    }
                }
            }
            return argb;
        }
    }

    /// <summary>
    /// Writes the images added to it as one file of its format.
    /// </summary>
    public abstract class ImageEncoder
    {
        private readonly ImageFormat _format;
        private readonly List<ImageData> _images = new List<ImageData>();

        protected ImageEncoder(ImageFormat format)
        {
            _format = format;
        }

        public void Add(ImageData image)
        {
            _images.Add(image);
        }

        public void Save(Stream stream)
        {
            using (Bitmap bitmap = _images[0].ToBitmap())
            {
                bitmap.Save(stream, _format);
            }
        }
    }

    public class ImageEncoderPng : ImageEncoder
    {
        public ImageEncoderPng() : base(ImageFormat.Png)
        {
        }
    }

    public class ImageEncoderJpeg : ImageEncoder
    {
        public ImageEncoderJpeg() : base(ImageFormat.Jpeg)
        {
        }
    }
}
