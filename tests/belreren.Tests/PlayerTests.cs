/*
 * Drives one MpvPlayer through a lavfi test source: it loads, renders a frame into an unmanaged
 * buffer, seeks, writes a snapshot and stops, checking the state after each step. WaitFor polls
 * because mpv does this work on its own threads.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using libmpv;
using Xunit;

namespace belreren.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, so it gives up after about 5 s.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100; i++)
            {
                if (condition())
                    return true;

                Thread.Sleep(50);
            }

            return false;
        }

        [Fact]
        public void PlaysRendersSeeksSnapshotsAndStops()
        {
            using var player = new MpvPlayer();
            var frames = 0;
            // FrameReady fires on an mpv thread, hence the interlocked count.
            player.FrameReady += () => Interlocked.Increment(ref frames);
            const string url = "av://lavfi:testsrc=duration=5:size=64x48";
            player.Play(url);
            Assert.True(player.IsMediaLoaded);
            Assert.True(player.IsPlaying);
            Assert.Equal(url, player.CurrentUrl);
            Assert.True(WaitFor(() => player.Duration > TimeSpan.Zero));

            var buffer = Marshal.AllocHGlobal(64 * 48 * 4);
            try
            {
                Assert.True(WaitFor(() => frames > 0 && player.Render(64, 48, 64 * 4, buffer)));
                // The offset 64*4*24 + 4*32 is the pixel at row 24, column 32, the middle of the
                // 64x48 frame; the mask drops the fourth byte, so only the colour counts.
                Assert.NotEqual(0, Marshal.ReadInt32(buffer, 64 * 4 * 24 + 4 * 32) & 0xFFFFFF);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            player.PositionSeconds = 3;
            Assert.True(WaitFor(() => player.PositionSeconds >= 3));

            var snapshot = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            player.TakeSnapshot(snapshot);
            Assert.True(File.Exists(snapshot));
            File.Delete(snapshot);
            Assert.ThrowsAny<Exception>(() => player.TakeSnapshot("/nonexistent-folder/snap.jpg"));

            player.AddSubtitle("/nonexistent-folder/missing.srt");

            player.Stop();
            Assert.False(player.IsMediaLoaded);
            Assert.Equal(string.Empty, player.CurrentUrl);
        }
    }
}
