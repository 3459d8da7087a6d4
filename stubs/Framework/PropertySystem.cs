// Stand-in for the UI framework API that the sticky-note bubble calls: the property system,
// styles, element factories and triggers. No released framework with this API runs here, so this
// is a plain replacement written from the component's calls; it has no layout engine and draws
// nothing.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows
{
    /// <summary>
    /// Called when a local set or clear changes the effective value of a property.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// Handler of an event that reports a property change.
    /// </summary>
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// The property whose value changed, with its old and new effective values.
    /// </summary>
    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    /// <summary>
    /// What ReadLocalValue returns for a property that has no local value.
    /// </summary>
    public sealed class UnsetValue
    {
        public static readonly UnsetValue Instance = new UnsetValue();

        private UnsetValue()
        {
        }
    }

    /// <summary>
    /// A property that any DependencyObject can hold. AddOwner gives the same property to another
    /// type, so that one value is read and written under every owner's name.
    /// </summary>
    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, object defaultValue, bool inherits, PropertyChangedCallback changed)
        {
            Name = name;
            DefaultValue = defaultValue;
            Inherits = inherits;
            Changed = changed;
        }

        /// <summary>
        /// Registers a property. An inheriting property that an element does not set takes its
        /// value from the element's parent chain.
        /// </summary>
        public static DependencyProperty Register(string name, Type ownerType, object defaultValue,
                                                  bool inherits = false, PropertyChangedCallback changed = null)
        {
            return new DependencyProperty(ownerType.Name + "." + name, defaultValue, inherits, changed);
        }

        /// <summary>
        /// Makes ownerType an owner of this same property.
        /// </summary>
        public DependencyProperty AddOwner(Type ownerType)
        {
            return this;
        }

        public string Name { get; private set; }

        public object DefaultValue { get; private set; }

        public bool Inherits { get; private set; }

        internal PropertyChangedCallback Changed { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The thread an object belongs to. Access() locks the context so that another thread, such as
    /// a media clock's timer, may work on its objects.
    /// </summary>
    public sealed class UIContext
    {
        [ThreadStatic]
        private static UIContext s_current;
        private readonly Thread _thread = Thread.CurrentThread;

        public static UIContext CurrentContext
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new UIContext();
                }
                return s_current;
            }
        }

        public bool IsDispatcherThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        public IDisposable Access()
        {
            Monitor.Enter(this);
            return new AccessScope(this);
        }

        public void VerifyAccess()
        {
            if (!IsDispatcherThread && !Monitor.IsEntered(this))
            {
                throw new InvalidOperationException("The calling thread has no access to this UIContext.");
            }
        }

        private sealed class AccessScope : IDisposable
        {
            private UIContext _context;

            internal AccessScope(UIContext context)
            {
                _context = context;
            }

            public void Dispose()
            {
                if (_context != null)
                {
                    Monitor.Exit(_context);
                    _context = null;
                }
            }
        }
    }

    /// <summary>
    /// An object with property values. A value is looked up in this order: the local value, the
    /// values an element takes from its templated parent, factory and style, the value inherited
    /// from the parent chain (inheriting properties only), and the default.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _localValues = new Dictionary<DependencyProperty, object>();
        private readonly UIContext _context;

        public DependencyObject() : this(null)
        {
        }

        public DependencyObject(UIContext context)
        {
            _context = context ?? UIContext.CurrentContext;
        }

        public UIContext Context
        {
            get { return _context; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_localValues.TryGetValue(dp, out value) || TryGetStyledValue(dp, out value))
            {
                return value;
            }
            if (dp.Inherits && InheritanceParent != null)
            {
                return InheritanceParent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            _localValues[dp] = value;
            OnValueChanged(dp, oldValue);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object oldValue = GetValue(dp);
            if (_localValues.Remove(dp))
            {
                OnValueChanged(dp, oldValue);
            }
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _localValues.TryGetValue(dp, out value) ? value : UnsetValue.Instance;
        }

        /// <summary>
        /// The values between the local value and the inherited one; plain objects have none.
        /// </summary>
        internal virtual bool TryGetStyledValue(DependencyProperty dp, out object value)
        {
            value = null;
            return false;
        }

        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        private void OnValueChanged(DependencyProperty dp, object oldValue)
        {
            object newValue = GetValue(dp);
            if (dp.Changed != null && !Equals(oldValue, newValue))
            {
                dp.Changed(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            }
        }
    }

    /// <summary>
    /// Values, triggers and a visual tree that an element takes from its Style property.
    /// </summary>
    public class Style
    {
        private readonly Dictionary<DependencyProperty, object> _setters = new Dictionary<DependencyProperty, object>();
        private readonly List<Trigger> _visualTriggers = new List<Trigger>();

        public Style(Type targetType)
        {
        }

        public FrameworkElementFactory VisualTree { get; set; }

        public IList<Trigger> VisualTriggers
        {
            get { return _visualTriggers; }
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            _setters[dp] = value;
        }

        /// <summary>
        /// The value of the last active trigger that sets dp on the named element (or on the styled
        /// element itself when targetName is null); else, for the styled element, its setter.
        /// </summary>
        internal bool TryGetValue(DependencyObject styled, string targetName, DependencyProperty dp, out object value)
        {
            for (int i = _visualTriggers.Count - 1; i >= 0; i--)
            {
                if (_visualTriggers[i].TryGetValue(styled, targetName, dp, out value))
                {
                    return true;
                }
            }
            value = null;
            return targetName == null && _setters.TryGetValue(dp, out value);
        }
    }

    /// <summary>
    /// Values that a style applies while its conditions hold on the styled element.
    /// </summary>
    public abstract class Trigger
    {
        private readonly List<Setter> _setters = new List<Setter>();

        public void SetValue(DependencyProperty dp, object value)
        {
            SetValue(null, dp, value);
        }

        /// <summary>
        /// Sets dp on the element of the style's visual tree whose factory has this name.
        /// </summary>
        public void SetValue(string targetName, DependencyProperty dp, object value)
        {
            _setters.Add(new Setter(targetName, dp, value));
        }

        internal abstract bool IsActive(DependencyObject styled);

        internal bool TryGetValue(DependencyObject styled, string targetName, DependencyProperty dp, out object value)
        {
            foreach (Setter setter in _setters)
            {
                if (setter.Property == dp && setter.TargetName == targetName && IsActive(styled))
                {
                    value = setter.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        private sealed class Setter
        {
            internal Setter(string targetName, DependencyProperty property, object value)
            {
                TargetName = targetName;
                Property = property;
                Value = value;
            }

            internal string TargetName { get; private set; }

            internal DependencyProperty Property { get; private set; }

            internal object Value { get; private set; }
        }
    }

    /// <summary>
    /// Active while the styled element's Property equals Value.
    /// </summary>
    public sealed class PropertyTrigger : Trigger
    {
        public DependencyProperty Property { get; set; }

        public object Value { get; set; }

        internal override bool IsActive(DependencyObject styled)
        {
            return Equals(styled.GetValue(Property), Value);
        }
    }

    /// <summary>
    /// One property and value that a MultiPropertyTrigger tests.
    /// </summary>
    public sealed class Condition
    {
        public DependencyProperty Property { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Active while every one of its conditions holds.
    /// </summary>
    public sealed class MultiPropertyTrigger : Trigger
    {
        private readonly List<Condition> _conditions = new List<Condition>();

        public IList<Condition> Conditions
        {
            get { return _conditions; }
        }

        internal override bool IsActive(DependencyObject styled)
        {
            foreach (Condition condition in _conditions)
            {
                if (!Equals(styled.GetValue(condition.Property), condition.Value))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Describes one element of a style's visual tree: its type, name, values, the properties it
    /// reads from its templated parent, and its children.
    /// </summary>
    public class FrameworkElementFactory
    {
        private readonly Type _type;
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, DependencyProperty> _aliases = new Dictionary<DependencyProperty, DependencyProperty>();
        private readonly List<FrameworkElementFactory> _children = new List<FrameworkElementFactory>();

        public FrameworkElementFactory(Type type) : this(type, null)
        {
        }

        public FrameworkElementFactory(Type type, string name)
        {
            _type = type;
            Name = name;
        }

        internal string Name { get; private set; }

        public void SetValue(DependencyProperty dp, object value)
        {
            _values[dp] = value;
        }

        /// <summary>
        /// The element reads dp from the same property of its templated parent.
        /// </summary>
        public void AliasProperty(DependencyProperty dp)
        {
            AliasProperty(dp, dp);
        }

        /// <summary>
        /// The element reads dp from the source property of its templated parent.
        /// </summary>
        public void AliasProperty(DependencyProperty dp, DependencyProperty source)
        {
            _aliases[dp] = source;
        }

        public void AppendChild(FrameworkElementFactory child)
        {
            _children.Add(child);
        }

        internal FrameworkElement CreateElement(FrameworkElement templatedParent)
        {
            FrameworkElement element = (FrameworkElement)Activator.CreateInstance(_type);
            element.SetFactory(this, templatedParent);
            foreach (FrameworkElementFactory child in _children)
            {
                element.VisualChildren.Add(child.CreateElement(templatedParent));
            }
            return element;
        }

        internal bool TryGetValue(FrameworkElement element, DependencyProperty dp, out object value)
        {
            DependencyProperty source;
            if (_values.TryGetValue(dp, out value))
            {
                return true;
            }
            if (_aliases.TryGetValue(dp, out source) && element.TemplatedParent != null)
            {
                value = element.TemplatedParent.GetValue(source);
                return true;
            }
            return false;
        }
    }
}
