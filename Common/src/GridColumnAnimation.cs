using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Common
{
    /// <summary>
    /// Eigene Animation fuer Column eines Grid. Ist notwendig, da das Grid eine
    /// Column einnehmen kann, die entweder 1*,2*,3* belegt oder autoSize hat.
    /// Autosize ist kein Teil des Systems, deshalb ist direkte Animation recht
    /// schwierig. Workaround erfolgt ueber die Animation selber.
    /// </summary>
    public class GridColumnAnimation : AnimationTimeline
    {
        /// <summary>
        /// Both lengths are GridLength so pixel and star widths can be animated.
        /// </summary>
        public static readonly DependencyProperty FromProperty
        = DependencyProperty.Register("From", typeof(GridLength), typeof(GridColumnAnimation));
        public static readonly DependencyProperty ToProperty
            = DependencyProperty.Register("To", typeof(GridLength), typeof(GridColumnAnimation));

        protected ColumnDefinition m_ColumnDefinition;

        /// <summary>
        /// CTOR
        /// </summary>
        public GridColumnAnimation()
        {
        }

        /// <summary>
        /// Choreographer fuer Animation
        /// </summary>
        /// <param name="columnDefinition"></param>
        /// <param name="endPosition"></param>
        /// <param name="DurationSeconds"></param>
        public void HandleAnimation(ColumnDefinition columnDefinition, GridLength endPosition,
            double DurationSeconds)
        {
            // The start value is the column's current width, not a value set by the caller.
            m_ColumnDefinition = columnDefinition;
            From = m_ColumnDefinition.Width;
            To = endPosition;

            // Wartezeit vor Start, Start sofort
            BeginTime = TimeSpan.FromSeconds(0);
            // Dauer des zu animierenden Vorganges
            Duration = new Duration(TimeSpan.FromSeconds(DurationSeconds));
            // Subscribing again on a reused instance adds another handler each call.
            Completed += new EventHandler(AnimCompleted);

            // Diese Animation an dieser Column verwenden
            m_ColumnDefinition.BeginAnimation(ColumnDefinition.WidthProperty, this);
        }

        /// <summary>
        /// Abstrakte Methode muss von der Animation implementiert werden.
        /// </summary>
        /// <returns>GridColumnAnimation</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new GridColumnAnimation();
        }

        /// <summary>
        /// Damit die Animation weiß was für einen Wert sie animieren soll
        /// (denn die Column kann ja verschiedene Werte haben, Pixel/SternZahl)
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
        /// Aktuellen Wert ermitteln (falls sich die Column verschieben soll).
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
                // Both branches give the same linear value. Example: from 100, to 40, progress
                // 0.25 gives 0.75*60+40 = 85.
                return new GridLength((1.0 - animationClock.CurrentProgress.Value) * (from - to) + to, (To.IsStar) ? GridUnitType.Star : GridUnitType.Pixel);
            }
            else // Die neue Position ist die alte + der verschobene Anteil
            {
                return new GridLength(animationClock.CurrentProgress.Value * (to - from) + from, (To.IsStar) ? GridUnitType.Star : GridUnitType.Pixel);
            }

        }

        /// <summary>
        /// Nachdem die Animation fertig ist, muss die Column auf ihren neuen
        /// Wert gesetzt werden, damit sie in diesem Wert festgehalten wird.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void AnimCompleted(object sender, EventArgs e)
        {
            // Writes the final value as the local value, then removes the animation so the column
            // keeps the width without animation holding it.
            m_ColumnDefinition.Width = To;

            // Danach wird die eigentliche Animation aufgehoben weil sie nicht mehr
            // gebraucht wird.
            m_ColumnDefinition.BeginAnimation(ColumnDefinition.WidthProperty, null);
        }
    }
}
