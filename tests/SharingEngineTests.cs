/*
 * Drives the static SharingEngine through a meeting on the node server while a viewer joins over a
 * socket.io websocket and queues every event it receives. StartWithAttendee signs in, connects the
 * viewer to the signed-in account's room, then starts the meeting and waits for MeetingStarted.
 * Next takes queued events until one with the wanted name arrives and drops the rest. The first
 * test covers tiling the primary screen into a 12 by 12 grid plus remainder column and row, the
 * cursor overlay, frames driven by changes, pause, resume and stop. The second covers the
 * heartbeat timeout and the lost-connection event. Dispose stops the meeting so the static engine
 * starts idle in the next test.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using RendaTor.API;
using RendaTor.Common;
using Xunit;
using Cursor = System.Windows.Forms.Cursor;
using Screen = System.Windows.Forms.Screen;

namespace RendaTor.Tests
{
    /// <summary>
    /// Shares this machine's screen (Xvfb in the test command) with an attendee that joins
    /// through the stand-in, and reads what the attendee receives.
    /// </summary>
    [Collection("service")]
    public class SharingEngineTests : IDisposable
    {
        /// <summary>
        /// Socket callbacks add events on their own threads, and the test thread takes them with a
        /// timeout.
        /// </summary>
        private readonly BlockingCollection<(string Event, JObject Data)> _received = new BlockingCollection<(string, JObject)>();
        private readonly ServiceFixture _service;
        private Socket _attendee;

        public SharingEngineTests(ServiceFixture service)
        {
            _service = service;
        }

        public void Dispose()
        {
            SharingEngine.StopMeeting();
            _attendee?.Close();
        }

        private async Task StartWithAttendee(Service service)
        {
            service.UseForApi();
            using (var client = new ApiClient())
                await ApiClientTests.SignIn(client);

            _attendee = IO.Socket(service.Url, new IO.Options
            {
                ForceNew = true,
                Transports = System.Collections.Immutable.ImmutableList.Create("websocket"),
                QueryString = $"role=viewer&room={UserContext.Current.AccountInfo.room.room_id}&name=Viewer"
            });
            // The foreach variable is fresh on each pass, so each handler records its own event
            // name.
            foreach (var name in new[] { SocketEvents.ResizeStream, SocketEvents.MeetingFrame, SocketEvents.UpdateOverlay, SocketEvents.StopStream })
                _attendee.On(name, data => _received.Add((name, data as JObject)));

            var started = new TaskCompletionSource<bool>();
            Action onStarted = () => started.TrySetResult(true);
            // The handler is attached before StartMeeting so that an early MeetingStarted is not
            // missed.
            SharingEngine.MeetingStarted += onStarted;
            await SharingEngine.StartMeeting();
            Assert.True(await Task.WhenAny(started.Task, Task.Delay(10000)) == started.Task, "the meeting did not start");
            SharingEngine.MeetingStarted -= onStarted;
        }

        private JObject Next(string eventName, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            // The remaining time is recomputed for each take and clamped at zero; events with
            // other names are discarded for good.
            while (_received.TryTake(out var item, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (item.Event == eventName)
                    return item.Data;
            return null;
        }

        private static string[] TileIds(JObject message) => message["tiles"].Select(t => (string)t["id"]).ToArray();

        [Fact]
        public async Task SharesTilesCursorAndFollowsPauseResumeAndStop()
        {
            await StartWithAttendee(_service.Main);
            var pingStamp = SharingEngine.HeartBeatTimeStamp;
            var screen = Screen.PrimaryScreen.Bounds;
            // For a 1030-pixel-wide screen, tileWidth is 85 and 12 columns cover 1020 pixels; the
            // 10-pixel remainder adds a thirteenth column.
            int tileWidth = screen.Width / 12, tileHeight = screen.Height / 12;
            int columns = 12 + (screen.Width % 12 > 0 ? 1 : 0), rows = 12 + (screen.Height % 12 > 0 ? 1 : 0);
            // The window placed below straddles the remainder column only if that column is at
            // least 4 pixels wide.
            Assert.True(screen.Width % 12 >= 6, "the test command gives a screen with a remainder column of 6 pixels or more");

            var resize = Next(SocketEvents.ResizeStream);
            Assert.Equal(screen.Width, (int)resize["dimensions"]["width"]);
            // Each tile of the grid, remainder column and row included, has its own id in the
            // resize message.
            Assert.Equal(columns * rows, TileIds(resize).Distinct().Count());
            // No frame is expected while nothing on the screen changes.
            Assert.Null(Next(SocketEvents.MeetingFrame, 1000));

            Cursor.Position = new System.Drawing.Point(100, 50);
            JObject overlay;
            // Overlays from earlier cursor positions are skipped; coordinates are relative to the
            // screen origin.
            do overlay = Next(SocketEvents.UpdateOverlay);
            while (overlay != null && (int)overlay["x"] != 100 - screen.Left);
            Assert.Equal(50 - screen.Top, (int)overlay["y"]);

            // A small window across the last full column and the remainder column of row 2.
            var changed = new[] { "t_11_2", "t_12_2" };
            // The 8 by 8 window starts 4 pixels left of the remainder column, inside row 2; with
            // tileWidth 85 it covers x 1016 to 1023 and so crosses x 1020.
            var window = Process.Start("xlogo", $"-geometry 8x8+{12 * tileWidth - 4}+{2 * tileHeight + 2}");
            try
            {
                var sent = new string[0];
                // The changed tiles may arrive over several frames, so frames are gathered until
                // both have been seen.
                while (!changed.All(sent.Contains))
                {
                    var frame = Next(SocketEvents.MeetingFrame);
                    Assert.NotNull(frame);
                    // Subset(expected, actual) requires each frame to hold only changed tiles.
                    Assert.Subset(changed.ToHashSet(), TileIds(frame).ToHashSet());
                    sent = sent.Concat(TileIds(frame)).ToArray();
                }

                // Pausing before the window is killed means closing the window changes the screen
                // while paused, and no frame may follow.
                SharingEngine.PauseMeeting();
            }
            finally
            {
                window.Kill();
            }
            Assert.Null(Next(SocketEvents.MeetingFrame, 1500));

            SharingEngine.ResumeMeeting();
            // After resuming, the change from closing the window is sent, again only in those two
            // tiles.
            var afterResume = Next(SocketEvents.MeetingFrame);
            Assert.NotNull(afterResume);
            Assert.Subset(changed.ToHashSet(), TileIds(afterResume).ToHashSet());
            // The shared server pings every second, so answered pings move the heartbeat stamp
            // forward during the test.
            Assert.True(SharingEngine.HeartBeatTimeStamp > pingStamp, "the service's pings were answered");

            var stopped = false;
            Action onStopped = () => stopped = true;
            SharingEngine.MeetingStopped += onStopped;
            // MeetingStopped is expected to be raised before StopMeeting returns, since it is
            // checked right after.
            SharingEngine.StopMeeting();
            SharingEngine.MeetingStopped -= onStopped;
            Assert.True(stopped);
            Assert.NotNull(Next(SocketEvents.StopStream));
            Assert.False(SharingEngine.IsMeetingActive);
        }

        [Fact]
        public async Task StopsWhenPingsCeaseAndReportsALostConnection()
        {
            // A 600-second ping interval means no ping refreshes the heartbeat during this test.
            using (var service = new Service("0.0.0", 600))
            {
                await StartWithAttendee(service);
                var stopped = new TaskCompletionSource<bool>();
                Action onStopped = () => stopped.TrySetResult(true);
                SharingEngine.MeetingStopped += onStopped;
                // Moves the heartbeat 71 seconds into the past in ticks; the engine is then
                // expected to stop the meeting within 5 seconds.
                SharingEngine.HeartBeatTimeStamp = Utils.GetTimeStamp() - TimeSpan.FromSeconds(71).Ticks;
                var stoppedInTime = await Task.WhenAny(stopped.Task, Task.Delay(5000)) == stopped.Task;
                SharingEngine.MeetingStopped -= onStopped;
                Assert.True(stoppedInTime, "the meeting did not stop");

                // A second meeting on the same server, so the socket is live when the server goes
                // away.
                await StartWithAttendee(service);
                var lost = new ManualResetEventSlim();
                SharingEngine.Socket.ConnectionLost += (s, e) => lost.Set();
                // Kills the node process; the later Dispose from using runs Kill again, and the
                // resulting exception is ignored.
                service.Dispose();
                Assert.True(lost.Wait(5000), "ConnectionLost was not raised");
            }
        }
    }
}
