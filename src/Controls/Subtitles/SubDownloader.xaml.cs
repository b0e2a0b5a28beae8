/*
 * A panel that searches the subtitle service for the typed text, lets the user pick a result and
 * saves it to a temporary .srt file through XtreamApi. The network calls run on the thread pool,
 * and the results come back to the UI thread through await. When a download succeeds, the panel
 * raises DownloadFinished with the file path and then Cancel, the same event the cancel button
 * raises.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using belreren.M3U.Xtream.Entities;
using belreren.M3U.Xtream.Helpers;

namespace belreren.Controls.Subtitles
{
    /// <summary>Searches the subtitle service and downloads the chosen subtitle to a file.</summary>
    public partial class SubDownloader : UserControl
    {
        public SubDownloader()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Cancel;

        public event EventHandler<DownloadedSubEventArgs> DownloadFinished;

        public string SubSearchText
        {
            get => SearchBox.Text;
            set => SearchBox.Text = value;
        }

        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is read on the UI thread before Task.Run, because the search box can't be
            // touched from a pool thread.
            var text = SubSearchText;
            Results.ItemsSource = await Task.Run(() => XtreamApi.SearchSubtitles(text));
        }

        /// <summary>Downloads the chosen subtitle, hands on its file and closes the panel; a failure shows in the search box.</summary>
        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click does nothing.
            if (Results.SelectedItem is SubtitleResult subtitle)
            {
                try
                {
                    var path = await Task.Run(() => XtreamApi.DownloadSubtitle(subtitle));
                    DownloadFinished?.Invoke(this, new DownloadedSubEventArgs(path));
                    Cancel?.Invoke(this, e);
                }
                catch (Exception ex)
                {
                    SubSearchText = ex.Message;
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) => Cancel?.Invoke(this, e);
    }

    public class DownloadedSubEventArgs : EventArgs
    {
        public DownloadedSubEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
