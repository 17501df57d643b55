/*
 * Draws a progress ring as a single arc. Percentage maps to Angle at 3.6 degrees per percent,
 * Angle is reduced into BoundedAngle, and RenderArc writes the start point, end point, size,
 * large-arc flag and sweep direction into the template parts pathRoot, pathFigure and arcSegment.
 * Property callbacks chain from Percentage to Angle, and then to BoundedAngle and RenderArc, while
 * a Radius change calls RenderArc directly. RenderArc returns early until OnApplyTemplate has
 * found the parts, so OnApplyTemplate recomputes the angle and draws once they exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RendaTor.Support.BeamConfiguration.Controls
{
    public class CircularProgressBar : Control
    {
        /// <summary>
        /// Default for Percentage; the constructor treats any other value as explicitly set and
        /// derives Angle from it.
        /// </summary>
        private const double DefaultPercentageValue = 65;
        private const double DefaultAngleValue = 120;

        /// <summary>
        /// Percentage is not clamped, so values above 100 give angles past 360 that NormalizeAngle
        /// wraps.
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar),
                new PropertyMetadata(DefaultPercentageValue, OnPercentageChanged));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(CircularProgressBar), new PropertyMetadata(5));

        public static readonly DependencyProperty SegmentColorProperty =
            DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(CircularProgressBar), new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(int), typeof(CircularProgressBar),
                new PropertyMetadata(25, OnRadiusChanged));

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressBar),
                new PropertyMetadata(DefaultAngleValue, OnAngleChanged));

        /// <summary>
        /// Template parts assigned in OnApplyTemplate; RenderArc draws nothing while any of them is
        /// null.
        /// </summary>
        private ArcSegment _arcSegment;
        private PathFigure _pathFigure;
        private Path _pathRoot;

        static CircularProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(typeof(CircularProgressBar)));
        }

        /// <summary>
        /// Angle reduced to the range (-360, 360] by NormalizeAngle; RenderArc draws from this
        /// value, not from Angle.
        /// </summary>
        public double BoundedAngle { get; set; }

        /// <summary>
        ///     Constructor.
        /// </summary>
        public CircularProgressBar()
        {
            // No template exists yet at this point, so the RenderArc call below returns without
            // drawing; OnApplyTemplate repeats these steps once the parts are found.
            if (Percentage != DefaultPercentageValue)
            {
                Angle = CalculateAngleFromPercentage(Percentage);
            }

            BoundedAngle = NormalizeAngle(Angle);
            RenderArc();
        }

        private static double CalculateAngleFromPercentage(double percentage)
        {
            // Maps percent to degrees, for example 65 → 234, 50 → 180 and 150 → 540.
            return percentage * 360 / 100;
        }

        /// <summary>
        ///     Configurable property for Circle's radius [pixels].
        /// </summary>
        public int Radius
        {
            get => (int)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        /// <summary>
        ///     Configurable property for circle's Progress bar color.  Modify code to get gradient or multi-segmented color.
        /// </summary>
        public Brush SegmentColor
        {
            get => (Brush)GetValue(SegmentColorProperty);
            set => SetValue(SegmentColorProperty, value);
        }

        /// <summary>
        ///     Configurable property for Circle's Progress bar thickness [pixels]
        /// </summary>
        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        ///     Configurable property for CircularPrgressBar's Percentage [Value].
        /// </summary>
        public double Percentage
        {
            get => (double)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }

        /// <summary>
        ///     Configurable property for Circle's Progress [bar angle setter].
        /// </summary>
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _pathRoot = GetTemplateChild("pathRoot") as Path;
            _pathFigure = GetTemplateChild("pathFigure") as PathFigure;
            _arcSegment = GetTemplateChild("arcSegment") as ArcSegment;

            // Recomputing here covers values set before the parts existed, when the callbacks
            // reached RenderArc and it returned early.
            Angle = CalculateAngleFromPercentage(Percentage);
            BoundedAngle = NormalizeAngle(Angle);
            RenderArc();
        }

        /// <summary>
        /// Only sets Angle; the redraw follows through OnAngleChanged, which WPF calls only when
        /// the computed angle differs from the current one.
        /// </summary>
        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as CircularProgressBar).Angle =
                CalculateAngleFromPercentage((sender as CircularProgressBar).Percentage);
        }

        private static void OnAngleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as CircularProgressBar).BoundedAngle = NormalizeAngle((sender as CircularProgressBar).Angle);
            (sender as CircularProgressBar).RenderArc();
        }

        private static void OnRadiusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as CircularProgressBar).RenderArc();
        }

        /// <summary>
        /// C# % keeps the sign of the dividend: 450 → 90, -90 → -90, 720 → 360 (a full ring rather
        /// than an empty one) and 0 → 0.
        /// </summary>
        private static double NormalizeAngle(double angle)
        {
            if (angle == 0)
            {
                return 0;
            }

            if (angle % 360 == 0)
            {
                return 360;
            }

            return angle % 360;
        }

        public void RenderArc()
        {
            if (_pathRoot == null || _pathFigure == null || _arcSegment == null)
            {
                return;
            }

            // Setup Start Point
            var startPoint = new Point(Radius, 0);

            // Setup End Point (Using Angle)
            var endPoint = ComputeCartesianCoordinate(BoundedAngle, Radius);
            // Moves the point from centre-origin coordinates into the path's, where the centre is
            // at (Radius, Radius); for Radius 25 and angle 90, (25, 0) becomes (50, 25).
            endPoint.X += Radius;
            endPoint.Y += Radius;

            // Adjust PathFigure (Some of these changes may not be necessary)
            _pathRoot.Width = Radius * 2 + StrokeThickness;
            // Diameter plus stroke thickness, so Radius 25 with thickness 5 gives 55.
            _pathRoot.Height = Radius * 2 + StrokeThickness;
            _pathRoot.Margin = new Thickness(StrokeThickness, StrokeThickness, 0, 0);

            // Is Large Arc
            var largeArc = Math.Abs(BoundedAngle) > 180;

            // Arc Size
            var size = new Size(Radius, Radius);

            // Update Path Figure
            _pathFigure.StartPoint = startPoint;

            // Fix to close the arc at 360 degrees
            if (startPoint.X == Math.Round(endPoint.X) && startPoint.Y == Math.Round(endPoint.Y))
            {
                // At a full turn, and also at 0, the end point lands on the start up to rounding
                // error, and an ArcSegment whose ends coincide draws nothing; at 360 this nudge
                // leaves a visible, nearly complete ring.
                endPoint.X -= 0.01;
            }

            // Update Arc Segment
            _arcSegment.Point = endPoint;
            _arcSegment.Size = size;
            // Beyond 180 degrees in either direction, the longer of the two possible arcs between
            // the points is needed.
            _arcSegment.IsLargeArc = largeArc;
            // Negative angles, which come from a negative Percentage or Angle, draw anticlockwise
            // from the top.
            _arcSegment.SweepDirection = BoundedAngle < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
        }


        /// <summary>
        /// Angle is in degrees measured from the top: subtracting 90 moves zero from the +X axis to
        /// the top, and because WPF's Y axis grows downward, rising angles go clockwise on screen.
        /// Angle 0 gives (0, -radius) and 90 gives (radius, 0).
        /// </summary>
        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            var angleRad = 2 * Math.PI / 360 * (angle - 90);

            var x = radius * Math.Cos(angleRad);
            var y = radius * Math.Sin(angleRad);

            return new Point(x, y);
        }
    }
}
