/*
 * Finds which programme an XMLTV guide lists as on now for a channel, fetching and parsing each
 * guide URL once and caching the parsed document by URL. The lock covers only the lookup, fetch
 * and parse; the search over programme elements runs outside it on the cached document. A failed
 * read or parse is not cached, so the next call tries again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using belreren.M3U.Xtream.Helpers;

namespace belreren.Classes
{
    /// <summary>The XMLTV guides of the playlists, read once and kept until ClearAll.</summary>
    public class GuideCache
    {
        private readonly Dictionary<string, XDocument> _guides = new Dictionary<string, XDocument>();

        /// <summary>The title of the channel's programme on now, or null.</summary>
        public string GetCurrentTitle(string guideUrl, string channelId)
        {
            if (guideUrl == null || channelId == null)
                return null;

            XDocument guide;
            lock (_guides)
            {
                // The fetch happens inside the lock, so concurrent callers wait for one download
                // to finish.
                if (_guides.TryGetValue(guideUrl, out guide) == false)
                {
                    var text = M3UReader.ReadText(guideUrl);
                    if (text == null)
                        return null;

                    try
                    {
                        _guides[guideUrl] = guide = XDocument.Parse(text);
                    }
                    catch (System.Xml.XmlException)
                    {
                        return null;
                    }
                }
            }

            var now = DateTimeOffset.Now;
            // A programme running from 19:00 to 20:00 matches at 19:30 but not at 20:00, because
            // the stop time is exclusive.
            return guide.Root?.Elements("programme")
                .Where(p => (string)p.Attribute("channel") == channelId && Time(p, "start") <= now && now < Time(p, "stop"))
                .Select(p => (string)p.Element("title"))
                .FirstOrDefault();
        }

        public void ClearAll()
        {
            lock (_guides)
            {
                _guides.Clear();
            }
        }

        /// <summary>An XMLTV time such as "20261213193000 +0000"; one it can't read is never on now.</summary>
        private static DateTimeOffset Time(XElement programme, string name) =>
            DateTimeOffset.TryParseExact((string)programme.Attribute(name), "yyyyMMddHHmmss zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time) ? time : DateTimeOffset.MaxValue;
    }
}
