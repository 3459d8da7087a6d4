using System.Windows.Annotations;

namespace System.Windows.Annotations.Component
{
    /// <summary>
    /// Event handler class for "BubbleDragged" event
    /// </summary>
    public delegate void BubbleDraggedEventHandler(object sender, BubbleDraggedEventArgs e);
}
