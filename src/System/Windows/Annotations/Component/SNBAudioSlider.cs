using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Annotations.Component;

namespace System.Windows.Annotations.Component
{
    /// <summary>
    /// A plain range control for the audio playback position, adding only the two constructors.
    /// </summary>
    internal class SNBAudioSlider : RangeBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SNBAudioSlider() : base() {}
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">UIContext the element will run on</param>
        public SNBAudioSlider(UIContext context) : base(context) {}
    }
}
