/*
 * Makes a button pulse its opacity between 1.0 and 0.4 until it is clicked or stopped. Start first
 * calls Stop, then builds a forever-repeating, auto-reversing storyboard and keeps it on the
 * button through a private attached property so Stop can find it later. A click handler, also kept
 * in a weak table keyed by the button, ends the pulse on the first click. Stop stops the
 * storyboard, resets opacity, clears the stored storyboard and detaches that handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Runtime.CompilerServices;

namespace Velrero.Client.Animations
{
    public static class OpacityPulse
    {
        private static readonly DependencyProperty PulseStoryboardProperty =
            DependencyProperty.RegisterAttached(
                "PulseStoryboard",
                typeof(Storyboard),
                typeof(OpacityPulse),
                new PropertyMetadata(null));

        /// <summary>
        /// Weak keys let a button be collected even though this table still holds its handler.
        /// </summary>
        private static readonly ConditionalWeakTable<ButtonBase, RoutedEventHandler> ClickHandlers = new();

        public static void Start(ButtonBase button)
        {
            // stop any existing pulse
            Stop(button);

            // build a pulse storyboard
            var anim = new DoubleAnimation
            {
                From = 1.0,
                To = 0.4,
                Duration = TimeSpan.FromMilliseconds(600),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };

            var storyboard = new Storyboard();
            Storyboard.SetTarget(anim, button);
            Storyboard.SetTargetProperty(anim, "Opacity");
            storyboard.Children.Add(anim);

            // stop the pulse when user clicks
            RoutedEventHandler handler = null;
            // The variable is declared first so the lambda can remove itself by reference.
            handler = (__, ____) =>
            {
                Stop(button);
                button.Click -= handler;
            };
            button.Click += handler;
            ClickHandlers.AddOrUpdate(button, handler);

            // store & start
            button.SetValue(PulseStoryboardProperty, storyboard);
            storyboard.Begin();
        }

        public static void Stop(ButtonBase button)
        {
            // Cleanup runs only when a storyboard is stored, so Stop on a button that is not
            // pulsing does nothing.
            if (button.GetValue(PulseStoryboardProperty) is Storyboard sb)
            {
                sb.Stop();
                // Sets full opacity explicitly, whatever the button's opacity was before the
                // pulse.
                button.Opacity = 1.0;
                button.ClearValue(PulseStoryboardProperty);
                if (ClickHandlers.TryGetValue(button, out var handler))
                    button.Click -= handler;
            }
        }
    }
}
