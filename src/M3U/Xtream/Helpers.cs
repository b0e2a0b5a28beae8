using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using belreren.Classes;
using libmpv.Extensions;
using belreren.Extensions;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Xtream.Helpers
{
    /// <summary>The HTTP/JSON calls to the portal, update and subtitle services named in the settings.</summary>
    public static class XtreamApi
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>Handed over by MainWindow at start.</summary>
        public static Settings Settings { get; set; } = new Settings();

        public static string GetString(string url) => Client.GetStringAsync(url).GetAwaiter().GetResult();

        public static byte[] GetBytes(string url) => Client.GetByteArrayAsync(url).GetAwaiter().GetResult();

        /// <summary>The answer as T, or null when the service can't be reached or answers otherwise.</summary>
        public static T GetJson<T>(string url) where T : class
        {
            try
            {
                return JsonSerializer.Deserialize<T>(GetString(url));
            }
            catch
            {
                return null;
            }
        }

        public static MacInfo GetAccount(string mac) => GetJson<MacInfo>($"{Settings.PortalUrl}/account?mac={Uri.EscapeDataString(mac)}");

        /// <summary>The live, vod or series categories; none when the portal can't be reached.</summary>
        public static ItvTotalInfo GetGenres(string type) => GetJson<ItvTotalInfo>($"{Settings.PortalUrl}/genres?type={type}") ?? new ItvTotalInfo();

        public static UpdateInfo GetUpdate(string mac) => GetJson<UpdateInfo>($"{Settings.UpdateUrl}/version?mac={Uri.EscapeDataString(mac)}");

        public static List<SubtitleResult> SearchSubtitles(string text) =>
            GetJson<List<SubtitleResult>>($"{Settings.SubtitlesUrl}/search?q={Uri.EscapeDataString(text ?? string.Empty)}") ?? new List<SubtitleResult>();

        /// <summary>Saves the subtitle under the temp folder and returns its path.</summary>
        public static string DownloadSubtitle(SubtitleResult subtitle)
        {
            var path = Path.Combine(Path.GetTempPath(), subtitle.id.SafeFileName() + ".srt");
            File.WriteAllText(path, GetString($"{Settings.SubtitlesUrl}/download?id={Uri.EscapeDataString(subtitle.id)}"));
            return path;
        }
    }

    public record M3ULine(string Title, string Url, string TvgId, string LogoUrl, string GenreId, string StreamType, UrlTypeEnum UrlType);

    public record M3UData(List<M3ULine> Entries, string EpgUrl);

    public static class M3UReader
    {
        /// <summary>The text of a file or an http(s) URL, or null when it can't be read.</summary>
        public static string ReadText(string location)
        {
            try
            {
                return location.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? XtreamApi.GetString(location) : File.ReadAllText(location);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses an M3U playlist; null when it can't be read, the token is cancelled or it holds
        /// no entry. Xtream /movie/ and /series/ URLs take their genre from that type's categories.
        /// </summary>
        public static M3UData Read(string location, IEnumerable<GenreResult> genres, IEnumerable<GenreResult> vodGenres, IEnumerable<GenreResult> seriesGenres, CancellationToken token)
        {
            var text = ReadText(location);
            if (text == null)
                return null;

            string epgUrl = null;
            string info = null;
            var entries = new List<M3ULine>();
            foreach (var raw in text.Split('\n'))
            {
                if (token.IsCancellationRequested)
                    return null;

                var line = raw.Trim();
                if (line.StartsWith("#EXTM3U"))
                {
                    epgUrl = Attribute(line, "url-tvg") ?? Attribute(line, "x-tvg-url");
                }
                else if (line.StartsWith("#EXTINF"))
                {
                    info = line;
                }
                else if (info != null && line.Length > 0 && line.StartsWith("#") == false)
                {
                    // The title follows the first comma after the last quoted attribute.
                    var title = info.Substring(info.IndexOf(',', info.LastIndexOf('"') + 1) + 1).Trim();
                    var group = (Attribute(info, "group-title") ?? string.Empty).Clean();
                    var streamType = line.Contains("/movie/") ? "vod" : line.Contains("/series/") ? "series" : null;
                    var list = streamType == "vod" ? vodGenres : streamType == "series" ? seriesGenres : genres;
                    var genreId = list.FirstOrDefault(genre => string.Equals(genre.title, group, StringComparison.OrdinalIgnoreCase))?.id;
                    entries.Add(new M3ULine(title, line, Attribute(info, "tvg-id"), Attribute(info, "tvg-logo"), genreId, streamType,
                        streamType == null ? UrlTypeEnum.Live : UrlTypeEnum.MagStalkerPortal));
                    info = null;
                }
            }

            return entries.Count == 0 ? null : new M3UData(entries, epgUrl);
        }

        private static string Attribute(string line, string name)
        {
            var match = Regex.Match(line, name + "=\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
