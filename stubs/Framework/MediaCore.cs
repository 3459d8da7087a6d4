// Stand-in for the UI framework API that the sticky-note bubble calls: device discovery, audio
// capture and playback timing. No released framework with this API runs here and there is no sound
// device, so this is a plain replacement written from the component's calls: discovery lists one
// stand-in microphone, the capture engine records silence for as long as it runs, and the playback
// clock keeps real time and plays nothing.
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Types;

namespace System.Discovery
{
    public enum Visibility { All }

    public static class Categories
    {
        public static class Devices
        {
            public const string AVEndpoint = "Devices.AVEndpoint";
        }
    }

    public static class Subcategories
    {
        public static class Devices
        {
            public const string AVDevices = "Devices.AVDevices";
        }
    }

    public sealed class FunctionDiscovery
    {
        public Category GetSubcategory(string category, string subcategory)
        {
            return new Category();
        }
    }

    /// <summary>
    /// The audio devices; the only one is the stand-in microphone.
    /// </summary>
    public sealed class Category
    {
        public FunctionInstanceCollection GetFunctionInstances(bool includeAllSubcategories, Visibility visibility, ref Guid functionClassId)
        {
            FunctionInstanceCollection instances = new FunctionInstanceCollection();
            instances.Add(new FunctionInstance("StandIn.Microphone"));
            return instances;
        }
    }

    public sealed class FunctionInstanceCollection : Collection<FunctionInstance>
    {
    }

    public sealed class FunctionInstance
    {
        internal FunctionInstance(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}

namespace System.Windows.Media.Types
{
    public abstract class MediaType
    {
    }

    public sealed class AudioMediaType : MediaType
    {
        public AudioMediaType(int formatTag, int channels, int samplesPerSecond, int averageBytesPerSecond,
                              int blockAlign, int bitsPerSample, byte[] extraData)
        {
            AverageBytesPerSecond = averageBytesPerSecond;
        }

        public int AverageBytesPerSecond { get; private set; }
    }
}

namespace System.Windows.Media.Core
{
    public delegate void MediaEventHandler(object sender, MediaEventArgs args);

    public class MediaEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A capture device opened for recording.
    /// </summary>
    public sealed class MediaSource
    {
        public MediaSource(System.Discovery.FunctionInstance device)
        {
        }
    }

    public sealed class StreamDescriptor
    {
        public StreamDescriptor(int streamId, MediaType[] mediaTypes)
        {
            MediaTypes = mediaTypes;
        }

        internal MediaType[] MediaTypes { get; private set; }
    }

    public sealed class StreamDescriptorCollection : Collection<StreamDescriptor>
    {
    }

    public sealed class PresentationDescriptor
    {
        public PresentationDescriptor(StreamDescriptorCollection streams)
        {
            Streams = streams;
        }

        internal StreamDescriptorCollection Streams { get; private set; }
    }

    /// <summary>
    /// Where a recording is written. The stand-in's archive is the average byte rate as four bytes,
    /// then the samples.
    /// </summary>
    public sealed class Destination
    {
        public enum ArchiveType { ASF }

        public Destination(Stream stream, PresentationDescriptor presentation, ArchiveType archiveType)
        {
            Stream = stream;
            Presentation = presentation;
        }

        internal Stream Stream { get; private set; }

        internal PresentationDescriptor Presentation { get; private set; }
    }

    /// <summary>
    /// Records from a source into a destination. On stop it writes silence at the audio type's
    /// average byte rate for the time it recorded.
    /// </summary>
    public sealed class MediaEngine
    {
        private readonly Stopwatch _watch = new Stopwatch();
        private Destination _destination;

        public event MediaEventHandler MediaOpened;

        public event MediaEventHandler MediaClosed;

        public event MediaEventHandler MediaStarted;

        /// <summary>
        /// A live source never ends, so this is never raised.
        /// </summary>
        public event MediaEventHandler MediaEnded
        {
            add { }
            remove { }
        }

        public event MediaEventHandler MediaStopped;

        public void Open(MediaSource source, Destination destination, Type[] outputTypes)
        {
            _destination = destination;
            Raise(MediaOpened);
        }

        public void Start()
        {
            _watch.Restart();
            Raise(MediaStarted);
        }

        public void Stop()
        {
            _watch.Stop();
            int byteRate = 0;
            foreach (StreamDescriptor stream in _destination.Presentation.Streams)
            {
                foreach (MediaType type in stream.MediaTypes)
                {
                    if (type is AudioMediaType)
                    {
                        byteRate = ((AudioMediaType)type).AverageBytesPerSecond;
                    }
                }
            }
            BinaryWriter writer = new BinaryWriter(_destination.Stream);
            writer.Write(byteRate);
            writer.Write(new byte[byteRate * _watch.ElapsedMilliseconds / 1000]);
            writer.Flush();
            Raise(MediaStopped);
        }

        public void Close()
        {
            Raise(MediaClosed);
        }

        private void Raise(MediaEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new MediaEventArgs());
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public enum TimeSeekOrigin { BeginTime }

    /// <summary>
    /// A time in milliseconds.
    /// </summary>
    public struct Time
    {
        public static readonly Time Unspecified = new Time(-1);

        private readonly int _milliseconds;

        public Time(int milliseconds)
        {
            _milliseconds = milliseconds;
        }

        public static explicit operator int(Time time)
        {
            return time._milliseconds;
        }
    }

    /// <summary>
    /// Something that plays for its duration; a clock raises its events.
    /// </summary>
    public class Timeline
    {
        public event EventHandler Begun;

        public event EventHandler Ended;

        public event EventHandler Changed;

        public event EventHandler Paused;

        public event EventHandler Seeked;

        internal Time Duration { get; set; }

        internal void RaiseBegun()
        {
            Raise(Begun);
        }

        internal void RaiseEnded()
        {
            Raise(Ended);
        }

        internal void RaiseChanged()
        {
            Raise(Changed);
        }

        internal void RaisePaused()
        {
            Raise(Paused);
        }

        internal void RaiseSeeked()
        {
            Raise(Seeked);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Plays a timeline in real time. While it runs it raises Changed every tick, and Ended when
    /// the duration has passed; its events come inside its UIContext's access.
    /// </summary>
    public sealed class TimelineClock
    {
        private const int c_tickMilliseconds = 50;

        private readonly Timeline _timeline;
        private readonly UIContext _context = UIContext.CurrentContext;
        private readonly Stopwatch _watch = new Stopwatch();
        private readonly Timer _timer;
        private int _startPosition;
        private bool _running;

        private TimelineClock(Timeline timeline)
        {
            _timeline = timeline;
            _timer = new Timer(OnTick);
        }

        public static TimelineClock FromTimeline(Timeline timeline)
        {
            return new TimelineClock(timeline);
        }

        /// <summary>
        /// The played part of the timeline, from 0 to 1.
        /// </summary>
        public double Progress
        {
            get
            {
                double duration = (int)_timeline.Duration;
                return duration <= 0 ? 1 : Math.Max(0, Math.Min(1, Position / duration));
            }
        }

        private long Position
        {
            get { return _startPosition + _watch.ElapsedMilliseconds; }
        }

        /// <summary>
        /// Starts playing from the beginning after delay milliseconds.
        /// </summary>
        public void BeginIn(int delay)
        {
            using (_context.Access())
            {
                _startPosition = -delay;
                _running = true;
                _watch.Restart();
                _timer.Change(c_tickMilliseconds, c_tickMilliseconds);
                _timeline.RaiseBegun();
                _timeline.RaiseChanged();
            }
        }

        /// <summary>
        /// Ends playing; the stand-in ends at once whatever the delay.
        /// </summary>
        public void EndIn(int delay)
        {
            using (_context.Access())
            {
                End();
            }
        }

        public void Pause()
        {
            using (_context.Access())
            {
                _watch.Stop();
                _timeline.RaisePaused();
            }
        }

        public void Resume()
        {
            using (_context.Access())
            {
                _watch.Start();
                _timeline.RaiseChanged();
            }
        }

        public void Seek(int offset, TimeSeekOrigin origin)
        {
            using (_context.Access())
            {
                _startPosition = offset;
                bool playing = _watch.IsRunning;
                _watch.Reset();
                if (playing)
                {
                    _watch.Start();
                }
                _timeline.RaiseSeeked();
                _timeline.RaiseChanged();
            }
        }

        private void OnTick(object state)
        {
            using (_context.Access())
            {
                if (_running && Position >= (int)_timeline.Duration)
                {
                    End();
                }
                else if (_running && _watch.IsRunning)
                {
                    _timeline.RaiseChanged();
                }
            }
        }

        private void End()
        {
            if (_running)
            {
                _running = false;
                _watch.Stop();
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timeline.RaiseChanged();
                _timeline.RaiseEnded();
            }
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Audio read from a file that the stand-in's capture engine wrote: the byte rate as four
    /// bytes, then the samples. Its duration is the samples' length at that byte rate.
    /// </summary>
    public sealed class AudioData : Timeline
    {
        public AudioData(Uri source)
        {
            byte[] bytes = File.ReadAllBytes(source.LocalPath);
            int byteRate = bytes.Length >= 4 ? BitConverter.ToInt32(bytes, 0) : 0;
            if (byteRate <= 0)
            {
                throw new InvalidDataException("The file holds no audio.");
            }
            Duration = new Time((int)((bytes.Length - 4) * 1000L / byteRate));
        }

        public int Volume { get; set; }

        public Time MediaDuration
        {
            get { return Duration; }
        }
    }
}
