/*
 * Runs the portal and subtitle service calls over HTTP against a stub server. xUnit builds a new
 * instance for each test, so each one gets its own server and resets the static XtreamApi.Settings
 * to that server's portal and subtitle addresses.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using belreren.Classes;
using belreren.M3U;
using belreren.M3U.Xtream.Helpers;
using Xunit;

namespace belreren.Tests
{
    /// <summary>The program's service calls against the stand-in server, started here on a free loopback port.</summary>
    public class ServiceTests : IDisposable
    {
        private readonly HttpListener _server;

        public ServiceTests()
        {
            // Port 0 makes the OS choose a free port; the probe is stopped so the stub can bind to
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _server = StubServer.Start(address);
            XtreamApi.Settings = new Settings { PortalUrl = address + "portal", SubtitlesUrl = address + "subs" };
        }

        public void Dispose() => _server.Close();

        [Fact]
        public void PortalAccountsAndCategories()
        {
            // An unregistered MAC gets an account with auth 0 instead of null.
            Assert.Equal(0, M3UManager.GetServerMacInfo("00:1A:79:00:00:99").UserInfo.auth);
            StubServer.Register("00:1A:79:12:34:56", "http://127.0.0.1/billing");
            var account = M3UManager.GetServerMacInfo("00:1A:79:12:34:56");
            Assert.Equal((1, "http://127.0.0.1/billing"), (account.UserInfo.auth, account.BillingLink));
            Assert.Equal(1, M3UManager.GetVodStreamCategoryId("21"));
            Assert.Equal(-1, M3UManager.GetVodStreamCategoryId("99"));

            // With the server closed the request fails, and GetServerMacInfo gives null.
            _server.Close();
            Assert.Null(M3UManager.GetServerMacInfo("00:1A:79:12:34:56"));
        }

        [Fact]
        public void SubtitleSearchFindsTheTitleAndDownloadsItsText()
        {
            var found = XtreamApi.SearchSubtitles("night harbor");
            Assert.Equal("Night Harbor 2019", Assert.Single(found).title);
            var path = XtreamApi.DownloadSubtitle(found[0]);
            Assert.Contains("The harbor lights are out tonight.", File.ReadAllText(path));
        }
    }
}
