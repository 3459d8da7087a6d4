using System;
using System.Windows.Annotations;

namespace System.Windows.Annotations.Component
{
    /// <summary>
    /// Event handler class for "BubbleExpanded" event
    /// </summary>
    public delegate void BubbleExpandedEventHandler(object sender, BubbleExpandedEventArgs e);

    /// <summary>
    /// Creates a new instance of BubbleExpandedEventArgs.
    /// Event will travel RoutedEventID.Direct.
    /// Launder the event into the event handler of the delegate.
    /// </summary>
    public class BubbleExpandedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// BubbleExpandedEventArgs constructor
        /// to set the RoutedEventID explicitly
        /// </summary>
        /// <param name="de">RoutedEventID</param>
        public BubbleExpandedEventArgs(RoutedEventID de) : base()
        {
            SetRoutedEventID(de);
        }
		
		/// <summary>
        /// Launder the event into the event handler of the delegate.
        /// </summary>
        /// <param name="genericHandler">
        /// Given generic event, launder into the event handler type.
        /// </param>
        /// <param name="genericTarget">
        /// Given source target, set into argument "sender" to the event handler.
        /// </param>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            BubbleExpandedEventHandler handler = (BubbleExpandedEventHandler) genericHandler;
            FrameworkElement target = (FrameworkElement)genericTarget;
            handler(target, this);
        }
    }
}
