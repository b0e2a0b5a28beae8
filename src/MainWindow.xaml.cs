using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using belreren.Classes;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Helpers;
using belreren.Pages.VideoPlayer;

namespace belreren
{
    /// <summary>The window: a left menu and a host for the pages laid over each other.</summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance;
        public static readonly ConfigManager ConfigMng = new ConfigManager();
        public static readonly LogClass Log = new LogClass("player.log");
        public static readonly GuideCache Zepg = new GuideCache();
        public static M3UPlaylist M3ULive;
        public static bool M3ULiveLoaded;
        public static object GuideLivePage;
        public static object MacLibraryPage;
        public static object MacAccountsPage;

        public MainWindow()
        {
            Instance = this;
            ConfigMng.Load();
            XtreamApi.Settings = ConfigMng.Instance;
            MatrixOutput = new MatrixOutput(Log);
            InitializeComponent();
            Closed += (s, e) => ConfigMng.Save();
        }

        /// <summary>The MAC the portal knows this player by.</summary>
        public static string Mac => ConfigMng.Instance.Mac;

        public MatrixOutput MatrixOutput { get; }

        public bool TryEnableOutputs { get; set; } = true;

        public void InitializeLeftMenu()
        {
            LeftMenu.Visibility = Visibility.Visible;
        }

        public Task XtreamVodStreamsPlay(M3UPlaylist m3u, M3UEntry entry, int categoryIndex) => ShowListing(m3u, entry, categoryIndex);

        public Task XtreamSeriesPlay(M3UPlaylist m3u, M3UEntry entry, int categoryIndex) => ShowListing(m3u, entry, categoryIndex);

        /// <summary>
        /// Shows the entries of the entry's stream type in the player's playlist panel: those of
        /// its category, or all of that type when the index is -1.
        /// </summary>
        private Task ShowListing(M3UPlaylist m3u, M3UEntry entry, int categoryIndex)
        {
            var entries = m3u.M3UItems.Where(item => item.StreamType == entry.StreamType && (categoryIndex == -1 || item.GenreId == entry.GenreId));
            LocalPlayer.Instance.ShowListing(entries, entry);
            return Task.CompletedTask;
        }

        private void LocalPlayerMenu_Click(object sender, RoutedEventArgs e)
        {
            LeftMenu.Visibility = Visibility.Collapsed;
            PageHost.Children.Add(new LocalPlayer());
        }
    }
}
