/*
 * Holds a sticky note's stored data and handles recording and playing back its audio. SNBData
 * gives out its metadata, content and version parts, and each part is created the first time it is
 * read. SNBMediaPlayer copies an audio stream into a temporary file and plays it through a
 * timeline clock, passing that clock's events on to its own subscribers. Start must run before
 * Stop, Pause, Resume or Seek, because Start is where the clock is created. SNBMediaRecorder picks
 * one microphone source per process in its static constructor and records into an in-memory
 * stream. SNBAudioState keeps a stack of play and record states and raises StateChanged on each
 * change.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MS.Internal.Annotations;
using System.Windows.Media.Core;
using System.Windows.Media.Types;
using System.Threading;
using System.Discovery;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Microsoft.Win32;

using System.Windows.Annotations.Storage;

namespace MS.Internal.Annotations.Component
{
    /// <summary>
    /// Each part getter creates its part on first read, so a getter never returns null and callers
    /// change the returned instance in place.
    /// </summary>
    internal class SNBData
    {
        /// <summary>
        /// Both constants are 1. A new SNBVersion starts with them, and IsVersionSupported accepts
        /// only this exact pair.
        /// </summary>
        private const int c_majorVersion30 = 1;
        private const int c_minorVersion30 = 1;

        private SNBMetaData _metaData;
        private SNBContent _data;
        private SNBVersion _version;

        /// <summary>
        /// All three parts stay null until their getter is first called.
        /// </summary>
        internal SNBData()
        {
            _data = null;
            _metaData = null;
            _version = null;
        }

        /// <summary>
        /// Both numbers must match exactly: (1,1) returns true, while (1,2) or (2,1) returns false.
        /// No range of versions is accepted.
        /// </summary>
        internal static bool IsVersionSupported(Int32 majorVer, Int32 minorVer)
        {
            bool retVal = false;
            if ((c_majorVersion30 == majorVer) && (c_minorVersion30 == minorVer))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Repeated reads return the same instance, so values set on it persist in this SNBData.
        /// </summary>
        internal SNBMetaData MetaData
        {
            get
            {
                if (null == _metaData)
                {
                    _metaData = new SNBMetaData();
                }
                return _metaData;
            }
        }

        internal SNBContent Data
        {
            get
            {
                if (null == _data)
                {
                    _data = new SNBContent();
                }
                return _data;
            }
        }

        internal SNBVersion Version
        {
            get
            {
                if (null == _version)
                {
                    _version = new SNBVersion();
                }
                return _version;
            }
        }

        /////////////////////////////////////////////////////////////////////////
        /// Metadata class
        /////////////////////////////////////////////////////////////////////////
        internal class SNBMetaData
        {
            /// <summary>
            /// Position, size and creation time are stored as object, so any value is kept as given
            /// and boxed, with no validation. Each is null until it is set.
            /// </summary>
            private object _topleft;
            private object _size;
            private object _creationTimeUtc;
            private bool _iconized;
            private ImageData _thumbnail;
            private Color _color;
            private string _caption;

            internal object Position
            {
                get { return _topleft; }
                set { _topleft = value; }
            }
            internal object Size
            {
                get { return _size; }
                set { _size = value; }
            }
            internal object CreationTimeUtc
            {
                get { return _creationTimeUtc; }
                set { _creationTimeUtc = value; }
            }
            /// <summary>
            /// The setter only writes when the value differs, which ends in the same state as a
            /// plain assignment.
            /// </summary>
            internal bool Iconized
            {
                get { return _iconized; }
                set
                {
                    if (_iconized != value)
                    {
                        _iconized = value;
                    }
                }
            }
            /// <summary>
            /// When no thumbnail is stored, any value is assigned. Otherwise the value is assigned
            /// only when the stored ImageData's Equals reports a difference, so whether null can
            /// replace a stored thumbnail depends on ImageData.Equals.
            /// </summary>
            internal ImageData Thumbnail
            {
                get { return _thumbnail; }
                set
                {
                    bool fValueChanged = false;

                    if (null != _thumbnail)
                    {
                        if (!_thumbnail.Equals(value))
                        {
                            fValueChanged = true;
                        }
                    }
                    else
                    {
                        fValueChanged = true;
                    }

                    if (fValueChanged)
                    {
                        _thumbnail = value;
                    }
                }
            }
            internal Color Color
            {
                get { return _color; }
                set
                {
                    if (_color != value)
                    {
                        _color = value;
                    }
                }
            }
            /// <summary>
            /// A null assignment is stored as an empty string. Before the first assignment the
            /// field is unset, so the getter returns null.
            /// </summary>
            internal string Caption
            {
                get { return _caption; }
                set
                {
                    if (null == value)
                    {
                        _caption = string.Empty;
                    }
                    else
                    {
                        _caption = value;
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////
        /// Data class
        /////////////////////////////////////////////////////////////////////////
        internal class SNBContent
        {
            private SNBText _textContent;
            private string _inkContent;
            private Stream _audioContent;
            private SnippetData _snippetData;

            /// <summary>
            /// Ink starts as an empty string and Audio as null. Text and Snippet are created on
            /// first read.
            /// </summary>
            internal SNBContent()
            {
                _textContent = null;
                _inkContent = string.Empty;
                _audioContent = null;
                _snippetData = null;
            }

            internal SNBText Text
            {
                get
                {
                    if (null == _textContent)
                    {
                        _textContent = new SNBText();
                    }
                    return _textContent;
                }
            }

            /// <summary>
            /// The string comparison is by value, and null can be assigned.
            /// </summary>
            internal string  Ink
            {
                get { return _inkContent; }
                set
                {
                    if (_inkContent != value)
                    {
                        _inkContent = value;
                    }
                }
            }
            /// <summary>
            /// The content keeps only the stream reference it is given. Any later reads or changes
            /// made through that stream affect what SNBMediaPlayer will copy.
            /// </summary>
            internal Stream Audio
            {
                get { return _audioContent; }
                set
                {
                    if (_audioContent != value)
                    {
                        _audioContent = value;
                    }
                }
            }
            internal SnippetData Snippet
            {
                get
                {
                    if (null == _snippetData)
                    {
                        _snippetData = new SnippetData();
                    }
                    return _snippetData;
                }
            }
            internal class SNBText
            {
                private string _xamlContent;

                internal SNBText()
                {
                    _xamlContent = string.Empty;
                }
                internal string Xaml
                {
                    get { return _xamlContent; }
                    set
                    {
                        if (_xamlContent != value)
                        {
                            _xamlContent = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Pairs a snippet image with two context strings, and both strings start empty rather
            /// than null.
            /// </summary>
            internal class SnippetData
            {
                private ImageData _image;
                private string _context;
                private string _contextUri;

                internal SnippetData()
                {
                    _context = string.Empty;
                    _contextUri = string.Empty;
                    _image = null;
                } 
                /// <summary>
                /// Uses the same rule as Thumbnail: it always assigns when no image is stored, and
                /// otherwise assigns only when the stored image's Equals reports a difference.
                /// </summary>
                internal ImageData Image
                {
                    get { return _image; }
                    set
                    {
                        bool fValueChanged = false;

                        if (null != _image)
                        {
                            if (!_image.Equals(value))
                            {
                                fValueChanged = true;
                            }
                        }
                        else
                        {
                            fValueChanged = true;
                        }

                        if (fValueChanged)
                        {
                            _image = value;
                        }
                    }
                }
                internal string ContextInfo
                {
                    get { return _context; }
                    set { _context = value; }
                }
                internal string ContextUri
                {
                    get { return _contextUri; }
                    set { _contextUri = value; }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////
        /// Version class
        /////////////////////////////////////////////////////////////////////////
        internal class SNBVersion
        {
            /// <summary>
            /// Starts at the supported version, but Major and Minor accept any integer. Values set
            /// afterwards may then fail IsVersionSupported.
            /// </summary>
            private int _majorVerion;
            private int _minorVersion;

            internal SNBVersion()
            {
                _majorVerion = c_majorVersion30;
                _minorVersion = c_minorVersion30;
            }

            internal int Major
            {
                get { return _majorVerion; }
                set { _majorVerion = value; }
            }
            internal int Minor
            {
                get { return _minorVersion; }
                set { _minorVersion = value; }
            }
        }

    }

    // Class to play the audio associated with a note.
    // Generates events corresponding to playback state.
    internal class SNBMediaPlayer : IDisposable
    {
        /// <summary>
        /// _audioData plays the temporary file, and _audioClock is created lazily in Start.
        /// _isSeeking holds back Changed until a Seeked event arrives, and _tempAudioFileName is
        /// the file that Dispose deletes.
        /// </summary>
        private AudioData _audioData;
        private TimelineClock _audioClock;
        private bool _isSeeking;
        private bool _disposed;
        private string _tempAudioFileName;

        // Constructor.
        // Expects the audio data to be marked as "write" only.
        internal SNBMediaPlayer(Stream stream)
        {
            // Assume there was no problem.
            bool fSuccess = true;
            // Both names are set before the try block so the failure branch in finally can test
            // them.
            _tempAudioFileName = null;
            string filepath = null;

            try
            {
                // GetTempFileName creates an empty file with a unique name, and ChangeExtension
                // gives that name a .wma extension for the move below.
                filepath = System.IO.Path.GetTempFileName();

                _tempAudioFileName = System.IO.Path.ChangeExtension(filepath, ".wma");

                // The file is moved rather than a second one created, so only one temporary file
                // exists and Dispose deletes exactly that file; the failure path deletes either name.
                File.Move(filepath, _tempAudioFileName);

                // FileMode.Open is used because the move already created the file. FileShare.None
                // keeps other openers out while the bytes are written.
                using (FileStream fileStream = new FileStream(_tempAudioFileName, System.IO.FileMode.Open,
                                                                               System.IO.FileAccess.Write,
                                                                               FileShare.None))
                {
                    // The buffer is sized to the whole stream, so the full audio is held in memory
                    // once before it is written.
                    byte[] buffer = new byte[stream.Length];
                    // Copy data to audio stream
                    stream.Position = 0;
                    // The position is reset to 0 on the line above so the copy starts at the
                    // beginning of the stream, wherever an earlier reader stopped.
                    stream.Read(buffer, 0, (Int32)stream.Length);
                    fileStream.Write(buffer, 0, (Int32)stream.Length);
                    fileStream.Close();
                }

                // AudioData is created only after the using block has closed the file, and it is
                // the last step in the try block.
                _audioData = new AudioData(new Uri(_tempAudioFileName));
            }
            catch (System.Exception)
            {
                // something went wrong.
                fSuccess = false;
            }
            finally
            {
                // The catch block does not rethrow, so whatever failed, callers see only the
                // ArgumentException thrown below with a localized message.
                if (fSuccess)
                {
                    // Set volume to max
                    _audioData.Volume = 100;
                    // Subscribe to relevant events
                    HookupEvents(true);
                }
                else
                {
                    if (null != _audioData)
                    {
                        // Free up memory for _audioData object
                        _audioData = null;
                    }

                    // Both names are set before the file is moved, so a failure at or after the
                    // move still removes the leftover temporary file before the exception is thrown.
                    if (null != _tempAudioFileName && _tempAudioFileName.Length != 0)
                    {
                        // File.Delete does not throw when the file does not exist, so both names
                        // can be deleted whether or not the move took place.
                        File.Delete(_tempAudioFileName);
                    }
                    if (null != filepath)
                    {
                        File.Delete(filepath);
                    }

                    throw new ArgumentException(SNBInternalHelper.GetLocString("SNBBadAudioData"));
                }
            }
        }

        // Private constructor, so that default constructor can't be called.
        private SNBMediaPlayer()
        {
        }


        #region Public
        // Releases resources.
        public void Dispose()
        {
            // A second call does nothing. Events are unhooked before _audioData is cleared because
            // HookupEvents reads that field. After disposal, Start throws and Duration returns
            // Unspecified.
            if (!_disposed && _audioData != null)
            {
                // Unsubscribe to MediaTimeline events
                HookupEvents(false);

                _audioData = null;
                _audioClock = null;

                // Free memory taken up by temp file
                File.Delete(_tempAudioFileName);

                _disposed = true;
            }
        }
        #endregion

        #region Internal

        // Synchronizes audio with display.
        // Pass an offset to begin playback from a certain offset.
        internal void Start(Time offset)
        {
            // A zero offset plays from the beginning with no seek. Any other value starts the
            // clock and then seeks.
            Int32 offsetValue = (Int32)offset;

            // can't play if we have no audio data!
            if (null == _audioData)
            {
                throw new NullReferenceException(SNBInternalHelper.GetLocString("SNBNullAudioData"));
            }

            // create an audio clock if it hasn't been already
            if (null == _audioClock)
            {
                // The clock is created once and reused by later Start, Stop, Pause, Resume and
                // Seek calls.
                _audioClock = TimelineClock.FromTimeline(_audioData);
            }

            // In seeking state. To insure a changed event is not fired
            // as a result of a seek.
            _isSeeking = (offsetValue != 0);

            // begin playback
            _audioClock.BeginIn(0);

            // seek to position - offset.
            if (offsetValue != 0)
            {
                // With _isSeeking set, Changed is held back until OnSeeked clears the flag.
                Seek(offset);
            }
        }

        // Stops playback.
        internal void Stop()
        {
            // Stop, Pause, Resume and Seek all need the clock that Start creates. Calling them
            // before Start throws a NullReferenceException with a localized message.
            if (null == _audioClock)
            {
                throw new NullReferenceException(SNBInternalHelper.GetLocString("SNBNullAudioClock"));
            }

            _audioClock.EndIn(0);
        }

        // Pauses playback.
        internal void Pause()
        {
            if (null == _audioClock)
            {
                throw new NullReferenceException(SNBInternalHelper.GetLocString("SNBNullAudioClock"));
            }

            _audioClock.Pause();
        }

        // Resumes playback.
        internal void Resume()
        {
            if (null == _audioClock)
            {
                throw new NullReferenceException(SNBInternalHelper.GetLocString("SNBNullAudioClock"));
            }

            _audioClock.Resume();
        }

        // Seeks to a position.
        // Position is an offset in ms from the beginning of the audio stream.
        internal void Seek(Time offset)
        {
            if (null == _audioClock)
            {
                throw new NullReferenceException(SNBInternalHelper.GetLocString("SNBNullAudioClock"));
            }

            // The offset is measured from the begin time, so a value of 3000 moves playback to
            // 3000 from the start whatever the current position is.
            _audioClock.Seek((Int32)offset, TimeSeekOrigin.BeginTime);
        }

        // Returns the length of the audio stream.
        internal Time Duration
        {
            get
            {
                // Returns Unspecified when there is no audio data, such as after Dispose.
                return null != _audioData ? _audioData.MediaDuration : Time.Unspecified;
            }
        }

        // Returns the current position in the audio stream.
        internal Time CurrentTime
        {
            get
            {
                // Progress is multiplied by the duration. For example, a Progress of 0.25 with a
                // Duration of 8000 gives Time(2000). The value is Unspecified until Start creates
                // the clock.
                return (null != _audioClock) ? new Time((Int32)(_audioClock.Progress * (Int32)Duration)) : Time.Unspecified;
            }
        }

        // Fired when playback starts
        internal event EventHandler Started;
        // Fired when display and audio are in sync.
        internal event EventHandler Changed;
        // Fired when playback is stopped by user
        internal event EventHandler Stopped;
        // Fired when playback is paused by user
        internal event EventHandler Paused;
        #endregion

        /// <summary>
        /// Unhooking with new delegate instances works because delegates compare equal when they
        /// have the same target and method. The same five events are added and removed.
        /// </summary>
        private void HookupEvents(bool fHook)
        {
            if (fHook)
            {
                _audioData.Begun += new EventHandler(OnBegun);
                _audioData.Ended += new EventHandler(OnEnded);
                _audioData.Changed += new EventHandler(OnChanged);
                _audioData.Paused += new EventHandler(OnPaused);
                _audioData.Seeked += new EventHandler(OnSeeked);
            }
            else
            {
                _audioData.Begun -= new EventHandler(OnBegun);
                _audioData.Ended -= new EventHandler(OnEnded);
                _audioData.Changed -= new EventHandler(OnChanged);
                _audioData.Paused -= new EventHandler(OnPaused);
                _audioData.Seeked -= new EventHandler(OnSeeked);
            }
        }
        #region EventHandlers

        // Eventhandlers for MediaTimeline events

        private void OnBegun(object sender, EventArgs e)
        {
            // Each handler raises its event with the player as sender, so subscribers never see
            // the AudioData that raised the original event.
            EventArgs args = new EventArgs();

            if (null != Started)
            {
                Started(this, args);
            }
        }

        private void OnEnded(object sender, EventArgs e)
        {
            EventArgs args = new EventArgs();

            if (null != Stopped)
            {
                Stopped(this, args);
            }
        }

        private void OnChanged(object sender, EventArgs e)
        {
            EventArgs args = new EventArgs();

            // Changed is raised only when nobody is seeking. The flag set in Start stops a seek's
            // change from looking like normal playback.
            if (null != Changed && !_isSeeking)
            {
                Changed(this, args);
            }
        }

        private void OnPaused(object sender, EventArgs e)
        {
            EventArgs args = new EventArgs();

            if (null != Paused)
            {
                Paused(this, args);
            }
        }

        private void OnSeeked(object sender, EventArgs e)
        {
            // Clearing the flag lets later Changed events through again.
            _isSeeking = false;
        }

        #endregion
    }

    // Class to support recording over a microphone, for attaching to
    // sticky notes.
    internal class SNBMediaRecorder
    {
        /// <summary>
        /// The source is shared by every recorder and chosen once, when the type is first used.
        /// Null means capture is unavailable.
        /// </summary>
        private static readonly MediaSource s_source;
        private Stream _stream;
        private MediaEngine _engine=null;
        private PresentationDescriptor _pd=null;
        /// <summary>
        /// Record waits on this event until OnMediaOpened signals that the engine has opened its
        /// media.
        /// </summary>
        private AutoResetEvent _eve=null;
        private bool _isRecording;

        static SNBMediaRecorder()
        {
            // Enumerate and instantiate a media source.
            // This usually will be a microphone.
            try
            {
                // Any exception during enumeration leaves s_source null, so IsCaptureSupported
                // returns false and the type still initializes.
                FunctionDiscovery fd = new FunctionDiscovery();
                Category cat = fd.GetSubcategory(Categories.Devices.AVEndpoint, Subcategories.Devices.AVDevices);
                
                Guid functionClassId = new Guid("279a808d-aec7-40c8-9c6b-a6b492c78a66");
                FunctionInstanceCollection fic = cat.GetFunctionInstances(true, System.Discovery.Visibility.All, ref functionClassId);
                
                // Flag to tell if a source has been created.
                bool fSuccess = false;
                MediaSource source = null;
                // Check the audio input devices and take the first
                // microphone for which a source can be created.
                foreach (FunctionInstance fi in fic)
                {
                    // Only devices whose Id contains "Microphone" are tried, in enumeration order.
                    // A device whose source fails to create is skipped, and the first success ends
                    // the loop.
                    if (fi.Id.Contains("Microphone"))
                    {
                        try
                        {
                            source = new MediaSource(fi);
                        }
                        catch (Exception)
                        {
                            // could not create a source for this device.
                            source = null;
                        }
                        finally
                        {
                            // Mark that we've found a source when
                            // we've successfully created a source.
                            if (null != source)
                            {
                                fSuccess = true;
                            }
                        }

                        if (fSuccess)
                        {
                            // We've got what we want.
                            s_source = source;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Something went wrong with the device enumeration.
                s_source = null;
            }
        }

        #region Public
        // Starts recording audio.
        internal void Record()
        {
            // We're calling Record in AudioState::OnChanged, after Push.
            // So, if there is no recording device, should do a Pop.
            if (null == s_source)
            {
                // With no source, nothing is recorded and nothing is raised. Audio still returns
                // whatever stream an earlier recording left, or null.
                return;
            }

            // Initialize recording engine attributes.
            if (null == _engine)
            {
                // Init engine.
                _engine = new MediaEngine();
                // The engine, its handlers, the wait event and the presentation descriptor are
                // built on the first Record and reused on every later one.
                _engine.MediaOpened += new MediaEventHandler(OnMediaOpened);
                _engine.MediaClosed += new MediaEventHandler(OnMediaClosed);
                _engine.MediaStarted += new MediaEventHandler(OnMediaStarted);
                _engine.MediaEnded += new MediaEventHandler(OnMediaEnded);
                _engine.MediaStopped += new MediaEventHandler(OnMediaStopped);
           
                // The event starts unsignaled, so WaitOne blocks until the media-opened handler
                // runs.
                _eve = new AutoResetEvent(false);

                // Set up stream descriptors
                StreamDescriptorCollection sources = new StreamDescriptorCollection();
                byte[] extra = new byte[] {0x00, 0x88, 0x00, 0x00, 0x0f, 0x00, 0xe9, 0x5c, 0x00, 0x00};
                AudioMediaType mt = new AudioMediaType(353, 2, 44100, 16005, 2973, 16, extra);
                // Adds a single stream descriptor with id 1 that carries the one audio media type
                // built above.
                sources.Add(new StreamDescriptor(1, new MediaType[] { mt }));
        
                // Set up presentation descriptor.
                _pd = new PresentationDescriptor(sources);
            }
            else
            {
                // Resetting clears any leftover signal, so WaitOne below waits for this
                // recording's open event.
                _eve.Reset();
            }

            // A new MemoryStream is made for each recording, so a stream already returned by Audio
            // is not written into again.
            _stream = new MemoryStream();
            // Set up output media
            Destination destination = new Destination(_stream, _pd, Destination.ArchiveType.ASF);
            Type[] outputTypes = new Type[1];
            outputTypes[0] = typeof(AudioMediaType);
        
            // The flag is set before Open so Audio returns null for the whole recording, until
            // Stop clears it.
            _isRecording = true;
            // Record stream.
            _engine.Open(s_source, destination, outputTypes);
            // Start is called only after OnMediaOpened signals, because the calling thread blocks
            // here until then.
            _eve.WaitOne();
            _engine.Start();
        }

        // Stops recording audio.
        internal void Stop()
        {
            // Calling Stop before any Record only clears the flag. Clearing the flag is what makes
            // Audio return the recorded stream.
            if (null != _engine)
            {
                _engine.Stop();
                _engine.Close();
            }
            _isRecording = false;
        }
        #endregion

        #region Internal
        // Checks to see whether audio capture is supported.
        internal static bool IsCaptureSupported
        {
            get { return null != s_source; }
        }

        // Returns the recorded audio.
        internal Stream Audio
        {
            get
            {
                // Returns null while recording. After Stop, it returns the stream the engine wrote
                // into.
                return _isRecording ? null : _stream;
            }
        }

        // Event fired on beginning of recording.
        internal event EventHandler Started;

        // Event fired on ending of recording.
        internal event EventHandler Stopped;
        #endregion

        #region EventHandlers
        // event handling members
        private void OnMediaOpened(object sender, MediaEventArgs args)
        {
            // Setting the event releases the thread blocked in Record so the engine can be
            // started.
            _eve.Set();
        }

        /// <summary>
        /// Subscribed so the engine's closed event has a handler, but no action is taken.
        /// </summary>
        private void OnMediaClosed(object sender, MediaEventArgs args)
        {
        }

        private void OnMediaStarted(object sender, MediaEventArgs args)
        {
            EventArgs eventArgs = new EventArgs();

            if (null != Started)
            {
                Started(this, eventArgs);
            }
        }

        private void OnMediaStopped(object sender, MediaEventArgs args)
        {
            EventArgs eventArgs = new EventArgs();

            if (null != Stopped)
            {
                Stopped(this, eventArgs);
            }
        }

        /// <summary>
        /// Like OnMediaClosed, this handler does nothing, and only MediaStopped raises this
        /// recorder's Stopped.
        /// </summary>
        private void OnMediaEnded(object sender, MediaEventArgs args)
        {
        }
        #endregion
    }

    /// <summary>
    /// The top of the stack is the current state, and an empty stack reads as Stop. Pushing and
    /// popping let a state such as Record sit on top of an earlier one, which comes back when it is
    /// popped.
    /// </summary>
    internal class SNBAudioState
    {
        // Enum to keep track of invidual states
        internal enum State : int
        {
            /// <summary>
            /// The explicit values keep each state's integer fixed when it is cast.
            /// </summary>
            Stop = 0,
            Play = 1,
            Record = 2,
            Pause = 3
        }

        // Event notifying state change
        internal event EventHandler StateChanged;
        // Internal data structure to maintain state
        private Stack _stack;

        // Constructor
        internal SNBAudioState()
        {
            _stack = new Stack();
        }

        // Pushes state onto stack
        internal void Push(State state)
        {
            // Every push raises StateChanged, including a push of the state already on top.
            _stack.Push(state);
            FireChanged();
        }

        // Retrieves state and removes from stack
        internal State Pop()
        {
            // Popping an empty stack returns Stop and raises no event. Otherwise the removed state
            // is returned and StateChanged is raised.
            State retVal = State.Stop;
            if (_stack.Count != 0)
            {
                retVal = (State)_stack.Pop();
                FireChanged();
            }

            return retVal;
        }

        // Resets the state of the stack.
        internal void Reset()
        {
            // Clear stack
            _stack.Clear();

            // Push  current state as stop.
            this.Push(State.Stop);
        }

        // Retrieves the state from top of stack, without removing state
        internal State Peek()
        {
            // Peek only reads the top, so it raises no event.
            State retVal = State.Stop;
            if (_stack.Count > 0)
            {
                retVal = (State)_stack.Peek();
            }

            return retVal;
        }

        /// <summary>
        /// The event is raised with this state object as sender and fresh EventArgs, and only when
        /// there are subscribers.
        /// </summary>
        private void FireChanged()
        {
            if (null != StateChanged)
            {
                StateChanged(this, new EventArgs());
            }
        }
    }
}
