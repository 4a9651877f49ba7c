/*
 * Runs a one-off fade on a WPF element by putting one DoubleAnimation on UIElement.OpacityProperty
 * into a new storyboard and starting it at once. The optional handler is attached to the
 * storyboard's Completed event, so callers can act when the fade ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ChatWpfLibrary.Domain.Util
{
    public static class Animation
    {
        public static void OpacityAnimation(double from, double to, double duration, DependencyObject target, EventHandler OnCompletedEvent)
        {
            DoubleAnimation OpacityAnim = new DoubleAnimation();
            OpacityAnim.From = from;
            OpacityAnim.To = to;
            // duration is in seconds, so 0.5 gives a half-second fade.
            OpacityAnim.Duration = new Duration(TimeSpan.FromSeconds(duration));
            Storyboard sb = new Storyboard();
            sb.Children.Add(OpacityAnim);
            Storyboard.SetTargetProperty(OpacityAnim, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTarget(OpacityAnim, target);

            if (OnCompletedEvent != null)
                sb.Completed += OnCompletedEvent;

            sb.Begin();
        }
    }
}
