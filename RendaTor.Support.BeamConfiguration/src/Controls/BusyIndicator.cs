/*
 * A lookless WPF spinner whose default style, found through the type key set in the static
 * constructor, supplies the template. OnApplyTemplate fetches two BeginStoryboard actions and the
 * element they run on. Toggling IsEnabled pauses or resumes both storyboards on that element, and
 * changing either speed-ratio property pushes the new ratio to the matching running storyboard.
 * Before a template is applied, or when a named part is missing, those references stay null and
 * the handlers skip the work guarded by their null checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RendaTor.Support.BeamConfiguration.Controls
{
    public class BusyIndicator : Control
    {
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(BusyIndicator),
                new PropertyMetadata(Brushes.DarkSlateGray));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(BusyIndicator), new PropertyMetadata(2));

        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(int), typeof(BusyIndicator), new PropertyMetadata(8, null));

        /// <summary>
        /// Scales the growth storyboard's clock rate, so 1.0 is normal speed and 2.0 runs it twice
        /// as fast; the change callback applies a new value while it runs.
        /// </summary>
        public static readonly DependencyProperty GrowthSpeedRatioProperty =
            DependencyProperty.Register("GrowthSpeedRatio", typeof(double), typeof(BusyIndicator),
                new PropertyMetadata(1.0, GrowthSpeedRatioChanged));

        /// <summary>
        /// Same as GrowthSpeedRatio, but for the spin storyboard.
        /// </summary>
        public static readonly DependencyProperty SpinSpeedRatioProperty =
            DependencyProperty.Register("SpinSpeedRatio", typeof(double), typeof(BusyIndicator),
                new PropertyMetadata(1.0, SpinSpeedRatioChanged));

        /// <summary>
        /// Found by name in OnApplyTemplate; it is null when the template has no element of that
        /// name or the element is not a BeginStoryboard.
        /// </summary>
        public BeginStoryboard BeginGrowthStoryboard { get; private set; }
        public BeginStoryboard BeginSpinStoryboard { get; private set; }
        /// <summary>
        /// The element passed to Pause, Resume and SetSpeedRatio; WPF applies these to the clocks a
        /// storyboard created for the object it was begun on, so this has to be that object.
        /// </summary>
        public FrameworkElement ClockSource { get; private set; }

        static BusyIndicator()
        {
            // Points WPF at the default style keyed by this type, which provides the template that
            // OnApplyTemplate reads its parts from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator),
                new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public BusyIndicator()
        {
            // The handler runs on every IsEnabled change, including one caused by a parent element
            // being disabled.
            IsEnabledChanged += BusyIndicator_IsEnabledChanged;
        }

        private void BusyIndicator_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both storyboards must have been found; before OnApplyTemplate, or with a template
            // that lacks either part, the change is ignored.
            if (BeginGrowthStoryboard != null && BeginSpinStoryboard != null)
            {
                if (IsEnabled)
                {
                    BeginSpinStoryboard.Storyboard.Resume(ClockSource);
                    BeginGrowthStoryboard.Storyboard.Resume(ClockSource);
                }
                else
                {
                    BeginSpinStoryboard.Storyboard.Pause(ClockSource);
                    BeginGrowthStoryboard.Storyboard.Pause(ClockSource);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-casts give null instead of throwing when a part is missing or has another
            // type.
            BeginGrowthStoryboard = GetTemplateChild("BeginGrowthStoryboard") as BeginStoryboard;
            BeginSpinStoryboard = GetTemplateChild("BeginSpinStoryboard") as BeginStoryboard;
            ClockSource = GetTemplateChild("busyIndicatorBorder") as FrameworkElement;
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public int Radius
        {
            get => (int)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        private static void GrowthSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as BusyIndicator;
            // Null checks make this do nothing when d is not a BusyIndicator, before the template
            // is applied, or when the growth storyboard part is absent.
            if (container?.ClockSource != null)
            {
                container.BeginGrowthStoryboard?.Storyboard.SetSpeedRatio(container.ClockSource,
                    container.GrowthSpeedRatio);
            }
        }

        public double GrowthSpeedRatio
        {
            get => (double)GetValue(GrowthSpeedRatioProperty);
            set => SetValue(GrowthSpeedRatioProperty, value);
        }

        private static void SpinSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as BusyIndicator;
            if (container?.ClockSource != null)
            {
                container.BeginSpinStoryboard?.Storyboard.SetSpeedRatio(container.ClockSource,
                    container.SpinSpeedRatio);
            }
        }

        public double SpinSpeedRatio
        {
            get => (double)GetValue(SpinSpeedRatioProperty);
            set => SetValue(SpinSpeedRatioProperty, value);
        }
    }
}
