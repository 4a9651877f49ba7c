using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ChatWpfLibrary
{
    public static class SliderExtension
    {
        public static void SetPercent(this Slider slider, int percentage)
        {
            var duration = TimeSpan.FromSeconds(0.5);
            var animation = new DoubleAnimation(percentage, duration);
            slider.BeginAnimation(Slider.ValueProperty, animation); ;
        }

        public static void SetPercentNotSmooth(this Slider slider, int percentage)
        {
            var duration = TimeSpan.FromSeconds(0.1);
            var animation = new DoubleAnimation(percentage, duration);
            slider.BeginAnimation(Slider.ValueProperty, animation); ;
        }
    }
}
