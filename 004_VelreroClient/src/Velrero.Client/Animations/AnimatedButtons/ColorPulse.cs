/*
 * Makes a control's background pulse between transparent and a color, then puts the original
 * background back. Start swaps in a new SolidColorBrush and runs a storyboard that animates that
 * brush's Color from transparent to the given color (orange if none) over 400 ms, reversing and
 * repeating forever. The storyboard, the brush and the previous background are kept in private
 * attached properties on the control itself, so each control holds its own state and Stop can find
 * it later. Start calls Stop first, so pulses never stack on one control.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Linq;

namespace Velrero.Client.Animations
{
    public static class ColorPulse
    {
        private static readonly DependencyProperty HandlerProperty =
        DependencyProperty.RegisterAttached(
            "Handler",
            typeof(RoutedEventHandler),
            typeof(ColorPulse),
            new PropertyMetadata(null));

        /// <summary>
        /// Holds the running storyboard; Stop treats its presence as the sign that a pulse is
        /// active and otherwise leaves the background untouched.
        /// </summary>
        private static readonly DependencyProperty SbProperty =
            DependencyProperty.RegisterAttached(
                "Sb",
                typeof(Microsoft.UI.Xaml.Media.Animation.Storyboard),
                typeof(ColorPulse),
                new PropertyMetadata(null));

        private static readonly DependencyProperty BrushProperty =
    DependencyProperty.RegisterAttached(
        "Brush",
        typeof(SolidColorBrush),
        typeof(ColorPulse),
        new PropertyMetadata(null));

        /// <summary>
        /// The background that Start replaced; it can be null when the control had no background of
        /// its own.
        /// </summary>
        private static readonly DependencyProperty OldBgProperty =
            DependencyProperty.RegisterAttached(
                "OldBg",
                typeof(Brush),
                typeof(ColorPulse),
                new PropertyMetadata(null));

        public static void Start(
    Control button,
    Windows.UI.Color? to = null)
        {
            // clean up any prior pulse
            Stop(button);

            // 1) capture & stash the old background
            var oldBg = button.Background;
            // Read before the new brush is assigned, because once Background is replaced the
            // original is no longer reachable from the control.
            button.SetValue(OldBgProperty, oldBg);

            // 2) build a fresh brush from transparent → overlay
            var brush = new SolidColorBrush(Colors.Transparent);
            button.Background = brush;
            button.SetValue(BrushProperty, brush);

            // 3) build the loop
            var overlayAnim = new ColorAnimation
            {
                From = Colors.Transparent,
                To = to ?? Colors.Orange,
                Duration = TimeSpan.FromMilliseconds(400),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            // The animation targets the brush object rather than the control, so each tick
            // recolors the brush the control is now painting with.
            Storyboard.SetTarget(overlayAnim, brush);
            Storyboard.SetTargetProperty(overlayAnim, "Color");

            var storyboard = new Storyboard();
            storyboard.Children.Add(overlayAnim);
            button.SetValue(SbProperty, storyboard);

            storyboard.AutoReverse = true;
            storyboard.RepeatBehavior = RepeatBehavior.Forever;

            // 4) start it
            storyboard.Begin();
        }

        // Stop and remove the pulsing effect
        public static void Stop(Control button)
        {
            // stop & clear the color animation
            if (button.GetValue(SbProperty) is Storyboard sb)
            {
                sb.Stop();
                button.ClearValue(SbProperty);
            }
            else
            {
                // nothing is pulsing → leave the background alone
                return;
            }

            // restore the original background
            if (button.GetValue(OldBgProperty) is Brush oldBrush)
            {
                // Reassigning the captured brush detaches the animated brush from the control.
                button.Background = oldBrush;
                button.ClearValue(OldBgProperty);
            }
            else
            {
                // no original → clear override entirely
                button.Background = null;
            }

            // clear our brush storage
            button.ClearValue(BrushProperty);
        }
    }
}
