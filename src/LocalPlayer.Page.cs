/*
 * Runs the local player page. PlayAsync starts an entry in an MpvPlayer on a pool thread. A
 * one-second timer then moves the slider and times, and once the media is no longer loaded it
 * picks the next entry from the playlist collection according to RepeatMode. Each frame the player
 * reports is drawn on the UI thread into a WriteableBitmap shown by VideoImage. Bindable
 * properties raise PropertyChanged through SetField, and the page is its own DataContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using libmpv;
using libmpv.Collections;
using belreren.Classes;
using belreren.Extensions;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// The local player page: plays files, links and playlists through libmpv, drawn into a
    /// bitmap under the page's overlays.
    /// </summary>
    public partial class LocalPlayer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the constructor, so it always refers to the most recently built page.
        /// </summary>
        public static LocalPlayer Instance;
        private readonly MpvPlayer _player = new MpvPlayer();
        private readonly ImageSource _fileFolderBitmapLogo = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
        /// <summary>
        /// DispatcherTimers tick on the UI thread, so these handlers can touch controls directly.
        /// </summary>
        private readonly DispatcherTimer _recTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly DispatcherTimer _streamInfoTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly DispatcherTimer _positionUpdate = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly string _playerCropVideo = LanguageManager.GetLanguageValue("TextCrop");
        private readonly string _contextMenuAspectDefault = LanguageManager.GetLanguageValue("TextAspectDefault");
        private readonly string _playerAspectRatioString = LanguageManager.GetLanguageValue("TextAspectRatio");
        private readonly string _repeatOneString = LanguageManager.GetLanguageValue("TextRepeatOne");
        private readonly string _repeatAllString = LanguageManager.GetLanguageValue("TextRepeatAll");
        private readonly string _repeatOffString = LanguageManager.GetLanguageValue("TextRepeatOff");
        /// <summary>
        /// Replaced by ShowListing. OnPositionUpdate takes the next entry from whatever collection
        /// this holds, so a new listing also decides what plays after the current entry.
        /// </summary>
        private ObservableCollectionEx<M3UEntry> _liveCollectionEntry = new ObservableCollectionEx<M3UEntry>();
        private CancellationTokenSource _magCancelToken;
        /// <summary>
        /// Created by RenderFrame to match the video size, and dropped by RemovePreview so the next
        /// frame builds a fresh one.
        /// </summary>
        private WriteableBitmap _videoBitmap;
        private string _cropVideo;
        private string _lastAspectRatio;

        public LocalPlayer()
        {
            Instance = this;
            InitializeComponent();
            DataContext = this;
            _recTimer.Tick += OnRecTimerOnTick;
            _streamInfoTimer.Tick += (s, e) => _player.ShowInfo();
            _positionUpdate.Tick += OnPositionUpdate;
            // Drawing is queued onto the page's dispatcher because RenderFrame touches the bitmap
            // and VideoImage, which belong to the UI thread.
            _player.FrameReady += () => Dispatcher.InvokeAsync(RenderFrame);
            Loaded += OnLoaded;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public M3UEntry CurrentEntry { get; private set; }
        public bool IsLogoEnabled { get; set; } = true;
        public bool ToggleIsPlaying { get; set; }
        public bool IsCaptureInProgress { get; set; }
        public RepeatEnum RepeatMode { get; set; }

        /// <summary>A short message over the video; it may be set from any thread and clears after 4 s.</summary>
        public string NotificationMessage
        {
            get;
            set
            {
                SetField(ref field, value);
                // Each non-null message starts its own delayed clear.
                if (value != null)
                    _ = ClearNotificationLater(value);
            }
        }

        public string EpgNotification { get; set => SetField(ref field, value); }
        /// <summary>The title of what plays.</summary>
        public string TrackInfo { get; set => SetField(ref field, value); }
        public bool IsBuffering { get; set => SetField(ref field, value); }
        public Visibility MediaLoadedVisibility { get; set => SetField(ref field, value); } = Visibility.Collapsed;
        public string DurationTime { get; set => SetField(ref field, value); } = "--:--:--";
        public string PositionTime { get; set => SetField(ref field, value); } = "--:--:--";

        /// <summary>Shows the entries in the playlist panel with the entry selected.</summary>
        public void ShowListing(IEnumerable<M3UEntry> entries, M3UEntry entry)
        {
            _liveCollectionEntry = new ObservableCollectionEx<M3UEntry>(entries);
            ShowPlaylist(entry);
            RightPanel.Visibility = Visibility.Visible;
        }

        /// <summary>Restores the saved repeat mode, clock corner and picture values.</summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var config = MainWindow.ConfigMng.Instance;
            RepeatMode = (RepeatEnum)config.RepeatMode;
            // One picks the RepeatOne icon, All picks RepeatAll, and any other value, including
            // one outside the enum, picks RepeatZero.
            RepeatPath.Data = GetStoryboardResource<Geometry>(RepeatMode == RepeatEnum.One ? "RepeatOne" : RepeatMode == RepeatEnum.All ? "RepeatAll" : "RepeatZero");
            // Only 0 to 3 select a clock menu item, applied by reusing that item's click handler;
            // other stored values leave the clock as it is.
            if (config.DigitalClockAlignment is >= 0 and < 4)
                DClockMenu_Click(DigClock.ContextMenu.Items[config.DigitalClockAlignment], e);

            ContrastSlider.Value = config.Contrast;
            BrightnessSlider.Value = config.Brightness;
            SaturationSlider.Value = config.Saturation;
            HueSlider.Value = config.Hue;
            PlayerPage.Focus();
        }

        /// <summary>Plays the entry, marking it current in the playlist panel.</summary>
        private void PlayLocationFile(M3UEntry entry)
        {
            // Current before it is selected, so the panel's SelectionChanged does not play it again.
            CurrentEntry = entry;
            ShowPlaylist(entry);
            PlayAsync(entry);
        }

        private void ShowPlaylist(M3UEntry entry)
        {
            Playlist.ItemsSource = _liveCollectionEntry;
            Playlist.SelectedItem = entry;
            Playlist.ScrollIntoView(entry);
        }

        private async void PlayAsync(M3UEntry entry)
        {
            // Stopped first so that a tick during loading can't read the new media as ended and
            // skip to the next entry.
            _positionUpdate.Stop();
            CurrentEntry = entry;
            TrackInfo = entry.Title;
            EpgNotification = null;
            IsBuffering = true;
            // Play runs on the thread pool so a slow open does not block the UI; the code after
            // the await runs back on the UI thread.
            await Task.Run(() => _player.Play(entry.Url));
            IsBuffering = false;
            ItemSubDownload.IsEnabled = true;
            AspectMenu.IsEnabled = true;
            CropMenu.IsEnabled = true;
            MenuRecording.IsEnabled = true;
            MediaLoadedVisibility = Visibility.Visible;
            ToggleIsPlaying = true;
            LogoImg.Source = entry.Logo;
            LogoImg.Visibility = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
            var config = MainWindow.ConfigMng.Instance;
            // The player takes whole numbers, so a stored 12.7 becomes 12 and -3.9 becomes -3.
            _player.Contrast = (long)config.Contrast;
            _player.Brightness = (long)config.Brightness;
            _player.Saturation = (long)config.Saturation;
            _player.Hue = (long)config.Hue;
            _positionUpdate.Start();
            var m3u = MainWindow.M3ULive;
            // Only playlists with a guide URL are ZPlayer. The first lookup may download and parse
            // the whole XMLTV file, so it also runs on the pool.
            if (m3u?.EpgType == EpgItemType.ZPlayer)
                EpgNotification = await Task.Run(() => MainWindow.Zepg.GetCurrentTitle(m3u.EpgUrl, entry.Id));
        }

        /// <summary>Moves the slider and times; when the entry has ended, plays on as RepeatMode says.</summary>
        private void OnPositionUpdate(object sender, EventArgs e)
        {
            // While media is loaded, the tick only updates the display; once IsMediaLoaded turns
            // false, the entry counts as ended and the code below chooses what follows.
            if (_player.IsMediaLoaded)
            {
                var duration = _player.Duration;
                var position = _player.PositionSeconds;
                // At least 1, so a zero duration still leaves the slider a usable range.
                VideoSlider.Maximum = Math.Max(1, duration.TotalSeconds);
                VideoSlider.Value = position;
                DurationTime = duration.ToString(@"hh\:mm\:ss");
                PositionTime = TimeSpan.FromSeconds(position).ToString(@"hh\:mm\:ss");
                return;
            }

            _positionUpdate.Stop();
            // Example with entries 0, 1 and 2 and RepeatMode Off: when entry 1 ends, entry 2
            // plays; when entry 2 ends there is no next, so the player resets. With All, entry 2
            // wraps to entry 0; with One, the same entry restarts. A current entry not in the
            // collection (index -1) plays on only under One or All.
            var index = _liveCollectionEntry.IndexOf(CurrentEntry);
            if (RepeatMode == RepeatEnum.One)
                PlayLocationFile(CurrentEntry);
            else if (index != -1 && index + 1 < _liveCollectionEntry.Count)
                PlayLocationFile(_liveCollectionEntry[index + 1]);
            else if (RepeatMode == RepeatEnum.All && _liveCollectionEntry.Count > 0)
                PlayLocationFile(_liveCollectionEntry[0]);
            else
                ResetPlayer();
        }

        /// <summary>Draws mpv's newest frame into the bitmap, made anew when the video size changes.</summary>
        private void RenderFrame()
        {
            var (width, height) = _player.VideoSize;
            if (width <= 0 || height <= 0)
                return;

            // A WriteableBitmap's pixel size is fixed, so a new size needs a new bitmap; assigning
            // it here also switches VideoImage to it.
            if (_videoBitmap == null || _videoBitmap.PixelWidth != width || _videoBitmap.PixelHeight != height)
                VideoImage.Source = _videoBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);

            // Lock hands the back buffer to mpv for writing. The dirty rect is added only when
            // Render reports a frame, and Unlock lets WPF show the change.
            _videoBitmap.Lock();
            if (_player.Render(width, height, _videoBitmap.BackBufferStride, _videoBitmap.BackBuffer))
                _videoBitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));

            _videoBitmap.Unlock();
        }

        /// <summary>Begins recording the stream into a new file of the recordings folder.</summary>
        private void StartRecording()
        {
            // GetCaptureFilePath creates the folder and names the file rec_ plus a timestamp down
            // to milliseconds plus .ts, so recordings started in different milliseconds never
            // share a name.
            var path = MainWindow.ConfigMng.Instance.RecordingsLocation.GetCaptureFilePath("rec_", ".ts");
            _player.StartRecording(path);
            RecStart.IsChecked = true;
            RecordingPulse.IsActive = true;
            RecPath.Fill = GetStoryboardResource<Brush>("RecordingActive");
            NotificationMessage = LanguageManager.GetLanguageValue("TextRecordingStarted") + ": " + path;
        }

        private void TrackInfoClear()
        {
            TrackInfo = null;
        }

        private void ClickTogglePlaylist()
        {
            RightPanel.Visibility = RightPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RemovePreview()
        {
            VideoImage.Source = null;
            // Clearing the field makes the next RenderFrame build a new bitmap rather than draw
            // into one that is no longer shown.
            _videoBitmap = null;
        }

        private T GetStoryboardResource<T>(string key) => (T)Resources[key];

        private static void AddPage(UIElement page) => MainWindow.Instance.PageHost.Children.Add(page);

        private static void RemovePage(UIElement page) => MainWindow.Instance.PageHost.Children.Remove(page);

        /// <summary>
        /// Compares with Equals, so a boxed tag such as an int matches by value; every matching
        /// page is removed.
        /// </summary>
        private static void RemovePageByTag(object tag) => RemovePages(page => Equals(page.Tag, tag));

        private static void RemovePageByName(string name) => RemovePages(page => page.Name == name);

        private static void RemovePages(Func<FrameworkElement, bool> predicate)
        {
            var host = MainWindow.Instance.PageHost.Children;
            // ToList takes a snapshot first, because removing from Children while enumerating it
            // would throw.
            foreach (var page in host.OfType<FrameworkElement>().Where(predicate).ToList())
                host.Remove(page);
        }

        private async Task ClearNotificationLater(string value)
        {
            await Task.Delay(4000);
            // Example: message A is set, then B a second later. A's check at 4 s finds B and
            // leaves it, and B's check clears it at 5 s.
            if (NotificationMessage == value)
                NotificationMessage = null;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; CallerMemberName
        /// supplies the calling property's name, such as TrackInfo.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) => Return();

        private void TogglePlaylist_Click(object sender, RoutedEventArgs e) => ClickTogglePlaylist();

        private void Playlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Playlist.SelectedItem is M3UEntry entry && entry != CurrentEntry)
                PlayLocationFile(entry);
        }
    }
}
