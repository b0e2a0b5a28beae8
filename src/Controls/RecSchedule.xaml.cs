/*
 * A panel that collects a recording start and end and raises Ok or Cancel for its subscribers; it
 * does not start anything itself. After Ok, the caller reads the check, date, hour and minute
 * properties, and SetNewSchedule can fill in a default window first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using libmpv.Extensions;

namespace belreren.Controls
{
    /// <summary>The recording schedule panel: a start and an end, each a date, hour and minute.</summary>
    public partial class RecSchedule : UserControl
    {
        public RecSchedule()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Ok;

        public event RoutedEventHandler Cancel;

        public bool IsStart => StartCheck.IsChecked == true;
        public bool IsEnd => EndCheck.IsChecked == true;
        /// <summary>
        /// An unset picker falls back to today, so the date is never null.
        /// </summary>
        public DateTime StartDate => StartPicker.SelectedDate ?? DateTime.Today;
        public DateTime EndDate => EndPicker.SelectedDate ?? DateTime.Today;
        public int StartHour => StartHourBox.Text.ParseInt();
        public int StartMinute => StartMinuteBox.Text.ParseInt();
        public int EndHour => EndHourBox.Text.ParseInt();
        public int EndMinute => EndMinuteBox.Text.ParseInt();

        /// <summary>Starts now and ends an hour later.</summary>
        public void SetNewSchedule()
        {
            var start = DateTime.Now;
            // AddHours rolls over midnight, so a start at 23:30 gives an end on the next day at
            // hour 0, minute 30.
            var end = start.AddHours(1);
            StartPicker.SelectedDate = start.Date;
            StartHourBox.Text = start.Hour.ToString();
            StartMinuteBox.Text = start.Minute.ToString();
            EndPicker.SelectedDate = end.Date;
            EndHourBox.Text = end.Hour.ToString();
            EndMinuteBox.Text = end.Minute.ToString();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) => Ok?.Invoke(this, e);

        private void CancelButton_Click(object sender, RoutedEventArgs e) => Cancel?.Invoke(this, e);
    }
}
