/*
 * Animates ten elements, point1 to point10, along the PathGeometry resource progressPointPath,
 * each starting 0.15 seconds after the previous one and fading in and out as it travels. The
 * Loaded handler builds one shared Storyboard by calling addStoryboardToPoint once per element and
 * then starts it. When the storyboard completes, it is started again if the control is visible,
 * and becoming visible begins it anew. In design mode no storyboard is built.
 */
namespace Common
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.ComponentModel;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for MetroStyleProgressIndicator.xaml
    /// </summary>
    public partial class MetroStyleProgressIndicator : UserControl
    {
        /// <summary>
        /// Seconds each element takes to travel the path. With the last offset of 1.35, one pass of
        /// the whole storyboard lasts 6.35 seconds.
        /// </summary>
        private static readonly double AnimationDuration = 5;
        /// <summary>
        /// Seconds spent fading in at the start and fading out at the end of each element's pass.
        /// </summary>
        private static readonly double FadeDuration = 1.5;

        public MetroStyleProgressIndicator()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MetroStyleProgressIndicator_Loaded);
            this.ElementOpacity = 0.5;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MetroStyleProgressIndicator_IsVisibleChanged);
        }

        Storyboard sb;
        void MetroStyleProgressIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Begins the stored storyboard on becoming visible once Loaded has built it.
            // Otherwise, including when hidden or before Loaded runs, an empty storyboard is begun
            // instead.
            if ((bool)e.NewValue && sb != null)
                this.BeginStoryboard(sb);
            else
                this.BeginStoryboard(new Storyboard());
        }

        public double ElementOpacity
        { get; set; }

        /// <summary>
        /// This method initializes an individual element of the indicator
        /// </summary>
        /// <param name="element"></param>
        /// <param name="sb"></param>
        private void addStoryboardToPoint(FrameworkElement element, Storyboard sb, double startOffset)
        {
            // The element shows this opacity until its own animations start, which is during its
            // begin offset.
            element.Opacity = ElementOpacity;

            #region innerclass
            // This transform will be animated along the above path geometry
            PathGeometry path = (PathGeometry)this.Resources["progressPointPath"];
            MatrixTransform dotsPathMatrixTransform = new MatrixTransform();
            element.RenderTransform = dotsPathMatrixTransform;

            // Random name for element that will get animation
            byte[] random = Guid.NewGuid().ToByteArray();
            // The name comes from the first eight bytes of a fresh GUID, so each transform
            // registered in this control's name scope gets its own name for SetTargetName below.
            string dotName = "MetroProgress" + BitConverter.ToInt64(random, 0);
            this.RegisterName(dotName, dotsPathMatrixTransform);

            // Moving animation
            MatrixAnimationUsingPath matrixAnimation = new MatrixAnimationUsingPath();
            matrixAnimation.SetValue(Timeline.DesiredFrameRateProperty, 25);
            // The start offset staggers the elements. All three animations of one element share it
            // so the fades line up with the movement.
            matrixAnimation.BeginTime = TimeSpan.FromSeconds(startOffset);

            // Add path geometry
            matrixAnimation.PathGeometry = path;
            matrixAnimation.Duration = TimeSpan.FromSeconds(AnimationDuration);
            // Movement speeds up over the first 20 percent of the five seconds and slows down over
            // the last 40 percent.
            matrixAnimation.AccelerationRatio = 0.2;
            matrixAnimation.DecelerationRatio = 0.4;

            Timeline.SetDesiredFrameRate(sb, 20);

            // Setup the animation targeting and property
            Storyboard.SetTargetName(matrixAnimation, dotName);
            Storyboard.SetTargetProperty(matrixAnimation, new PropertyPath(MatrixTransform.MatrixProperty));
            sb.Children.Add(matrixAnimation);


            // Fade in and out animation
            DoubleAnimationUsingKeyFrames opacityAnimationIn = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames opacityAnimationOut = new DoubleAnimationUsingKeyFrames();

            opacityAnimationIn.BeginTime = TimeSpan.FromSeconds(startOffset);
            opacityAnimationOut.BeginTime = TimeSpan.FromSeconds(startOffset);

            // Key times are relative to the element's begin. Opacity rises from 0 to 0.5 between 0
            // and 1.5 seconds and falls from 0.5 to 0 between 3.5 and 5 seconds.
            EasingDoubleKeyFrame fadeInStart = new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
            EasingDoubleKeyFrame fadeInEnd = new EasingDoubleKeyFrame(0.5, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(FadeDuration)));
            fadeInEnd.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseIn };

            EasingDoubleKeyFrame fadeOutStart = new EasingDoubleKeyFrame(0.5, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(AnimationDuration - FadeDuration)));
            EasingDoubleKeyFrame fadeOutEnd = new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(AnimationDuration)));
            fadeOutEnd.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };

            opacityAnimationIn.KeyFrames.Add(fadeInStart);
            opacityAnimationIn.KeyFrames.Add(fadeInEnd);

            opacityAnimationOut.KeyFrames.Add(fadeOutStart);
            opacityAnimationOut.KeyFrames.Add(fadeOutEnd);

            Storyboard.SetTarget(opacityAnimationIn, element);
            Storyboard.SetTarget(opacityAnimationOut, element);

            Storyboard.SetTargetProperty(opacityAnimationIn, new PropertyPath(FrameworkElement.OpacityProperty));
            Storyboard.SetTargetProperty(opacityAnimationOut, new PropertyPath(FrameworkElement.OpacityProperty));

            sb.Children.Add(opacityAnimationIn);
            sb.Children.Add(opacityAnimationOut);
            #endregion
        }

        void MetroStyleProgressIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))  // Happens when inside VS designer
                return;

            sb = new Storyboard();

            addStoryboardToPoint(point1, sb, 0);
            addStoryboardToPoint(point2, sb, 0.15);
            addStoryboardToPoint(point3, sb, 0.3);
            addStoryboardToPoint(point4, sb, 0.45);
            addStoryboardToPoint(point5, sb, 0.6);
            addStoryboardToPoint(point6, sb, 0.75);
            addStoryboardToPoint(point7, sb, 0.9);
            addStoryboardToPoint(point8, sb, 1.05);
            addStoryboardToPoint(point9, sb, 1.2);
            addStoryboardToPoint(point10, sb, 1.35);

            // Completed fires once every child has finished, 1.35 plus 5 seconds after the start.
            sb.Completed += new EventHandler(sb_Completed);
            this.BeginStoryboard(sb);
        }

        private void sb_Completed(object sender, EventArgs e)
        {
            // Only a visible control restarts the loop. A hidden one stops here until
            // IsVisibleChanged begins sb again.
            if (this.IsVisible)
                this.BeginStoryboard(sb);
        }
    }
}
