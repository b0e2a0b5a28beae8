/*
 * Tests the program's offline rules against temp files and in-memory values: playlist parsing into
 * entries with genre ids and stream types, link and wrap-around index helpers, settings
 * persistence, the scheduler's queue of recording actions, and the guide cache. Each temp file
 * gets a random name in the system temp folder and is left there. SchedulerService is static, so
 * its three scenarios run in order within one test and each ends with an empty queue before the
 * next begins.
 */
using System;
using System.IO;
using System.Threading;
using belreren.Classes;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.M3U.Xtream.Helpers;
using belreren.Scheduling;
using libmpv.Extensions;
using Xunit;

namespace belreren.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Genre tables with ids "10", "20" and "30" that playlist group titles are matched
        /// against. The first test expects " News " to match "10" despite its surrounding spaces.
        /// </summary>
        private static readonly GenreResult[] Live = { new GenreResult { id = "10", title = "News" } };
        private static readonly GenreResult[] Vod = { new GenreResult { id = "20", title = "Action" } };
        private static readonly GenreResult[] Series = { new GenreResult { id = "30", title = "Drama" } };

        /// <summary>
        /// Writes the text under a random GUID name with no extension and returns the path, so
        /// tests never share a file.
        /// </summary>
        public static string TempFile(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Always passes the three fixed genre tables, so expected group ids come only from them.
        /// </summary>
        private static M3UData Read(string location, CancellationToken token = default) => M3UReader.Read(location, Live, Vod, Series, token);

        [Fact]
        public void ReadsEntriesGenresXtreamTypesAndGuide()
        {
            // Mixes \r\n and \n line ends. The display name "News, One" keeps its comma. The
            // expected entries show live paths typed Live, while movie and series paths are typed
            // MagStalkerPortal with "vod" and "series".
            var data = Read(TempFile("#EXTM3U url-tvg=\"http://guide/epg.xml\"\r\n" +
                "#EXTINF:-1 tvg-id=\"news.1\" tvg-logo=\"http://logo/n.png\" group-title=\" News \",News, One\r\nhttp://host/live/1.ts\r\n" +
                "#EXTINF:-1 group-title=\"Action\",Film\nhttp://host/movie/u/p/5.mp4\n" +
                "#EXTINF:-1 group-title=\"Drama\",Show\nhttp://host/series/u/p/6.mp4\n"));

            Assert.Equal("http://guide/epg.xml", data.EpgUrl);
            Assert.Equal(new[]
            {
                new M3ULine("News, One", "http://host/live/1.ts", "news.1", "http://logo/n.png", "10", null, UrlTypeEnum.Live),
                new M3ULine("Film", "http://host/movie/u/p/5.mp4", null, null, "20", "vod", UrlTypeEnum.MagStalkerPortal),
                new M3ULine("Show", "http://host/series/u/p/6.mp4", null, null, "30", "series", UrlTypeEnum.MagStalkerPortal)
            }, data.Entries);
        }

        [Fact]
        public void UnreadableEmptyOrCancelledGivesNothing()
        {
            var list = TempFile("#EXTM3U\n#EXTINF:-1,One\nhttp://host/1.ts\n");
            // A missing file, a list whose entry has no URL, and an already-cancelled token each
            // give null rather than an empty result.
            Assert.Null(Read("/nonexistent-folder/list.m3u"));
            Assert.Null(Read(TempFile("#EXTM3U\n#EXTINF:-1,No url\n")));
            Assert.Null(Read(list, new CancellationToken(true)));
            Assert.Single(Read(list).Entries);
        }

        [Fact]
        public void LinkAndChannelRules()
        {
            // The extension comes from the path before the query, so ".m3u" wins over the "a.b" in
            // the query.
            Assert.Equal(".m3u", "http://host/get.php/list.m3u?user=a.b".SafeExtension());
            // The lowest match among all needles is returned: "%3A%2F%2F" starts at 9, before the
            // later "://".
            Assert.Equal(9, "text http%3A%2F%2Fx://".IndexOfAnyArray(new[] { "://", "%3A%2F%2F" }));
            Assert.Equal(-1, "no link".IndexOfAnyArray(new[] { "://", "%3A%2F%2F" }));
            // Dec below the minimum wraps to the maximum and Inc above it wraps to the minimum;
            // the out-of-range 7 also ends at 4.
            Assert.Equal(4, 0.Dec(0, 4));
            Assert.Equal(0, 4.Inc(0, 4));
            Assert.Equal(4, 7.Dec(0, 4));
        }

        [Fact]
        public void SettingsReadBackAndMissingFileGivesDefaults()
        {
            // A fresh path that does not exist yet, so Load must fall back to a default Settings.
            var config = new ConfigManager { FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json") };
            config.Load();
            Assert.Equal(new Settings().PortalUrl, config.Instance.PortalUrl);
            Assert.Equal(0, config.Instance.RepeatMode);

            config.Instance.RepeatMode = 2;
            config.Instance.Contrast = -12.5;
            config.Instance.Mac = "00:1A:79:AB:CD:EF";
            config.Save();
            // A second manager on the same path shows that the values came from the file and not
            // from the first instance.
            var again = new ConfigManager { FilePath = config.FilePath };
            again.Load();
            Assert.Equal((2, -12.5, "00:1A:79:AB:CD:EF"), (again.Instance.RepeatMode, again.Instance.Contrast, again.Instance.Mac));
        }

        [Fact]
        public void ScheduledActionsComeOnceWhenDue()
        {
            // A start an hour ahead is not due, so the check gives None and the entry stays until
            // cleared.
            SchedulerService.ScheduleRecording(DateTime.Now.AddHours(1), DateTime.Now.AddHours(2));
            Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
            SchedulerService.ClearSchedules();
            Assert.False(SchedulerService.HasScheduledTasks());

            // Both times have passed, yet each check hands out one action, start before stop, and
            // then the queue is empty.
            SchedulerService.ScheduleRecording(DateTime.Now.AddSeconds(-2), DateTime.Now.AddSeconds(-1));
            Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
            Assert.Equal(ScheduledAction.StopRecording, SchedulerService.CheckSchedules());
            Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
            Assert.False(SchedulerService.HasScheduledTasks());

            // Removing the stop action leaves only the start, which is handed out once.
            SchedulerService.ScheduleRecording(DateTime.Now.AddSeconds(-1), DateTime.Now.AddSeconds(-1));
            SchedulerService.RemoveAction(ScheduledAction.StopRecording);
            Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
            Assert.False(SchedulerService.HasScheduledTasks());
        }

        [Fact]
        public void GuideGivesTheChannelsProgrammeOnNowUntilClearAll()
        {
            var path = TempFile(Guide("Morning News"));
            // The cache keeps what it first read for a path, so the rewritten file is not seen
            // until ClearAll.
            var guide = new GuideCache();
            Assert.Equal("Morning News", guide.GetCurrentTitle(path, "news.1"));
            Assert.Null(guide.GetCurrentTitle(path, "sport.1"));

            File.WriteAllText(path, Guide("Evening News"));
            Assert.Equal("Morning News", guide.GetCurrentTitle(path, "news.1"));
            guide.ClearAll();
            Assert.Equal("Evening News", guide.GetCurrentTitle(path, "news.1"));
        }

        /// <summary>
        /// Builds an XMLTV-style guide for channel news.1: one programme that ended an hour ago and
        /// one that runs from an hour ago to an hour ahead, with UTC times and a +0000 offset.
        /// </summary>
        private static string Guide(string title)
        {
            string Time(double hours) => DateTime.UtcNow.AddHours(hours).ToString("yyyyMMddHHmmss") + " +0000";
            return $"<tv><programme channel=\"news.1\" start=\"{Time(-3)}\" stop=\"{Time(-1)}\"><title>Old</title></programme>" +
                $"<programme channel=\"news.1\" start=\"{Time(-1)}\" stop=\"{Time(1)}\"><title>{title}</title></programme></tv>";
        }
    }
}
