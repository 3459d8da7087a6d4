// Stand-in for the UI framework API that the sticky-note bubble calls: the element tree, routed
// events, a plain measure and arrange pass, focus, and the value types of layout. No released
// framework with this API runs here, so this is a plain replacement written from the component's
// calls; it has no real layout engine, input or rendering.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }

    public enum UnitType { Pixel, Percent, Auto }

    public enum HorizontalAlignment { Stretch, Left, Center, Right }

    public enum VerticalAlignment { Stretch, Top, Center, Bottom }

    public enum TextTrimming { None }

    public enum FontSizeType { Absolute }

    public enum RoutingStrategy { Direct, Bubble }

    /// <summary>
    /// A length in pixels, a percentage of the parent, or Auto.
    /// </summary>
    public struct Length
    {
        public Length(double value) : this(value, UnitType.Pixel)
        {
        }

        public Length(double value, UnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; private set; }

        public UnitType UnitType { get; private set; }

        public static implicit operator Length(double value)
        {
            return new Length(value);
        }
    }

    public struct Thickness
    {
        public Thickness(Length uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(Length left, Length top, Length right, Length bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Length Left { get; set; }

        public Length Top { get; set; }

        public Length Right { get; set; }

        public Length Bottom { get; set; }
    }

    public struct FontSize
    {
        public FontSize(double value, FontSizeType type) : this()
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Vector
    {
        public Vector(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// A rectangle given by its top left and bottom right corners. A rectangle around nothing has
    /// infinite left and top and negative infinite right and bottom.
    /// </summary>
    public struct Rect
    {
        public Rect(Point topLeft, Point bottomRight) : this()
        {
            Left = topLeft.X;
            Top = topLeft.Y;
            Right = bottomRight.X;
            Bottom = bottomRight.Y;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Right { get; private set; }

        public double Bottom { get; private set; }
    }

    /// <summary>
    /// Identifies a routed event and the way it travels: to the raising element only (Direct) or
    /// from it up the parent chain (Bubble).
    /// </summary>
    public sealed class RoutedEventID
    {
        public RoutedEventID(string name, RoutingStrategy routingStrategy)
        {
            Name = name;
            RoutingStrategy = routingStrategy;
        }

        public string Name { get; private set; }

        public RoutingStrategy RoutingStrategy { get; private set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
        }

        public RoutedEventArgs(RoutedEventID id)
        {
            RoutedEventID = id;
        }

        public RoutedEventID RoutedEventID { get; private set; }

        /// <summary>
        /// The element that raised the event.
        /// </summary>
        public object Source { get; internal set; }

        protected void SetRoutedEventID(RoutedEventID id)
        {
            RoutedEventID = id;
        }

        /// <summary>
        /// Calls one handler; args of a typed event override this to call their handler type.
        /// </summary>
        protected internal virtual void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((RoutedEventHandler)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// An element: routed events, focus, mouse-over, enabled state, and a plain measure and arrange
    /// pass that sizes each element to its pixel Width and Height, or to its largest child.
    /// </summary>
    public class UIElement : Visual
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(UIElement), Visibility.Visible);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(UIElement), true);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(UIElement), 1.0);
        public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register("IsMouseOver", typeof(UIElement), false, false, OnIsMouseOverChanged);
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.Register("IsFocused", typeof(UIElement), false, false, OnIsFocusedChanged);

        private static UIElement s_focusedElement;
        private readonly Dictionary<RoutedEventID, List<Delegate>> _handlers = new Dictionary<RoutedEventID, List<Delegate>>();

        public UIElement() : this(null)
        {
        }

        public UIElement(UIContext context) : base(context)
        {
        }

        public event DependencyPropertyChangedEventHandler IsFocusedChanged;

        public event DependencyPropertyChangedEventHandler IsMouseOverChanged;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
        }

        public Size DesiredSize { get; internal set; }

        public bool IsMeasureValid { get; internal set; }

        /// <summary>
        /// The size the element was last arranged to.
        /// </summary>
        public Size ComputedSize { get; internal set; }

        public Vector LayoutOffset { get; private set; }

        /// <summary>
        /// What the element drew the last time it was rendered.
        /// </summary>
        public DrawingContext Drawing { get; private set; }

        /// <summary>
        /// Moves keyboard focus here; the element that had it loses it.
        /// </summary>
        public bool Focus()
        {
            UIElement previous = s_focusedElement;
            s_focusedElement = this;
            if (previous != null && previous != this)
            {
                previous.SetValue(IsFocusedProperty, false);
            }
            SetValue(IsFocusedProperty, true);
            return true;
        }

        public void SetLayoutOffset(Vector offset)
        {
            LayoutOffset = offset;
        }

        public void InvalidateMeasure()
        {
            IsMeasureValid = false;
        }

        /// <summary>
        /// Renders the element again, keeping what OnRender draws in Drawing.
        /// </summary>
        public void InvalidateVisual()
        {
            DrawingContext dc = new DrawingContext();
            OnRender(dc);
            Drawing = dc;
        }

        public virtual bool EnsureVisuals()
        {
            return false;
        }

        protected internal virtual void OnRender(DrawingContext dc)
        {
        }

        protected internal virtual Size MeasureCore(Size constraint)
        {
            Length width = (Length)GetValue(FrameworkElement.WidthProperty);
            Length height = (Length)GetValue(FrameworkElement.HeightProperty);
            Size available = new Size(Fit(width, constraint.Width), Fit(height, constraint.Height));
            Size desired = new Size();
            foreach (UIElement child in ChildElements())
            {
                Size childSize = FrameworkElement.MeasureChildHelper(child, available, available);
                desired.Width = Math.Max(desired.Width, childSize.Width);
                desired.Height = Math.Max(desired.Height, childSize.Height);
            }
            return new Size(width.UnitType == UnitType.Pixel ? available.Width : Math.Min(desired.Width, available.Width),
                            height.UnitType == UnitType.Pixel ? available.Height : Math.Min(desired.Height, available.Height));
        }

        protected internal virtual void ArrangeCore(Size arrangeSize)
        {
            foreach (UIElement child in ChildElements())
            {
                FrameworkElement.ArrangeChildHelper(child, child.DesiredSize, arrangeSize);
            }
        }

        public void AddHandler(RoutedEventID id, Delegate handler)
        {
            List<Delegate> handlers;
            if (!_handlers.TryGetValue(id, out handlers))
            {
                handlers = new List<Delegate>();
                _handlers.Add(id, handlers);
            }
            handlers.Add(handler);
        }

        public void RemoveHandler(RoutedEventID id, Delegate handler)
        {
            List<Delegate> handlers;
            if (_handlers.TryGetValue(id, out handlers))
            {
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Calls the handlers of this element, and for a bubbling event those of each parent.
        /// </summary>
        public void RaiseEvent(RoutedEventArgs args)
        {
            if (args.Source == null)
            {
                args.Source = this;
            }
            for (Visual visual = this; visual != null; visual = ((IVisual)visual).Parent)
            {
                UIElement element = visual as UIElement;
                List<Delegate> handlers;
                if (element != null && element._handlers.TryGetValue(args.RoutedEventID, out handlers))
                {
                    foreach (Delegate handler in handlers.ToArray())
                    {
                        args.InvokeEventHandler(handler, element);
                    }
                }
                if (args.RoutedEventID.RoutingStrategy == RoutingStrategy.Direct)
                {
                    break;
                }
            }
        }

        private List<UIElement> ChildElements()
        {
            List<UIElement> children = new List<UIElement>();
            foreach (Visual visual in VisualChildren)
            {
                if (visual is UIElement)
                {
                    children.Add((UIElement)visual);
                }
            }
            return children;
        }

        private static double Fit(Length length, double available)
        {
            return length.UnitType == UnitType.Pixel ? Math.Min(length.Value, available) : available;
        }

        private static void OnIsMouseOverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            if (element.IsMouseOverChanged != null)
            {
                element.IsMouseOverChanged(element, e);
            }
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            if (element.IsFocusedChanged != null)
            {
                element.IsFocusedChanged(element, e);
            }
        }
    }

    /// <summary>
    /// An element with a style. It builds its style's visual tree as its child when its visuals are
    /// ensured, and, when a factory made it, takes values from that factory and from the triggers
    /// of its templated parent's style that name it.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(FrameworkElement), new Length(0, UnitType.Auto));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(FrameworkElement), new Length(0, UnitType.Auto));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(FrameworkElement), new Length(0));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(FrameworkElement), new Length(0));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(FrameworkElement), new Thickness());
        public static readonly DependencyProperty FocusableProperty = DependencyProperty.Register("Focusable", typeof(FrameworkElement), true);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(FrameworkElement), null);
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(FrameworkElement), null);
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(FrameworkElement), null);
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register("ToolTip", typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(FrameworkElement), HorizontalAlignment.Stretch);
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(FrameworkElement), VerticalAlignment.Stretch);

        private FrameworkElementFactory _factory;
        private Style _appliedStyle;
        private FrameworkElement _styleChild;

        public FrameworkElement() : this(null)
        {
        }

        public FrameworkElement(UIContext context) : base(context)
        {
        }

        /// <summary>
        /// The element whose style's visual tree made this element.
        /// </summary>
        internal FrameworkElement TemplatedParent { get; private set; }

        internal void SetFactory(FrameworkElementFactory factory, FrameworkElement templatedParent)
        {
            _factory = factory;
            TemplatedParent = templatedParent;
        }

        internal override bool TryGetStyledValue(DependencyProperty dp, out object value)
        {
            if (TemplatedParent != null && _factory.Name != null)
            {
                Style parentStyle = (Style)TemplatedParent.GetValue(StyleProperty);
                if (parentStyle != null && parentStyle.TryGetValue(TemplatedParent, _factory.Name, dp, out value))
                {
                    return true;
                }
            }
            if (_factory != null && _factory.TryGetValue(this, dp, out value))
            {
                return true;
            }
            Style style = dp == StyleProperty ? null : (Style)GetValue(StyleProperty);
            value = null;
            return style != null && style.TryGetValue(this, null, dp, out value);
        }

        /// <summary>
        /// Builds the visual tree of the current style, replacing the one built for an earlier style.
        /// </summary>
        public override bool EnsureVisuals()
        {
            Style style = (Style)GetValue(StyleProperty);
            if (style == _appliedStyle)
            {
                return false;
            }
            if (_styleChild != null)
            {
                VisualChildren.Remove(_styleChild);
                _styleChild = null;
            }
            _appliedStyle = style;
            if (style != null && style.VisualTree != null)
            {
                _styleChild = style.VisualTree.CreateElement(this);
                VisualChildren.Add(_styleChild);
            }
            return _styleChild != null;
        }

        /// <summary>
        /// Ensures the child's visuals and measures it.
        /// </summary>
        public static Size MeasureChildHelper(UIElement child, Size constraint, Size availableSize)
        {
            child.EnsureVisuals();
            child.DesiredSize = child.MeasureCore(constraint);
            child.IsMeasureValid = true;
            return child.DesiredSize;
        }

        /// <summary>
        /// Arranges the child to the given size and records that size.
        /// </summary>
        public static void ArrangeChildHelper(UIElement child, Size size, Size arrangeSize)
        {
            child.ComputedSize = size;
            child.ArrangeCore(size);
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// A node of the element tree.
    /// </summary>
    public interface IVisual
    {
        Visual Parent { get; }

        VisualCollection Children { get; }
    }

    public class Visual : DependencyObject, IVisual
    {
        private readonly VisualCollection _children;

        public Visual() : this(null)
        {
        }

        public Visual(UIContext context) : base(context)
        {
            _children = new VisualCollection(this);
        }

        Visual IVisual.Parent
        {
            get { return VisualParent; }
        }

        VisualCollection IVisual.Children
        {
            get { return _children; }
        }

        internal Visual VisualParent { get; set; }

        internal VisualCollection VisualChildren
        {
            get { return _children; }
        }

        internal override DependencyObject InheritanceParent
        {
            get { return VisualParent; }
        }
    }

    /// <summary>
    /// The children of a visual; adding a child makes the owner its parent. A slot may hold null.
    /// </summary>
    public sealed class VisualCollection : IEnumerable
    {
        private readonly Visual _owner;
        private readonly List<Visual> _items = new List<Visual>();

        internal VisualCollection(Visual owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public Visual this[int index]
        {
            get { return _items[index]; }
            set
            {
                Detach(_items[index]);
                _items[index] = Attach(value);
            }
        }

        public void Add(Visual visual)
        {
            _items.Add(Attach(visual));
        }

        public void Remove(Visual visual)
        {
            if (_items.Remove(visual))
            {
                Detach(visual);
            }
        }

        public int IndexOf(Visual visual)
        {
            return _items.IndexOf(visual);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        private Visual Attach(Visual visual)
        {
            if (visual != null)
            {
                visual.VisualParent = _owner;
            }
            return visual;
        }

        private static void Detach(Visual visual)
        {
            if (visual != null)
            {
                visual.VisualParent = null;
            }
        }
    }
}
