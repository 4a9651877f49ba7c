/*
 * Animates a Slider's Value to the given number over 0.5 s or 0.1 s. With the default fill
 * behaviour the animation keeps holding that value, which masks later direct assignments to Value.
 */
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
            slider.BeginAnimation(Slider.ValueProperty, new DoubleAnimation(percentage, TimeSpan.FromSeconds(0.5)));
        }

        public static void SetPercentNotSmooth(this Slider slider, int percentage)
        {
            slider.BeginAnimation(Slider.ValueProperty, new DoubleAnimation(percentage, TimeSpan.FromSeconds(0.1)));
        }
    }
}
