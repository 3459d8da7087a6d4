// Stand-in for the UI framework API that the sticky-note bubble calls: the controls and panels of
// its template. No released framework with this API runs here, so this is a plain replacement
// written from the component's calls; the controls hold their values and raise their events, and
// nothing is drawn.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Dock { Left, Top, Right, Bottom, Fill }

    public enum MenuItemMode { Item, Seperator }

    public enum ScrollerVisibility { Auto, Visible }

    public enum EditingMode { None, Ink }

    public class Panel : FrameworkElement
    {
        /// <summary>
        /// One Background property, shared with Border and Control.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Panel), null);

        public Panel() : this(null)
        {
        }

        public Panel(UIContext context) : base(context)
        {
        }

        public VisualCollection Children
        {
            get { return VisualChildren; }
        }
    }

    public class DockPanel : Panel
    {
        public static readonly DependencyProperty DockProperty = DependencyProperty.Register("Dock", typeof(DockPanel), Dock.Left);
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(Canvas), new Length(0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(Canvas), new Length(0));
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(Control));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Control), new Thickness());
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Control), null);
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(Control), null);
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(Control), FontStyles.Normal);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(Control), FontWeights.Normal);
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(Control), FontStretches.Normal);
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(Control), int.MaxValue);

        public Control() : this(null)
        {
        }

        public Control(UIContext context) : base(context)
        {
        }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(ContentControl), null);
        public static readonly DependencyProperty ContentStyleProperty = DependencyProperty.Register("ContentStyle", typeof(ContentControl), null);
        public static readonly DependencyProperty ContentStyleSelectorProperty = DependencyProperty.Register("ContentStyleSelector", typeof(ContentControl), null);
    }

    /// <summary>
    /// Shows its content in its content style, whose visual tree it builds when it is measured.
    /// </summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = ContentControl.ContentProperty.AddOwner(typeof(ContentPresenter));
        public static readonly DependencyProperty ContentStyleProperty = ContentControl.ContentStyleProperty.AddOwner(typeof(ContentPresenter));
        public static readonly DependencyProperty ContentStyleSelectorProperty = ContentControl.ContentStyleSelectorProperty.AddOwner(typeof(ContentPresenter));

        private Style _builtContentStyle;
        private FrameworkElement _contentChild;

        protected internal override Size MeasureCore(Size constraint)
        {
            Style contentStyle = (Style)GetValue(ContentStyleProperty);
            if (contentStyle != _builtContentStyle)
            {
                VisualChildren.Remove(_contentChild);
                _contentChild = contentStyle != null && contentStyle.VisualTree != null ? contentStyle.VisualTree.CreateElement(this) : null;
                if (_contentChild != null)
                {
                    VisualChildren.Add(_contentChild);
                }
                _builtContentStyle = contentStyle;
            }
            return base.MeasureCore(constraint);
        }
    }

    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(Border));
        public static readonly DependencyProperty BorderThicknessProperty = Control.BorderThicknessProperty.AddOwner(typeof(Border));
        public static readonly DependencyProperty BorderBrushProperty = Control.BorderBrushProperty.AddOwner(typeof(Border));

        public Border() : this(null)
        {
        }

        public Border(UIContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// Raises Click, a bubbling event, when something raises it on the button.
    /// </summary>
    public class Button : Control
    {
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(Button), false);
        /// <summary>
        /// Click rises only when code raises it, unlike the framework's Button, which raises Click
        /// from mouse and keyboard input.
        /// </summary>
        public static readonly RoutedEventID ClickEvent = new RoutedEventID("Click", RoutingStrategy.Bubble);
    }

    /// <summary>
    /// A menu; its items are its children.
    /// </summary>
    public class Menu : Control
    {
        public VisualCollection Items
        {
            get { return VisualChildren; }
        }
    }

    public class MenuItem : Control
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(MenuItem), null);
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(MenuItem), MenuItemMode.Item);

        /// <summary>
        /// A menu item's click is the same bubbling event as a button's.
        /// </summary>
        public static readonly RoutedEventID ClickEvent = Button.ClickEvent;
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty WrapProperty = DependencyProperty.Register("Wrap", typeof(TextBox), false);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(TextBox), false);
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(TextBox), false);
        private static readonly DependencyProperty s_isTextBoxContentProperty = DependencyProperty.Register("IsTextBoxContent", typeof(TextBox), false);

        public TextBox()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }

        /// <summary>
        /// Marks the element that a factory makes as the editable content of its text box.
        /// </summary>
        public static void SetIsTextBoxContent(FrameworkElementFactory factory, bool value)
        {
            factory.SetValue(s_isTextBoxContentProperty, value);
        }
    }

    public class Text : FrameworkElement
    {
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(Text), TextTrimming.None);
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register("TextContent", typeof(Text), string.Empty);
    }

    /// <summary>
    /// Shows an image; it measures to the image's size.
    /// </summary>
    public class Image : FrameworkElement
    {
        public ImageData Source { get; set; }

        protected internal override Size MeasureCore(Size constraint)
        {
            return Source == null ? new Size() : new Size(Source.Width, Source.Height);
        }
    }

    public class InkCanvas : FrameworkElement
    {
        public InkCanvas()
        {
            Ink = new System.Windows.Ink.Ink();
            EditingMode = EditingMode.Ink;
        }

        public System.Windows.Ink.Ink Ink { get; private set; }

        public EditingMode EditingMode { get; set; }
    }

    /// <summary>
    /// Lets its content take any size, and takes the room it is given.
    /// </summary>
    public class ScrollViewer : FrameworkElement
    {
        public static readonly DependencyProperty ScrollerVisibilityXProperty = DependencyProperty.Register("ScrollerVisibilityX", typeof(ScrollViewer), ScrollerVisibility.Auto);
        public static readonly DependencyProperty ScrollerVisibilityYProperty = DependencyProperty.Register("ScrollerVisibilityY", typeof(ScrollViewer), ScrollerVisibility.Auto);
        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register("OffsetX", typeof(ScrollViewer), 0.0);
        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register("OffsetY", typeof(ScrollViewer), 0.0);

        protected internal override Size MeasureCore(Size constraint)
        {
            Size content = base.MeasureCore(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(double.IsInfinity(constraint.Width) ? content.Width : constraint.Width,
                            double.IsInfinity(constraint.Height) ? content.Height : constraint.Height);
        }
    }

    public class TransformDecorator : FrameworkElement
    {
        public static readonly DependencyProperty AffectsLayoutProperty = DependencyProperty.Register("AffectsLayout", typeof(TransformDecorator), true);
        public static readonly DependencyProperty TransformProperty = DependencyProperty.Register("Transform", typeof(TransformDecorator), null);
    }

    public class HyperLink : FrameworkElement
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(HyperLink), null);
    }
}

namespace System.Windows.Controls.Primitives
{
    public delegate void DragDeltaEventHandler(object sender, DragDeltaEventArgs e);

    /// <summary>
    /// How far a thumb was dragged since the last DragDelta.
    /// </summary>
    public class DragDeltaEventArgs : RoutedEventArgs
    {
        public DragDeltaEventArgs(double horizontalChange, double verticalChange) : base(Thumb.DragDeltaEvent)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }

        protected internal override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((DragDeltaEventHandler)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// Raises DragDelta, a bubbling event, when something drags it.
    /// </summary>
    public class Thumb : Control
    {
        /// <summary>
        /// DragDelta rises only when code raises it, unlike the framework's Thumb, which raises it
        /// while the mouse drags it.
        /// </summary>
        public static readonly RoutedEventID DragDeltaEvent = new RoutedEventID("DragDelta", RoutingStrategy.Bubble);
    }

    /// <summary>
    /// A value in a range; a change of Value raises ValueChanged, a bubbling event.
    /// </summary>
    public class RangeBase : Control
    {
        public static readonly RoutedEventID ValueChangedEvent = new RoutedEventID("ValueChanged", RoutingStrategy.Bubble);
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(RangeBase), 0.0, false, OnValueChanged);

        public RangeBase() : this(null)
        {
        }

        public RangeBase(UIContext context) : base(context)
        {
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeBase)d).RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }
    }
}
