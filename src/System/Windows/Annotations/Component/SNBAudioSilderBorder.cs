/*
 * Draws an audio slider as a rounded track centred vertically in the element, with a white-to-red
 * fill over it whose length follows Mercury, a fraction from 0 to 1. The brushes and pen are built
 * once, frozen and shared by every instance. StickyNoteBubble.OnPlayerChanged sets Mercury to
 * played position over duration, so 15000 of 60000 ms gives 0.25, and the setter's
 * InvalidateVisual makes OnRender redraw both shapes from the computed size.
 */
using System;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows.Annotations.Component
{
    internal class SNBAudioSilderBorder : Border
    {
    	 // Cached geometric info
        #region Brushes and Pens
        static private readonly Brush s_backgroundBrush;
        static private readonly Brush s_foregroundBrush;
        static private readonly Pen s_borderPen;
        #endregion Instance data

        #region Static constructor
        /// <summary>
        /// SNBAudioSilderBorder Class's static constructor
        /// </summary>
        static SNBAudioSilderBorder()
        {
            // The track colours are read from SystemColors when the type is first initialised;
            // being static and frozen, they do not follow later system colour changes.
            s_backgroundBrush=new LinearGradientBrush(SystemColors.ControlDarkDark,
                                                      SystemColors.Control,
                                                      90.0);
            // Freezing matters because these objects are shared by every instance, so no single
            // slider can alter them for the others.
            s_backgroundBrush.MakeUnchangeable();//make this object unchangeable

            s_foregroundBrush=new LinearGradientBrush(Colors.White,
                        									  	  Colors.Red,
                        									  	  90.0);
            s_foregroundBrush.MakeUnchangeable();//make this object unchangeable

            s_borderPen=new Pen(SystemBrushes.ControlDark,1.0);
            s_borderPen.MakeUnchangeable();//make this object unchangeable
        }
        #endregion
        
        /// <summary>
        /// Starts at 0.5, so a new slider shows half filled until Mercury is set.
        /// </summary>
        private double _mercury=0.5;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SNBAudioSilderBorder() : base() {}
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uic">UIContext the element will run on</param>
        public SNBAudioSilderBorder(UIContext uic) : base(uic) {}

        /// <summary>
        /// OnRender
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            
            double width=ComputedSize.Width;
            double height=ComputedSize.Height;
            // The filled length in pixels, scaled to the width less 2: width 102 with Mercury 0.5
            // gives 50. The size check below returns before anything is drawn when height is under
            // 7 or width under 2.
            double mercury=_mercury*(width-2.0);

            // Drawing stops when either the height or the width is too small.
            if( height< 7 || width<2)
                return;

            // The track is a closed outline 6 pixels tall centred at height/2, with one-pixel
            // diagonal steps at each end; for height 20 it spans y 7 to 13 and x 1 to width - 1.
            PathSegment[] backgoundPathSegments=new PathSegment[]
           {
               new StartSegment(new Point(3,(height/2)-3),false),

               new LineSegment(new Point(width-3,(height/2)-3),true),
               new LineSegment(new Point(width-2,(height/2)-2),true),
               new LineSegment(new Point(width-1,(height/2)-1),true),
               new LineSegment(new Point(width-1,(height/2)+1),true),
               new LineSegment(new Point(width-2,(height/2)+2),true),
               new LineSegment(new Point(width-3,(height/2)+3),true),
               

               new LineSegment(new Point(+3,(height/2)+3),true),
               new LineSegment(new Point(2,(height/2)+2),true),
               new LineSegment(new Point(1,(height/2)+1),true),
               new LineSegment(new Point(1,(height/2)-1),true),
               new LineSegment(new Point(2,(height/2)-2),true),
               new LineSegment(new Point(3,(height/2)-3),true),
               
           };

            PathGeometry backgroundGeometry=new PathGeometry(new PathFigure[]
            {
                new PathFigure(backgoundPathSegments)
            });
            dc.DrawGeometry(s_backgroundBrush,s_borderPen,backgroundGeometry);       
        
            // An exact zero draws no fill at all rather than a sliver.
            if( !_mercury.Equals(0.0) )
            {
                // The fill is 4 pixels tall inside the track; for mercury 50 its top edge runs
                // from x 3 to 48 and its tip reaches x 49.
                PathSegment[] foregoundPathSegments=new PathSegment[]
                {
                    new StartSegment(new Point(3,(height/2)-2),false),
                    new LineSegment(new Point(mercury-3+1,(height/2)-2),true),
                    new LineSegment(new Point(mercury-2+1,(height/2)-1),true),
                    new LineSegment(new Point(mercury-2+1,(height/2)+1),true),
                    new LineSegment(new Point(mercury-3+1,(height/2)+2),true),
                    new LineSegment(new Point(3,(height/2)+2),true),
                    new LineSegment(new Point(2,(height/2)+1),true),
                    new LineSegment(new Point(2,(height/2)-1),true),
                    new LineSegment(new Point(3,(height/2)-2),true),
                };
                PathGeometry foregroundGeometry=new PathGeometry(new PathFigure[]
                {
                new PathFigure(foregoundPathSegments)
                });
                dc.DrawGeometry(s_foregroundBrush,s_borderPen,foregroundGeometry);                
            }
        }

        /// <summary>
        /// The filled fraction of the slider, from 0 to 1
        /// </summary>
        public double Mercury
        {
            get
            {
                return _mercury;
            }
           set{
                // Values outside 0 to 1 are dropped silently, keeping the old fraction and
                // skipping the redraw.
                if( value< 0 || value>1)
                    return;
                _mercury=value;
                InvalidateVisual();
           }
        }
    }

}
