/*
 * Animates a WPF GridLength, such as a row height, in a straight line between the From and To
 * dependency properties. The animation system calls GetCurrentValue on each clock tick. The result
 * always takes To's unit, and From's number is read as if it were in that unit.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Animiert eine GridLength (Zeilenhöhe beim Öffnen/Schließen der Dock-Elemente) linear von
    /// From nach To. Das Ergebnis hat die Einheit von To (Pixel oder Stern).
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Tells the animation system that this timeline can only drive properties of type
        /// GridLength.
        /// </summary>
        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        /// <summary>
        /// Freezable cloning and freezing build copies through this method, so it must return a new
        /// instance of this exact type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double from = From.Value;
            double to = To.Value;
            // Before the clock starts, progress is null, so the start value is used.
            double progress = animationClock.CurrentProgress ?? 0.0;
            // For example, with From 0, To 200 pixels and progress 0.25, the result is 0 + 200 ×
            // 0.25 = 50 pixels.
            return new GridLength(from + (to - from) * progress, To.GridUnitType);
        }
    }
}
