using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using MS.Internal;
using System.Security;
using MS.Internal.Annotations;
using MS.Internal.Annotations.Component;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Xml;

namespace System.Windows.Annotations.Component
{
    /// <summary>
    /// Event handler class for "BubbleClosed" event
    /// </summary>
    public delegate void BubbleClosedEventHandler(object sender, BubbleClosedEventArgs e);

    /// <summary>
    /// Event handler class for "BubbleDeleted" event
    /// </summary>
    public delegate void BubbleDeletedEventHandler(object sender, BubbleDeletedEventArgs e);

    /// <summary>
    /// A sticky note that shows text, ink and an image in one content area. It can be dragged,
    /// resized, iconized, closed and deleted, records and plays an audio note, copies and pastes
    /// itself as annotation XML, and hands itself to a desktop sticky-note program.
    /// </summary>
    public sealed class StickyNoteBubble : ContentControl
    {
        #region Public Types

        /// <summary>
        /// The parts of the bubble's template, marked on each part with PartProperty.
        /// </summary>
        public enum Part
        {
            Unknown,
            Normal,
            Attach,
            Title,
            Close,
            Clear,
            ToggleAudioUI,
            ToggleInput,
            Resize,
            AudioPanel,
            AudioPlayButton,
            AudioRecordButton,
            Content,
            Icon
        }

        /// <summary>
        /// Whether the note takes typed text or ink.
        /// </summary>
        public enum InputModeType
        {
            Text,
            Ink
        }

        #endregion Public Types

        #region Dependency Properties

        /// <summary>
        /// Marks an element of the template as one of the bubble's parts.
        /// </summary>
        public static readonly DependencyProperty PartProperty =
            DependencyProperty.Register("Part", typeof(StickyNoteBubble), Part.Unknown);

        // The properties below are inherited, so that the template's parts and triggers read the
        // bubble's values.

        /// <summary>
        /// True while a desktop sticky-note program can take the note.
        /// </summary>
        public static readonly DependencyProperty AttachedProperty =
            DependencyProperty.Register("Attached", typeof(StickyNoteBubble), false, true);

        /// <summary>
        /// The audio state (SNBAudioState.State) that the audio buttons show.
        /// </summary>
        public static readonly DependencyProperty AudioStateProperty =
            DependencyProperty.Register("AudioState", typeof(StickyNoteBubble), SNBAudioState.State.Stop, true);

        public static readonly DependencyProperty HasValidAudioDataProperty =
            DependencyProperty.Register("HasValidAudioData", typeof(StickyNoteBubble), false, true);

        public static readonly DependencyProperty IsAudioRecordEnabledProperty =
            DependencyProperty.Register("IsAudioRecordEnabled", typeof(StickyNoteBubble), false, true);

        public static readonly DependencyProperty InputModeProperty =
            DependencyProperty.Register("InputMode", typeof(StickyNoteBubble), InputModeType.Text, true, OnInputModeChanged);

        /// <summary>
        /// The opacity of the bubble while the mouse is not over it.
        /// </summary>
        public static readonly DependencyProperty InactiveOpacityProperty =
            DependencyProperty.Register("InactiveOpacity", typeof(StickyNoteBubble), SNBConstants.c_inactiveOpacity, true);

        public static readonly DependencyProperty AudioUIVisibleProperty =
            DependencyProperty.Register("AudioUIVisible", typeof(StickyNoteBubble), false, true);

        /// <summary>
        /// The played position of the audio note, as the audio panel shows it.
        /// </summary>
        public static readonly DependencyProperty BubbleClipInfoProperty =
            DependencyProperty.Register("BubbleClipInfo", typeof(StickyNoteBubble), string.Empty, true);

        #endregion Dependency Properties

        #region Routed Events

        public static readonly RoutedEventID BubbleDraggedEvent = new RoutedEventID("BubbleDragged", RoutingStrategy.Direct);
        public static readonly RoutedEventID BubbleResizedEvent = new RoutedEventID("BubbleResized", RoutingStrategy.Direct);
        public static readonly RoutedEventID BubbleExpandedEvent = new RoutedEventID("BubbleExpanded", RoutingStrategy.Direct);
        public static readonly RoutedEventID BubbleClosedEvent = new RoutedEventID("BubbleClosed", RoutingStrategy.Direct);
        public static readonly RoutedEventID BubbleDeletedEvent = new RoutedEventID("BubbleDeleted", RoutingStrategy.Direct);

        public event BubbleDraggedEventHandler BubbleDragged
        {
            add { AddHandler(BubbleDraggedEvent, value); }
            remove { RemoveHandler(BubbleDraggedEvent, value); }
        }

        public event BubbleResizedEventHandler BubbleResized
        {
            add { AddHandler(BubbleResizedEvent, value); }
            remove { RemoveHandler(BubbleResizedEvent, value); }
        }

        public event BubbleExpandedEventHandler BubbleExpanded
        {
            add { AddHandler(BubbleExpandedEvent, value); }
            remove { RemoveHandler(BubbleExpandedEvent, value); }
        }

        public event BubbleClosedEventHandler BubbleClosed
        {
            add { AddHandler(BubbleClosedEvent, value); }
            remove { RemoveHandler(BubbleClosedEvent, value); }
        }

        public event BubbleDeletedEventHandler BubbleDeleted
        {
            add { AddHandler(BubbleDeletedEvent, value); }
            remove { RemoveHandler(BubbleDeletedEvent, value); }
        }

        #endregion Routed Events

        #region Constructors

        /// <summary>
        /// Builds the bubble in its default look: the default style and its visual tree, the parts
        /// that SNBUIHelper finds and styles, the normal panel shown without the icon, the detach
        /// button when a desktop sticky-note program is there, the record button when a microphone
        /// is, and the inactive opacity.
        /// </summary>
        public StickyNoteBubble() : base()
        {
            SetValue(StyleProperty, SNBUIHelper.GetDefaultBubbleStyle());
            EnsureVisuals();
            _helper = new SNBUIHelper(this);
            _helper.ExpandBubble(_expanded);

            SetValue(AttachedProperty, SNBCoordinator.IsCoordinatoreAvaliable());
            SetValue(IsAudioRecordEnabledProperty, SNBMediaRecorder.IsCaptureSupported);
            _audioState.StateChanged += new EventHandler(OnAudioStateChanged);
            _audioState.Reset();

            // The parts' clicks and drags bubble up to the bubble, which tells them apart.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(OnClick));
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnDragDelta));
            AddHandler(RangeBase.ValueChangedEvent, new RoutedEventHandler(OnSliderValueChanged));
            IsMouseOverChanged += new DependencyPropertyChangedEventHandler(OnIsMouseOverChanged);

            _helper.ActivateBubble(false);
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// False while the bubble is iconized.
        /// </summary>
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    _helper.ExpandBubble(value);
                    RaiseEvent(new BubbleExpandedEventArgs(BubbleExpandedEvent));
                }
            }
        }

        /// <summary>
        /// While true, neither text nor ink can be entered.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                _helper.SetReadOnly(value);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Puts newMenu in place of the tools menu. Its items whose IDs are BubbleCopy and
        /// BubblePaste copy and paste the note.
        /// </summary>
        public void ReplaceMenu(Menu newMenu)
        {
            _helper.ReplaceMenu(newMenu);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A click on one of the bubble's parts.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement source = e.Source as FrameworkElement;
            string id = source == null ? null : source.GetValue(IDProperty) as string;
            if (id == SNBConstants.ro_miIDs[0])
            {
                CopyToClipboard();
            }
            else if (id == SNBConstants.ro_miIDs[1])
            {
                PasteFromClipboard();
            }

            switch (SNBUIHelper.GetControlPartValue(source))
            {
                case Part.Close:
                    RaiseEvent(new BubbleClosedEventArgs(BubbleClosedEvent));
                    break;
                case Part.Clear:
                    RaiseEvent(new BubbleDeletedEventArgs(BubbleDeletedEvent));
                    break;
                case Part.Attach:
                    SNBCoordinator.CreateNewSticky(GetData());
                    break;
                case Part.ToggleAudioUI:
                    SetValue(AudioUIVisibleProperty, !(bool)GetValue(AudioUIVisibleProperty));
                    break;
                case Part.AudioRecordButton:
                    OnRecordButton();
                    break;
                case Part.AudioPlayButton:
                    OnPlayButton();
                    break;
                case Part.ToggleInput:
                    SetValue(InputModeProperty, (InputModeType)GetValue(InputModeProperty) == InputModeType.Text ? InputModeType.Ink : InputModeType.Text);
                    break;
            }
        }

        /// <summary>
        /// A drag of the title moves the bubble; a drag of the resize grip sizes it.
        /// </summary>
        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e.Source == _helper.TitleThumb)
            {
                RaiseEvent(new BubbleDraggedEventArgs(BubbleDraggedEvent, e.HorizontalChange, e.VerticalChange));
            }
            else if (e.Source == _helper.ResizeThumb)
            {
                RaiseEvent(new BubbleResizedEventArgs(BubbleResizedEvent, LengthValue(WidthProperty), LengthValue(HeightProperty),
                                                      e.HorizontalChange, e.VerticalChange));
            }
        }

        /// <summary>
        /// The bubble is active, at full opacity, while the mouse is over it.
        /// </summary>
        private void OnIsMouseOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _helper.ActivateBubble((bool)e.NewValue);
        }

        /// <summary>
        /// Enables the text box or the ink canvas and gives it the focus; the content area puts it
        /// on top when it is next arranged.
        /// </summary>
        private static void OnInputModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StickyNoteBubble bubble = (StickyNoteBubble)d;
            bubble._helper.SwitchToInkMode((InputModeType)e.NewValue == InputModeType.Ink);
            bubble._helper.FixFocus();
        }

        /// <summary>
        /// AudioStateProperty always follows the top of the audio state. A pushed Record starts the
        /// recorder, and is popped again when there is no device to record from.
        /// </summary>
        private void OnAudioStateChanged(object sender, EventArgs e)
        {
            SetValue(AudioStateProperty, _audioState.Peek());
            if (_audioState.Peek() == SNBAudioState.State.Record)
            {
                _recorder.Record();
                if (!SNBMediaRecorder.IsCaptureSupported)
                {
                    _audioState.Pop();
                }
            }
        }

        /// <summary>
        /// Records when stopped; otherwise stops recording, playing or pausing.
        /// </summary>
        private void OnRecordButton()
        {
            switch (_audioState.Peek())
            {
                case SNBAudioState.State.Stop:
                    _audioState.Push(SNBAudioState.State.Record);
                    break;
                case SNBAudioState.State.Record:
                    _recorder.Stop();
                    SetAudio(_recorder.Audio);
                    _audioState.Pop();
                    break;
                default:
                    _player.Stop();
                    break;
            }
        }

        /// <summary>
        /// Plays the audio note when stopped, pauses it while playing, and resumes it when paused.
        /// </summary>
        private void OnPlayButton()
        {
            switch (_audioState.Peek())
            {
                case SNBAudioState.State.Stop:
                    if (_audio != null)
                    {
                        _player = new SNBMediaPlayer(_audio);
                        _player.Changed += new EventHandler(OnPlayerChanged);
                        _player.Stopped += new EventHandler(OnPlayerStopped);
                        _audioState.Push(SNBAudioState.State.Play);
                        _player.Start(new Time(0));
                    }
                    break;
                case SNBAudioState.State.Play:
                    _player.Pause();
                    _audioState.Push(SNBAudioState.State.Pause);
                    break;
                case SNBAudioState.State.Pause:
                    _player.Resume();
                    _audioState.Pop();
                    break;
            }
        }

        /// <summary>
        /// Shows the played part on the slider and the played time beside it.
        /// </summary>
        private void OnPlayerChanged(object sender, EventArgs e)
        {
            SNBMediaPlayer player = (SNBMediaPlayer)sender;
            int position = (int)player.CurrentTime;
            int duration = (int)player.Duration;
            SNBAudioSilderBorder slider = SNBUIHelper.FindStyleControls(this, typeof(SNBAudioSilderBorder)) as SNBAudioSilderBorder;
            if (slider != null && duration > 0)
            {
                slider.Mercury = (double)position / duration;
            }
            SetValue(BubbleClipInfoProperty, string.Format(CultureInfo.CurrentCulture, "{0}:{1:00}", position / 60000, position / 1000 % 60));
        }

        private void OnPlayerStopped(object sender, EventArgs e)
        {
            _audioState.Reset();
            ((SNBMediaPlayer)sender).Dispose();
            _player = null;
        }

        /// <summary>
        /// Moving the slider seeks to that fraction of the audio note.
        /// </summary>
        private void OnSliderValueChanged(object sender, RoutedEventArgs e)
        {
            if (_player != null)
            {
                double fraction = (double)((FrameworkElement)e.Source).GetValue(RangeBase.ValueProperty);
                _player.Seek(new Time((int)(fraction * (int)_player.Duration)));
            }
        }

        /// <summary>
        /// Puts the note on the clipboard as annotation XML, and its text as text.
        /// </summary>
        private void CopyToClipboard()
        {
            MemoryStream stream = new MemoryStream();
            XmlStreamStore store = new XmlStreamStore(stream);
            Annotation annotation = new Annotation();
            SNBInternalHelper.ConvertToAnnotationFromSNBData(GetData(), annotation, store);
            store.AddAnnotation(annotation);
            store.Flush();

            DataObject dataObject = new DataObject();
            dataObject.SetData(SNBInternalHelper.ro_CAFDataFormat.Name, stream);
            if (_helper.TextControl != null)
            {
                dataObject.SetData(DataFormats.UnicodeText, _helper.TextControl.Text);
            }
            Clipboard.SetDataObject(dataObject);
        }

        /// <summary>
        /// Takes a whole note from the clipboard; else adds its ink, text or bitmap to the note.
        /// </summary>
        private void PasteFromClipboard()
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
            {
                return;
            }

            SNBInternalHelper.ClipboardFormats formats = SNBInternalHelper.CheckDataFormat(dataObject);
            if ((formats & SNBInternalHelper.ClipboardFormats.Caf) != 0)
            {
                ApplyData(SNBInternalHelper.GetSNBDataFromMemoryStream((MemoryStream)dataObject.GetData(SNBInternalHelper.ro_CAFDataFormat.Name)));
            }
            else if ((formats & SNBInternalHelper.ClipboardFormats.ISF) != 0 && _helper.InkCanvas != null)
            {
                _helper.InkCanvas.Ink.Load(((MemoryStream)dataObject.GetData(StrokeCollection.InkSerializedFormat)).ToArray());
            }
            else if ((formats & SNBInternalHelper.ClipboardFormats.UnicodeText) != 0 && _helper.TextControl != null)
            {
                _helper.TextControl.Text += (string)dataObject.GetData(DataFormats.UnicodeText);
            }
            else if ((formats & SNBInternalHelper.ClipboardFormats.Bitmap) != 0 && _helper.ImageElement != null)
            {
                _helper.ImageElement.Source = (ImageData)dataObject.GetData(DataFormats.Bitmap);
            }
        }

        /// <summary>
        /// Gathers the note: text as Xaml, ink as base64, the image, the audio, and the metadata
        /// (position and size where set, creation time, iconized, colour, caption, thumbnail).
        /// </summary>
        private SNBData GetData()
        {
            SNBData data = new SNBData();
            if (_helper.TextControl != null && _helper.TextControl.Text.Length != 0)
            {
                data.Data.Text.Xaml = "<Paragraph>" + SecurityElement.Escape(_helper.TextControl.Text) + "</Paragraph>";
            }
            if (_helper.InkCanvas != null && _helper.InkCanvas.Ink.Strokes.Count != 0)
            {
                data.Data.Ink = Convert.ToBase64String(_helper.InkCanvas.Ink.Save());
            }
            if (_helper.ImageElement != null)
            {
                data.Data.Snippet.Image = _helper.ImageElement.Source;
            }
            data.Data.Audio = _audio;

            if (ReadLocalValue(Canvas.LeftProperty) != UnsetValue.Instance && ReadLocalValue(Canvas.TopProperty) != UnsetValue.Instance)
            {
                data.MetaData.Position = new Point(LengthValue(Canvas.LeftProperty), LengthValue(Canvas.TopProperty));
            }
            if (ReadLocalValue(WidthProperty) != UnsetValue.Instance && ReadLocalValue(HeightProperty) != UnsetValue.Instance)
            {
                data.MetaData.Size = new Size(LengthValue(WidthProperty), LengthValue(HeightProperty));
            }
            data.MetaData.CreationTimeUtc = _creationTimeUtc;
            data.MetaData.Iconized = !_expanded;
            data.MetaData.Color = _color;
            if (_helper.TitleText != null)
            {
                data.MetaData.Caption = (string)_helper.TitleText.GetValue(Controls.Text.TextContentProperty);
            }
            data.MetaData.Thumbnail = _helper.GetBubbleThumbnail();
            return data;
        }

        /// <summary>
        /// Shows a pasted note in this bubble.
        /// </summary>
        private void ApplyData(SNBData data)
        {
            if (_helper.TextControl != null)
            {
                XmlDocumentFragment xaml = new XmlDocument().CreateDocumentFragment();
                xaml.InnerXml = data.Data.Text.Xaml;
                _helper.TextControl.Text = xaml.InnerText;
            }
            if (_helper.InkCanvas != null)
            {
                _helper.InkCanvas.Ink.Strokes.Clear();
                if (data.Data.Ink.Length != 0)
                {
                    _helper.InkCanvas.Ink.Load(Convert.FromBase64String(data.Data.Ink));
                }
            }
            if (_helper.ImageElement != null)
            {
                _helper.ImageElement.Source = data.Data.Snippet.Image;
            }
            SetAudio(data.Data.Audio);

            _color = data.MetaData.Color;
            _helper.ApplyColor(_color);
            if (_helper.TitleText != null)
            {
                _helper.TitleText.SetValue(Controls.Text.TextContentProperty, data.MetaData.Caption);
            }
            if (data.MetaData.Size != null)
            {
                Size size = (Size)data.MetaData.Size;
                SetValue(WidthProperty, new Length(size.Width));
                SetValue(HeightProperty, new Length(size.Height));
            }
            if (data.MetaData.Position != null)
            {
                Point position = (Point)data.MetaData.Position;
                SetValue(Canvas.LeftProperty, new Length(position.X));
                SetValue(Canvas.TopProperty, new Length(position.Y));
            }
            // Iconized last, so that the bubble remembers the pasted size and position.
            Expanded = !data.MetaData.Iconized;
        }

        private double LengthValue(DependencyProperty dp)
        {
            return ((Length)GetValue(dp)).Value;
        }

        private void SetAudio(Stream audio)
        {
            _audio = audio;
            SetValue(HasValidAudioDataProperty, audio != null && audio.Length != 0);
        }

        #endregion Private Methods

        #region Private Fields

        private readonly SNBUIHelper _helper;
        private readonly SNBAudioState _audioState = new SNBAudioState();
        private readonly SNBMediaRecorder _recorder = new SNBMediaRecorder();
        private SNBMediaPlayer _player;
        private Stream _audio;
        private bool _expanded = true;
        private bool _isReadOnly;
        private Color _color = SNBUIHelper.DefaultBackgroundColor;
        private readonly DateTime _creationTimeUtc = DateTime.UtcNow;

        #endregion Private Fields
    }

    /// <summary>
    /// Lays out an optional image, a textbox and an ink canvas in one panel: the image sits at a 12
    /// unit inset with a 24 unit cell, the textbox below it, and the ink canvas is stretched to
    /// cover the whole area so it can overlap the text.
    /// </summary>
    public sealed class StickyNoteBubbleContentArea : Panel
    {
        private TextBox _textbox; //textbox to put text in
        private Size _cachedTextboxSize; // remember last measure size of the textbox
        private Image _image; // image  
        private Size _cachedImageSize; // remember last measure size of the image
        private InkCanvas _inkcanvas; // ink canvas to put ink in
        private Size _cachedInkCanvasSize; // remember last measure size of the inkcanvas
        private bool _controlsCreated; // remember if we've initialized our _textbox and _inkcanvas controls

        /// <summary>
        /// Default Constructor
        /// </summary>
        public StickyNoteBubbleContentArea() : base() {}
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">UIContext the element will run on</param>
        public StickyNoteBubbleContentArea(UIContext context) : base(context) {}

        /// <summary>
        /// The first time it is called, this function finds the textbox, the image
        /// and the inkcanvas among the children
        /// </summary>
        public override bool EnsureVisuals()
        {
            bool result = base.EnsureVisuals();

            // Children are looked up only once; children added or replaced after the first call
            // are not picked up unless _controlsCreated is reset.
            if( !_controlsCreated )
            {
                _textbox = null;
                _image = null;
                _inkcanvas = null;
                // Only the first TextBox, Image and InkCanvas found are kept; further children of
                // the same type are ignored by layout.
                foreach (Media.Visual v in ((IVisual)this).Children)
                {
                    if( _textbox == null && v is TextBox )
                    {
                        _textbox = v as TextBox;
                    }
                    else if(_image == null && v is Image )
                    {
                        _image = v as Image;
                    }
                    else if( _inkcanvas == null && v is InkCanvas)
                    {
                        _inkcanvas = v as InkCanvas; 
                    }    
                }
                _controlsCreated = true;
            }
            return result;
        }

        /// <summary>
        /// This function will calaculate how much area we need to display all content
        /// </summary>
        protected override Size MeasureCore(Size constraint)
        {
            Size infiniteSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            Size ret = constraint; //the returned size of the content area

            // An infinite constraint would make the returned size infinite, so that dimension
            // starts from zero and grows to fit the content instead.
            if (constraint.Height == System.Double.PositiveInfinity)
            {
                ret.Height = 0;
            }
            if (constraint.Width == System.Double.PositiveInfinity)
            {
                ret.Width = 0;
            }

            //remember the size of each item
            _cachedImageSize = new Size();
            _cachedTextboxSize = new Size();
            _cachedInkCanvasSize = new Size();

            //measure image size if we have an image
            if (_image != null)
            {
                _cachedImageSize = MeasureChildHelper(_image, infiniteSize, infiniteSize);
            }

            //measure inkcanvas size if we have inks
            if (_inkcanvas != null && _inkcanvas.Ink != null)
            {
                Rect inkBBox = new HitTestHelper().GetBoundingBox(_inkcanvas.Ink);
                // The ink extent is measured from the origin, so the canvas must reach the far
                // edge of the ink bounding box, e.g. strokes spanning 40..140 wide need a 140 wide
                // canvas.
                _cachedInkCanvasSize = new Size( Math.Max(inkBBox.Left, inkBBox.Right), Math.Max(inkBBox.Top, inkBBox.Bottom));
                // An empty stroke collection can yield an infinite bounding box; it is treated as
                // having no ink.
                if (Double.IsInfinity(_cachedInkCanvasSize.Height))
                    _cachedInkCanvasSize.Height = 0;
                if (Double.IsInfinity(_cachedInkCanvasSize.Width))
                    _cachedInkCanvasSize.Width = 0;
            }

            // The image cell is the image plus 24 (12 on each side), e.g. a 200 wide image needs
            // at least 224.
            if (_cachedImageSize.Width != 0)
            {
                //Adding 24 to the image width to get the size of the cell
                if(ret.Width < (_cachedImageSize.Width + 24))
                {
                    ret.Width = _cachedImageSize.Width + 24;
                }
            }

            //textbox's width cannot be smaller than inkcanvas's width otherwise it is 
            //considered as too small to got the space to render the ink.
            if (_cachedInkCanvasSize.Width != 0)
            {
                if(ret.Width <= _cachedInkCanvasSize.Width)
                    ret.Width = _cachedInkCanvasSize.Width;
            }

            //measure textbox if we have text
            if (_textbox != null)
            {
                Size textBoxConstraint;

                // The textbox gets the width less the 24 units of side padding; the width is
                // raised to 24 first so this never goes negative.
                if (ret.Width != 0)
                {
                    //Taking 24 from ret.Width to get the size the textbox gets.
                    if(ret.Width < 24)
                        ret.Width = 24;

                    textBoxConstraint = new Size(ret.Width - 24, Double.PositiveInfinity);
                }
                else
                {
                    textBoxConstraint = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
                }
                _cachedTextboxSize = MeasureChildHelper( _textbox, textBoxConstraint, textBoxConstraint);
            }

            // With no width from image, ink or constraint, the textbox's own desired width decides
            // the panel width.
            if (ret.Width == 0)
            {
                ret.Width = _cachedTextboxSize.Width;
            }

            //refers the inkcanvas height later
            double heightWithouInk = 0.0;

            if (_cachedTextboxSize.Height != 0)
            {
                heightWithouInk += _cachedTextboxSize.Height;
            }
            if (_cachedImageSize.Height != 0)
            {
                // The image adds its height plus 24 for its top and bottom inset, matching the
                // textbox offset used in ArrangeCore.
                heightWithouInk += (_cachedImageSize.Height + 24);
            }
            if (ret.Height < heightWithouInk)
            {
                ret.Height = heightWithouInk;
            }
            //the inkcanvas could be larger and should overlap on the textbox. At the same time the content area shoud grow also.
            if (ret.Height <= _cachedInkCanvasSize.Height)
            {
                ret.Height = _cachedInkCanvasSize.Height;
            }
            // The textbox is stretched to fill the height left below the image cell, where
            // ArrangeCore places it, so the whole area accepts typing.
            _cachedTextboxSize.Height = ret.Height;

            if (_cachedImageSize.Height != 0)
            {
                _cachedTextboxSize.Height -= (_cachedImageSize.Height + 24);
            }

            //Update the inkcanvas size so that it will cover the whole area
            if (ret.Height > _cachedInkCanvasSize.Height)
            {
                _cachedInkCanvasSize.Height = ret.Height;
            }
            if (ret.Width > _cachedInkCanvasSize.Width)
            {
                _cachedInkCanvasSize.Width = ret.Width;
            }

            return ret;
        }

        /// <summary>
        /// This function will decide how much size should be allocated for every child element.
        /// </summary>
        protected override void ArrangeCore(Size arrangeSize)
        {
           // Draw image.
            if (_image != null)
            {
                ArrangeChildHelper(_image, _cachedImageSize, arrangeSize);
                Vector artTopLeft = new Vector();
                if(_cachedImageSize.Width != 0 && _cachedImageSize.Height != 0)
                {
                    artTopLeft.X = SNBConstants.c_ltrPaddingOfContentArea;
                    artTopLeft.Y = SNBConstants.c_ltrPaddingOfContentArea;
                }

                // A zero-sized image gets no inset so it takes no visible space.
                _image.SetLayoutOffset(artTopLeft);
            }

            //Draw the textbox
            if (_textbox != null)
            {
                ArrangeChildHelper(_textbox, _cachedTextboxSize, arrangeSize);
                Vector textBoxTopLeft = new Vector();
                textBoxTopLeft.X = SNBConstants.c_ltrPaddingOfContentArea;
                if (_cachedImageSize.Height != 0)
                {
                    // Places the textbox below the image cell, the same image height plus 24 that
                    // MeasureCore reserved.
                    textBoxTopLeft.Y = _cachedImageSize.Height + 24;
                }
                _textbox.SetLayoutOffset(textBoxTopLeft);
            }

            //draw inkcanvas
            if (_inkcanvas != null)
            {
                // An ink canvas with a zero dimension is left unarranged.
                if( _cachedInkCanvasSize.Height != 0 && _cachedInkCanvasSize.Width != 0)
                    ArrangeChildHelper( _inkcanvas, _cachedInkCanvasSize, arrangeSize );
            }

            // Input mode is re-applied on every arrange, so a change of InputModeProperty takes
            // effect after the next layout pass.
            bool toInk = ((StickyNoteBubble.InputModeType)GetValue(StickyNoteBubble.InputModeProperty) == StickyNoteBubble.InputModeType.Ink);
            FlipInput(toInk);
        }

        /// <summary>
        /// Z-order decides which child gets input: the last child is on top, so the chosen control
        /// is moved to the end of Children.
        /// </summary>
        private void FlipInput(bool toInk)
        {
            // Both controls must exist; with only one there is nothing to reorder.
            if (_inkcanvas == null || _textbox == null)
                return; // the current input mode is not yet supported

            int inkIndex = Children.IndexOf(_inkcanvas);
            int textBoxIndex = Children.IndexOf(_textbox);

            if (toInk)
            {
                // make sure _inkcanvas is on top
                if (inkIndex < textBoxIndex)
                {
                    // Remove then Add moves the child to the end of the collection, putting it on
                    // top.
                    Children.Remove(_inkcanvas);
                    Children.Add(_inkcanvas);
                }
            }
            else
            {
                // make sure _textbox is on top
                if (textBoxIndex < inkIndex)
                {
                    Children.Remove(_textbox);
                    Children.Add(_textbox);
                }
            }
        }
    }

    /// <summary>
    /// Creates a new instance of BubbleClosedEventArgs.
    /// Event will travel RoutedEventID.Direct.
    /// Launder the event into the event handler of the delegate.
    /// </summary>
    public class BubbleClosedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// BubbleClosedEventArgs constructor
        /// to set the RoutedEventID explicitly
        /// </summary>
        public BubbleClosedEventArgs(RoutedEventID de) : base()
        {
            SetRoutedEventID(de);
        }
        
        /// <summary>
        /// Launder the event into the event handler of the delegate.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            BubbleClosedEventHandler handler = (BubbleClosedEventHandler) genericHandler;
            FrameworkElement target = (FrameworkElement)genericTarget;
            handler(target, this);
        }
    }

    public class BubbleDeletedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// BubbleDeletedEventArgs constructor
        /// to set the RoutedEventID explicitly
        /// </summary>
        public BubbleDeletedEventArgs(RoutedEventID de) : base()
        {
            SetRoutedEventID(de);
        }

        /// <summary>
        /// Launder the event into the event handler of the delegate.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            BubbleDeletedEventHandler handler = (BubbleDeletedEventHandler) genericHandler;
            FrameworkElement target = (FrameworkElement)genericTarget;
            handler(target, this);
        }
    }
}
