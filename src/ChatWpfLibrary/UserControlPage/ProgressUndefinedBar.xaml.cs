/*
 * Runs an endless back-and-forth animation on two progress bars to show work of unknown length.
 * StartAnimation adds one DoubleAnimation per bar to a single shared storyboard, and StopAnimation
 * stops and empties that storyboard so it can be reused. The SetAnimation dependency property
 * drives both methods through its change callback, so binding it to false stops the motion and
 * binding it back to true restarts it.
 */
#pragma warning disable CA1416

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ChatWpfLibrary
{
    /// <summary>
    /// Interaction logic for ProgressUndefinedBar.xaml
    /// </summary>
    public partial class ProgressUndefinedBar : UserControl
    {
        /// <summary>
        /// Length in seconds of one sweep of each bar before the animation repeats.
        /// </summary>
        private const double DURATION_ANIM = 3;

        /// <summary>
        /// Value range of the sweep: the left bar climbs from 0 to 150 while the right bar falls
        /// from 150 to 0, so the two move in opposite directions.
        /// </summary>
        private const int FROM = 0;
        private const int TO = 150;
        /// <summary>
        /// Mirrors the last value the SetAnimation callback received; the constructors do not set
        /// it themselves.
        /// </summary>
        public bool RunningAnimation = true;
        private Storyboard storyboard;

        public ProgressUndefinedBar()
        {
            InitializeComponent();
            DataContext = this;
            StartAnimation();
        }

        /// <summary>
        /// With start false, setting the property to false runs the callback, and StopAnimation
        /// then does nothing because no storyboard exists yet.
        /// </summary>
        public ProgressUndefinedBar(bool start)
        {
            InitializeComponent();
            DataContext = this;
            if (start) StartAnimation();
            else SetCurrentValue(SetAnimationProperty, false);
        }

        public bool SetAnimation
        {
            get => (bool)GetValue(SetAnimationProperty);
            set => SetValue(SetAnimationProperty, value);
        }

        // Using a DependencyProperty as the backing store for SetAnimation.  This enables animation, styling, binding, etc...
        // True by default, as the default constructor starts the animation: setting it again adds no animation
        public static readonly DependencyProperty SetAnimationProperty =
            DependencyProperty.Register("SetAnimation", typeof(bool), typeof(ProgressUndefinedBar),
                new PropertyMetadata(true, (d, e) =>
                {
                    // The callback only runs when the value actually changes, so it starts or
                    // stops the animation just once for each switch.
                    var bar = (ProgressUndefinedBar)d;
                    bar.RunningAnimation = (bool)e.NewValue;
                    if (bar.RunningAnimation)
                        bar.StartAnimation();
                    else
                        bar.StopAnimation();
                }));

        public void StartAnimation()
        {
            animate(progress_left, FROM, TO);
            animate(progress_right, TO, FROM);
        }

        public void StopAnimation()
        {
            if (storyboard != null)
            {
                storyboard.Stop();
                // Clearing the children means a later StartAnimation adds two fresh animations
                // instead of piling onto the old ones.
                storyboard.Children.Clear();
            }
        }

        private void animate(ProgressBar progress, int from, int to)
        {
            var duration = TimeSpan.FromSeconds(DURATION_ANIM);
            var repeatBehavior = RepeatBehavior.Forever;
            var animation = new DoubleAnimation
            {
                From = from,
                To = to,
                RepeatBehavior = repeatBehavior,
                Duration = duration
            };
            Storyboard.SetTarget(animation, progress);
            Storyboard.SetTargetProperty(animation, new PropertyPath(RangeBase.ValueProperty));
            // The storyboard is created on the first call and reused after that; each call
            // restarts it with all the animations it holds.
            storyboard ??= new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Begin();
        }
    }
}
