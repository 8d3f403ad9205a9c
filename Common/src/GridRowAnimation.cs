using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Common
{
    /// <summary>
    /// Eigene Animation fuer Row eines Grid. Ist notwendig, da das Grid eine
    /// Row einnehmen kann, die entweder 1*,2*,3* belegt oder autoSize hat.
    /// Autosize ist kein Teil des Systems, deshalb ist direkte Animation recht
    /// schwierig. Workaround erfolgt ueber die Animation selber.
    /// </summary>
    /// <remarks>
    /// Fuer weitere Infos siehe GridColumnAnimation
    /// </remarks>
    public class GridRowAnimation : AnimationTimeline
    {
        /// <summary>
        /// Both lengths are GridLength so pixel and star heights can be animated.
        /// </summary>
        public static readonly DependencyProperty FromProperty
        = DependencyProperty.Register("From", typeof(GridLength), typeof(GridRowAnimation));
        public static readonly DependencyProperty ToProperty
            = DependencyProperty.Register("To", typeof(GridLength), typeof(GridRowAnimation));

        protected RowDefinition m_RowDefinition;

        /// <summary>
        /// CTOR
        /// </summary>
        public GridRowAnimation()
        {
        }

        /// <summary>
        /// Choreographer fuer Animation
        /// </summary>
        /// <param name="rowDefinition"></param>
        /// <param name="endPosition"></param>
        /// <param name="DurationSeconds"></param>
        public void HandleAnimation(RowDefinition rowDefinition, GridLength endPosition,
            double DurationSeconds)
        {
            // The start value is the row's current height, not a value set by the caller.
            m_RowDefinition = rowDefinition;
            From = m_RowDefinition.Height;
            To = endPosition;

            // Wartezeit vor Start, Start sofort
            BeginTime = TimeSpan.FromSeconds(0);
            // Dauer des zu animierenden Vorganges
            Duration = new Duration(TimeSpan.FromSeconds(DurationSeconds));
            // Subscribing again on a reused instance adds another handler each call.
            Completed += new EventHandler(AnimCompleted);

            // Diese Animation an dieser Row verwenden
            m_RowDefinition.BeginAnimation(RowDefinition.HeightProperty, this);
        }

        /// <summary>
        /// Abstrakte Methode muss von der Animation implementiert werden.
        /// </summary>
        /// <returns>GridRowAnimation</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new GridRowAnimation();
        }

        /// <summary>
        /// Damit die Animation weiß was für einen Wert sie animieren soll
        /// (denn die Row kann ja verschiedene Werte haben, Pixel/SternZahl)
        /// </summary>
        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        public GridLength From
        {
            get
            {
                return (GridLength)GetValue(FromProperty);
            }
            set
            {
                SetValue(FromProperty, value);
            }
        }

        public GridLength To
        {
            get
            {
                return (GridLength)GetValue(ToProperty);
            }
            set
            {
                SetValue(ToProperty, value);
            }
        }

        /// <summary>
        /// Aktuellen Wert ermitteln (falls sich die Row verschieben soll).
        /// Falls Sterne, werden Zahlenwerte verwendet.
        /// </summary>
        /// <param name="defaultOriginValue">Defaultwert am Anfang</param>
        /// <param name="defaultDestinationValue">Defaultwert am Ende</param>
        /// <param name="animationClock">AnimationClock</param>
        /// <returns>GridLength fuer ValueUsageCallback</returns>
        public override object GetCurrentValue(object defaultOriginValue,
            object defaultDestinationValue,
            AnimationClock animationClock)
        {
            // Stars auslesen ...
            double from, to;
            // Only the numbers are used; the unit of From is ignored and the result takes the unit
            // of To.
            from = ((GridLength)GetValue(FromProperty)).Value;
            to = ((GridLength)GetValue(ToProperty)).Value;

            // Die neue Position ist die alte - der verschobene Anteil
            if (from > to)
            {
                // Both branches give the same linear value. Example: from 2, to 1 star, progress
                // 0.5 gives 0.5*1+1 = 1.5 star.
                return new GridLength((1.0 - animationClock.CurrentProgress.Value) * (from - to) + to, (To.IsStar) ? GridUnitType.Star : GridUnitType.Pixel);
            }
            else // Die neue Position ist die alte + der verschobene Anteil
            {
                return new GridLength(animationClock.CurrentProgress.Value * (to - from) + from, (To.IsStar) ? GridUnitType.Star : GridUnitType.Pixel);
            }

        }

        /// <summary>
        /// Nachdem die Animation fertig ist, muss die Row auf ihren neuen
        /// Wert gesetzt werden, damit sie in diesem Wert festgehalten wird.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void AnimCompleted(object sender, EventArgs e)
        {
            // Writes the final value as the local value, then removes the animation so the row
            // keeps the height without animation holding it.
            m_RowDefinition.Height = To;

            // Danach wird die eigentliche Animation aufgehoben weil sie nicht mehr
            // gebraucht wird.
            m_RowDefinition.BeginAnimation(RowDefinition.HeightProperty, null);
        }
    }
}
