// Stand-in for the UI framework API that the sticky-note bubble calls: keyboard navigation, mouse
// state, cursors, ink, an in-process clipboard, and resources. No released framework with this API
// runs here, so this is a plain replacement written from the component's calls; there are no input
// devices, so tests and the example set what a device would report.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Resources;

namespace System.Windows.Input
{
    public enum KeyNavigationMode { Continue, Contained }

    public enum MouseButtonState { Released, Pressed }

    public static class KeyboardNavigation
    {
        public static readonly DependencyProperty TabNavigationProperty = DependencyProperty.Register("TabNavigation", typeof(KeyboardNavigation), KeyNavigationMode.Continue);
    }

    /// <summary>
    /// The state of the mouse buttons; there is no mouse, so whoever plays the user sets it.
    /// </summary>
    public static class Mouse
    {
        public static MouseButtonState LeftButton { get; set; }
    }

    public sealed class Cursor
    {
        public static readonly Cursor Hand = new Cursor();
        public static readonly Cursor SizeNWSE = new Cursor();

        private Cursor()
        {
        }
    }
}

namespace System.Windows.Ink
{
    public sealed class Stroke
    {
        public Stroke(IEnumerable<Point> points)
        {
            Points = new List<Point>(points);
        }

        public IList<Point> Points { get; private set; }
    }

    public sealed class StrokeCollection : Collection<Stroke>
    {
        /// <summary>
        /// The clipboard format of serialized ink.
        /// </summary>
        public const string InkSerializedFormat = "Ink Serialized Format";
    }

    /// <summary>
    /// Strokes of ink. Save writes them in this stand-in's own format: the number of strokes, then
    /// for each stroke its number of points and each point's x and y.
    /// </summary>
    public sealed class Ink
    {
        public Ink()
        {
            Strokes = new StrokeCollection();
        }

        public StrokeCollection Strokes { get; private set; }

        public byte[] Save()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Strokes.Count);
                foreach (Stroke stroke in Strokes)
                {
                    writer.Write(stroke.Points.Count);
                    foreach (Point point in stroke.Points)
                    {
                        writer.Write(point.X);
                        writer.Write(point.Y);
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Adds the strokes that Save wrote.
        /// </summary>
        public void Load(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                for (int strokes = reader.ReadInt32(); strokes > 0; strokes--)
                {
                    Point[] points = new Point[reader.ReadInt32()];
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new Point(reader.ReadDouble(), reader.ReadDouble());
                    }
                    Strokes.Add(new Stroke(points));
                }
            }
        }
    }

    public class HitTestHelper
    {
        /// <summary>
        /// The rectangle around every point of the ink; around no points it is infinite.
        /// </summary>
        public Rect GetBoundingBox(Ink ink)
        {
            Point topLeft = new Point(double.PositiveInfinity, double.PositiveInfinity);
            Point bottomRight = new Point(double.NegativeInfinity, double.NegativeInfinity);
            foreach (Stroke stroke in ink.Strokes)
            {
                foreach (Point point in stroke.Points)
                {
                    topLeft = new Point(Math.Min(topLeft.X, point.X), Math.Min(topLeft.Y, point.Y));
                    bottomRight = new Point(Math.Max(bottomRight.X, point.X), Math.Max(bottomRight.Y, point.Y));
                }
            }
            return new Rect(topLeft, bottomRight);
        }
    }
}

namespace System.Windows
{
    public interface IDataObject
    {
        object GetData(string format);

        bool GetDataPresent(string format);

        bool GetDataPresent(string format, bool autoConvert);

        void SetData(string format, object data);
    }

    /// <summary>
    /// Data in one or more formats, by format name.
    /// </summary>
    public class DataObject : IDataObject
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public object GetData(string format)
        {
            object data;
            return _data.TryGetValue(format, out data) ? data : null;
        }

        public bool GetDataPresent(string format)
        {
            return _data.ContainsKey(format);
        }

        public bool GetDataPresent(string format, bool autoConvert)
        {
            return GetDataPresent(format);
        }

        public void SetData(string format, object data)
        {
            _data[format] = data;
        }
    }

    /// <summary>
    /// A clipboard inside this process.
    /// </summary>
    public static class Clipboard
    {
        private static IDataObject s_dataObject;

        public static void SetDataObject(IDataObject data)
        {
            s_dataObject = data;
        }

        public static IDataObject GetDataObject()
        {
            return s_dataObject;
        }
    }

    public static class DataFormats
    {
        public const string UnicodeText = "UnicodeText";

        /// <summary>
        /// Data in this format is an ImageData.
        /// </summary>
        public const string Bitmap = "Bitmap";

        public static Format GetFormat(string name)
        {
            return new Format(name);
        }

        public sealed class Format
        {
            internal Format(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}

namespace System.Windows.Resources
{
    /// <summary>
    /// Reads the resources of an assembly; here it is a plain ResourceManager.
    /// </summary>
    public class TrustedResourceManager : ResourceManager
    {
        public TrustedResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
        }
    }
}
