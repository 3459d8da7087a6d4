using System;
using System.Windows;

namespace System.Windows.Annotations.Component
{
    /// <summary>
    /// Event handler class for "BubbleDragged" event
    /// </summary>
    public delegate void BubbleDraggedEventHandler(object sender, BubbleDraggedEventArgs e);

    /// <summary>
    ///     Provide some basic information about state of "BubbleDragged" event.
    ///     Dragging of StickyNote causes BubbleDraggedEvent to be raised with event data of this type.
    /// </summary>
    public class BubbleDraggedEventArgs : RoutedEventArgs
    {
        /// <summary>
        ///     BubbleDraggedEventArgs constructor.
        /// </summary>
        /// <remarks>
        ///     Constructor sets up the RoutedEvent BubbleDragged.
        /// </remarks>
        /// <param name="de">
        ///     The event.
        /// </param>
        /// <param name="cx">
        ///     Horizontal change
        /// </param>
        /// <param name="cy">
        ///     Vertical change
        /// </param>
        public BubbleDraggedEventArgs(RoutedEventID de, double cx, double cy)
        {
            // The routed event id is stored before the deltas. Handlers get both through
            // InvokeEventHandler.
            this.SetRoutedEventID(de);

            _cx = cx;
            _cy = cy;
        }

        /// <summary>
        ///     Delegation typed to BubbleDraggedEventHandler.
        /// </summary>
        /// <remarks>
        ///     Pass it from dispatcher and forward to the right target;
        ///     the right target means where we bubble to, or where we trigger currrent routed event.
        /// </remarks>
        /// <param name="genericHandler">
        ///     The event.
        /// </param>
        /// <param name="genericTarget">
        /// </param>
        protected override void InvokeEventHandler(Delegate genericHandler,object genericTarget)
        {
            // The direct casts throw InvalidCastException if the handler is not a
            // BubbleDraggedEventHandler or the target is not a FrameworkElement.
            BubbleDraggedEventHandler handler = (BubbleDraggedEventHandler) genericHandler;
            FrameworkElement           target  = (FrameworkElement) genericTarget;
            
            handler(target, this);
        }

        /// <summary>
        /// Returns the horizontal distance the bubble was moved.
        /// </summary>
        public double HorizontalChange
        {
            // The value is the distance recorded at construction, not an absolute position.
            get { return _cx; }
        }

        /// <summary>
        /// Returns the vertical distance the bubble was moved.
        /// </summary>
        public double VerticalChange
        {
            get { return _cy; }
        }

        private double _cx;
        private double _cy;
    }
}
