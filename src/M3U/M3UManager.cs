using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using belreren.Extensions;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.M3U.Xtream.Helpers;

namespace belreren.M3U
{
    public enum EpgItemType
    {
        None,
        ZPlayer
    }

    public static class M3UManager
    {
        /// <summary>The portal's live genres.</summary>
        public static ItvTotalInfo itvTotalInfo => XtreamApi.GetGenres("live");

        /// <summary>The account of the MAC, or null when the portal can't be reached.</summary>
        public static MacInfo GetServerMacInfo(string mac) => XtreamApi.GetAccount(mac);

        /// <summary>The index of the genre in the portal's VOD categories, -1 when absent.</summary>
        public static int GetVodStreamCategoryId(string genreId) => CategoryIndex("vod", genreId);

        public static int GetSeriesCategoryId(string genreId) => CategoryIndex("series", genreId);

        /// <summary>
        /// Reads the playlist at the location (file or http(s) URL); null when it can't be read, is
        /// cancelled or has no entry. With loadLogos the tvg-logo images are loaded and shown.
        /// </summary>
        public static M3UPlaylist GetM3U(string mac, string location, IEnumerable<GenreResult> genres, CancellationToken token, bool loadLogos)
        {
            var data = M3UReader.Read(location, genres, Genres("vod"), Genres("series"), token);
            if (data == null)
                return null;

            var playlist = new M3UPlaylist
            {
                EpgUrl = data.EpgUrl,
                EpgType = data.EpgUrl == null ? EpgItemType.None : EpgItemType.ZPlayer
            };

            foreach (var line in data.Entries)
            {
                if (token.IsCancellationRequested)
                    return null;

                playlist.M3UItems.Add(new M3UEntry
                {
                    Index = playlist.M3UItems.Count,
                    Title = line.Title,
                    Url = line.Url,
                    LogoUrl = line.LogoUrl,
                    LogoSize = XtreamApi.Settings.LogoSize,
                    Logo = loadLogos ? LoadLogo(line.LogoUrl) : null,
                    LogoVisible = loadLogos ? Visibility.Visible : Visibility.Collapsed,
                    Id = line.TvgId,
                    StreamType = line.StreamType,
                    GenreId = line.GenreId,
                    UrlType = line.UrlType
                });
            }

            return playlist;
        }

        private static int CategoryIndex(string type, string genreId) => XtreamApi.GetGenres(type).results.FindIndex(genre => genre.id == genreId);

        private static List<GenreResult> Genres(string type) =>
            XtreamApi.GetGenres(type).results.Select(genre => new GenreResult { id = genre.id, title = genre.name.Clean() }).ToList();

        /// <summary>A frozen image of the logo, so the UI thread can show it; null when there is none.</summary>
        private static ImageSource LoadLogo(string url)
        {
            try
            {
                var bytes = url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? XtreamApi.GetBytes(url) : File.ReadAllBytes(url);
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
