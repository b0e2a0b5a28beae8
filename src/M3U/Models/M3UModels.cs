/*
 * Plain data for a parsed playlist: M3UPlaylist holds the entries in order together with the
 * guide's URL and kind, and each M3UEntry carries what the player and the playlist panel show and
 * play.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace belreren.M3U.Models
{
    public class M3UPlaylist
    {
        public List<M3UEntry> M3UItems { get; set; } = new List<M3UEntry>();
        public EpgItemType EpgType { get; set; }
        public string EpgUrl { get; set; }
    }

    public class M3UEntry
    {
        /// <summary>
        /// Position in M3UItems, set by M3UManager.GetM3U to the count before each add, so entries
        /// get 0, 1, 2 in order.
        /// </summary>
        public int Index { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string LogoUrl { get; set; }
        public int LogoSize { get; set; }
        public ImageSource Logo { get; set; }
        public Visibility LogoVisible { get; set; }
        /// <summary>The tvg-id that the guide knows the channel by.</summary>
        public string Id { get; set; }
        public string Series { get; set; }
        public string StreamType { get; set; }
        public string Description { get; set; }
        public string GenreId { get; set; }
        public int UseHttpTmpLink { get; set; }
        public UrlTypeEnum UrlType { get; set; }
    }

    public enum UrlTypeEnum
    {
        Live,
        Clipboard,
        MagStalkerPortal
    }
}
