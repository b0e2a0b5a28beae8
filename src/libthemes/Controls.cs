/*
 * Three small WPF helpers: a text block that shows the clock, a border that pulses while active,
 * and a way to show a window as a dialog centred on its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace libthemes.Controls
{
    /// <summary>Shows the time, ticking each second.</summary>
    public class DigitalClock : TextBlock
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public DigitalClock()
        {
            // Text is only set on a tick, so the clock stays blank for the first second after it
            // loads.
            _timer.Tick += (s, e) => Text = DateTime.Now.ToString("HH:mm:ss");
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
        }
    }

    /// <summary>A pulsing mark, shown while IsActive.</summary>
    public class RecordingPulse : Border
    {
        public RecordingPulse()
        {
            Visibility = Visibility.Collapsed;
            // The animation runs from creation on, visible or not; with AutoReverse, one fade and
            // return takes 1.6 s.
            BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0.2, TimeSpan.FromSeconds(0.8)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
        }

        public bool IsActive
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public static class WindowExtensions
    {
        /// <summary>Shows the window modally, centred on its owner.</summary>
        public static bool? ShowAttachedDialog(this Window window, Window owner)
        {
            // The owner has to be set before ShowDialog for CenterOwner to place the window.
            window.Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return window.ShowDialog();
        }
    }
}
