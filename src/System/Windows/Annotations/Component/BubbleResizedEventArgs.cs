using System;
using System.Windows.Annotations;

namespace System.Windows.Annotations.Component
{
    /// <summary>
    /// Event handler class for "BubbleResized" event
    /// </summary>
    public delegate void BubbleResizedEventHandler(object sender, BubbleResizedEventArgs e);

    /// <summary>
    /// Creates a new instance of BubbleResizedEventArgs.
    /// Event will travel RoutedEventID.Direct.
    /// Launder the event into the event handler of the delegate.
    /// </summary>
    public class BubbleResizedEventArgs : RoutedEventArgs
    {
        // horizontal change
        private double _cx = 0;

        // vertical change
        private double _cy = 0;

        // Original width
        private double _cx0 = 0;

        // Original height
        private double _cy0 = 0;

        /// <summary>
        /// BubbleResizedEventArgs constructor
        /// to set the RoutedEventID, the original Width and Height,
        /// and the horizontal and vertical change.
        /// </summary>
        /// <param name="de">event ID</param>
        /// <param name="cx0">Original width</param> 
        /// <param name="cy0">Original height</param> 
        /// <param name="cx">horizontal change</param>
        /// <param name="cy">vertical change</param>
        public BubbleResizedEventArgs(RoutedEventID de, double cx0, double cy0, double cx, double cy) : base()
        {
            // The original size and the change are kept apart so a handler can compute the new
            // size, e.g. 306 wide with a change of -20 gives 286.
            SetRoutedEventID(de);
            _cx0 = cx0;
            _cy0 = cy0;
            _cx = cx;
            _cy = cy;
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
            BubbleResizedEventHandler handler = (BubbleResizedEventHandler) genericHandler;
            FrameworkElement target = (FrameworkElement)genericTarget;
            handler(target, this);
        }

        /// <summary>
        /// The returned horizontal change.
        /// </summary>
        public double HorizontalChange
        {
            get
            {
                return this._cx;
            }
        }

        /// <summary>
        /// The returned vertical change.
        /// </summary>
        public double VerticalChange
        {
            get
            {
                return this._cy;
            }
        }

        /// <summary>
        /// The returned original width.
        /// </summary>
        public double OriginalWidth
        {
            get
            {
                return this._cx0;
            }
        }

        /// <summary>
        /// The returned original height.
        /// </summary>
        public double OriginalHeight
        {
            get
            {
                return this._cy0;
            }
        }
    }
}
