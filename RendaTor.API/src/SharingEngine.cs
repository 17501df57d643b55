/*
 * Runs the host side of a screen-sharing meeting over a Socket.IO connection. StartMeeting creates
 * the meeting through the API, opens a SocketEngine and chains Init, StartStream and SetOverlay
 * through acknowledgements before starting capture. While sharing, a 200 ms timer takes the next
 * captured frame, cuts it into a 12×12 grid plus remainder strips, JPEG-encodes the tiles that
 * differ from a per-slot cache (all of them after a size change) and sends them as ResizeStream or
 * MeetingFrame. A 50 ms timer sends the cursor position, and a 3 s timer stops the meeting when
 * the last server ping is too old. All state is static and touched from timer and socket threads.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Newtonsoft.Json;
using RendaTor.API.DTO;
using RendaTor.Common;
using RendaTor.ImageUtils;
using RendaTor.WinAPI;
using Size = System.Drawing.Size;
using Timer = System.Timers.Timer;

namespace RendaTor.API
{
    public static class SharingEngine
    {
        #region Events
        /// <summary>
        /// MeetingStarted fires inside a socket acknowledgement callback, and MeetingStopped can
        /// fire on the heartbeat timer's thread, so handlers cannot assume the UI thread.
        /// </summary>
        public static event Action MeetingStarting;
        public static event Action MeetingStarted;
        public static event Action MeetingPaused;
        public static event Action MeetingResumed;
        public static event Action MeetingStopping;
        public static event Action MeetingStopped;
        #endregion

        #region Public Properties

        public static int MeetingId { get; set; }
        public static SocketEngine Socket { get; set; }
        public static bool IsMeetingStarted { get; private set; }
        public static bool IsMeetingStarting { get; private set; }
        /// <summary>
        /// True from socket creation in StartMeeting until StopMeeting clears Socket, including
        /// while paused.
        /// </summary>
        public static bool IsMeetingActive => Socket != null;

        public static bool IsMeetingStopping { get; private set; }
        /// <summary>
        /// Set when the meeting starts and by SocketEngine on each server ping; HeartBeatTimer
        /// compares it with the current time.
        /// </summary>
        public static long HeartBeatTimeStamp { get; set; }
        #endregion

        private static readonly Timer SharingTimer;
        private static readonly Timer SharingCursorTimer;
        private static readonly Timer HeartBeatTimer;
        /// <summary>
        /// _prevFrameRect is the rectangle last announced with ResizeStream; _currentFrameRect is
        /// the frame being sent now and the origin for cursor coordinates.
        /// </summary>
        private static Rectangle _prevFrameRect;
        private static Rectangle _currentFrameRect;
        /// <summary>
        /// Raw bytes of the last sent version of each tile slot, used to skip unchanged tiles;
        /// cleared by StopMeeting.
        /// </summary>
        private static readonly List<byte[]> Tiles;
        /// <summary>
        /// 0 or 1, kept as an int so Interlocked.CompareExchange can guard SharingTimer_Elapsed.
        /// </summary>
        private static int _sending;
        /// <summary>
        /// False from StartStream until a ResizeStream is acknowledged; while false, every sending
        /// tick takes the resize path.
        /// </summary>
        private static bool _initialResize;

        /// <summary>
        /// Raised only when InitiateMeetingAsync fails in StartMeeting.
        /// </summary>
        public static event Action<Exception> MeetingError;

        static SharingEngine()
        {
            // The timers are created stopped and StartScreenCapture starts them; the intervals are
            // in milliseconds.
            SharingTimer = new Timer(200);
            SharingCursorTimer = new Timer(50);
            HeartBeatTimer = new Timer(3000);

            Tiles = new List<byte[]>();
            _prevFrameRect = new Rectangle();
            _currentFrameRect = new Rectangle();

            SharingTimer.Elapsed += SharingTimer_Elapsed;
            SharingCursorTimer.Elapsed += SharingCursorTimerOnElapsed;
            HeartBeatTimer.Elapsed += HeartBeatTimer_Elapsed;
        }

        private static void HeartBeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var next = Utils.GetTimeStamp();
            // The TimeSpan constructor reads the difference as 100 ns ticks before it is compared
            // with 70 seconds.
            var diff = new TimeSpan(next - HeartBeatTimeStamp);
            if (diff.TotalSeconds > 70)
                StopMeeting();
        }

        public static async Task StartMeeting()
        {
            MeetingStarting?.Invoke();

            // The same host id is used as the socket query id and as the Init message Id.
            var hostId = UserContext.Current.UserInfo.id.ToString();

            using (var client = new ApiClient())
            {
                var meeting = default(Meeting);
                try
                {
                    meeting = await client.InitiateMeetingAsync(UserContext.Current.UserInfo.bearer, hostId);
                    MeetingId = meeting.Id;
                }
                catch (Exception e)
                {
                    // MeetingStarting has already fired; on this path no socket is opened and
                    // MeetingStarted never follows.
                    MeetingError?.Invoke(e);
                    return;
                }

                // MeetingInfo must be set before the socket callbacks run, because
                // GetStartStreamMessage reads its Id.
                UserContext.Current.MeetingInfo = meeting;
                // Until the first ping arrives, the heartbeat counts from the start.
                HeartBeatTimeStamp = Utils.GetTimeStamp();
                Socket = new SocketEngine(meeting.SocketUrl, hostId);
                Socket.Open();

                Socket.On(SocketEvents.Ready, () =>
                {
                    // Reads Socket once into a local, because StopMeeting on another thread can
                    // set it to null between the check and the use.
                    var socket = Socket;
                    if (socket == null) return;

                    socket.Emit(SocketEvents.Init, initResponse =>
                    {
                        // A failed Init is only logged, and the chain still goes on to
                        // StartStream.
                        if (!initResponse.IsResponseSuccess())
                            Log.Debug($"<{SocketEvents.Init}> failed.");

                        // GetStartStreamMessage is evaluated here, when the Init ack arrives; if
                        // Socket is null by then, the whole call, including building the message,
                        // is skipped.
                        Socket?.Emit(SocketEvents.StartStream, startStreamResponse =>
                        {
                            Log.Debug($"<{SocketEvents.StartStream}>");
                            var result = (startStreamResponse as JObject)?.ToObject<StartStreamResponse>();
                            // A null or unparsable reply also fails this check and is only logged.
                            if (result?.host.status != "connected")
                                Log.Debug($"<{SocketEvents.Init}> failed.");

                            // Registers the overlay with type "mouse", zero coordinates and no
                            // cursor image; later moves go through UpdateOverlay.
                            var overlayMessage = new IconOverlayMessage {Type = "mouse"}.ToJObject();
                            Socket?.Emit(SocketEvents.SetOverlay, overlayMessage);
                            Log.Debug($"<{SocketEvents.SetOverlay}> {overlayMessage}");

                            // Reset so that the first SendTiles after StartStream announces the
                            // frame size with ResizeStream.
                            _initialResize = false;
                            // SendTiles sends nothing while AttendeeListener.Attendees is empty,
                            // so the listener is started before capture.
                            AttendeeListener.Start();
                            AttendeeListener.UpdateAttendees();
                            StartScreenCapture();
                            MeetingStarted?.Invoke();
                        }, GetStartStreamMessage());
                    }, new InitMessage
                    {
                        Id = hostId,
                        Type = "host",
                        DataEncoding = "base64",
                        UserId = UserContext.Current.UserInfo.id,
                        HostAuthToken = meeting.HostAuthToken,
                        MeetingId = meeting.Id.ToString()
                    }.ToJObject());
                });
            }
        }

        /// <summary>
        /// Shared by StartMeeting and ResumeMeeting. IsMeetingStarting is true only while these
        /// start calls run.
        /// </summary>
        private static void StartScreenCapture()
        {
            IsMeetingStarting = true;

            CaptureEngine.Start();
            SharingTimer.Start();

            SharingCursorTimer.Interval = 50;
            SharingCursorTimer.Start();
            HeartBeatTimer.Start();

            IsMeetingStarted = true;
            IsMeetingStarting = false;
        }

        /// <summary>
        /// Temporary stop capturing graph
        /// </summary>
        public static void PauseMeeting()
        {
            // Does nothing unless capture is running, so a second pause is a no-op.
            if (!IsMeetingStarted)
                return;

            CaptureEngine.Stop();
            SharingTimer.Stop();
            SharingCursorTimer.Stop();
            // Start leaves the heartbeat check running while paused; StopMeeting stops it
            // explicitly after calling this.
            HeartBeatTimer.Start();

            IsMeetingStarted = false;
            IsMeetingStarting = false;
            MeetingPaused?.Invoke();
        }

        /// <summary>
        /// Restart meeting after pause
        /// </summary>
        public static void ResumeMeeting()
        {
            // Restarts capture and all three timers without checking any state of its own.
            StartScreenCapture();
            MeetingResumed?.Invoke();
        }

        public static void StopMeeting()
        {
            // The flag is set and MeetingStopping is raised even when no meeting is active; both
            // paths clear the flag again.
            IsMeetingStopping = true;
            MeetingStopping?.Invoke();

            if (!IsMeetingActive)
            {
                IsMeetingStopping = false;
                return;
            }

            PauseMeeting();
            HeartBeatTimer.Stop();
            ManualResetEvent stopped = new ManualResetEvent(false);
            // If the emit fails, SocketEngine returns null and the ack never fires, so the wait
            // below runs the full 2 s.
            Socket.Emit(SocketEvents.StopStream, (object result) => stopped.Set());
            Log.Debug($"<{SocketEvents.StopStream}>");

            // Waits up to 2 s for the server ack, because Close drops whatever is still unsent.
            stopped.WaitOne(2000);

            AttendeeListener.Stop();
            // Once Socket is null, IsMeetingActive is false and later Socket?. calls from pending
            // callbacks do nothing.
            Socket.Close();
            Socket = null;

            IsMeetingStopping = false;

            // With an empty cache and a zero previous rectangle, the next meeting sends every tile
            // and a new ResizeStream.
            Tiles.Clear();
            _prevFrameRect = new Rectangle();
            MeetingStopped?.Invoke();
        }

        private static void SharingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Log.Debug($"SharingTimer_Elapsed ENTER (sending = {_sending})");

            // Guards against overlapping ticks, because System.Timers fires on pool threads and
            // one send can wait up to 2 s. The check and the set are one atomic step.
            if (Interlocked.CompareExchange(ref _sending, 1, 0) == 1)
                return;

            // Exceptions from SendTiles are swallowed, and finally clears the flag in every case
            // so later ticks are not locked out.
            try
            {
                SendTiles();
            }
            catch (Exception)
            {
                // ignore
            }
            finally
            {
                _sending = 0;
            }

            Log.Debug($"SharingTimer_Elapsed LEAVE (sending = {_sending})");
        }

        /// <summary>
        /// Every 50 ms while sharing, sends the cursor position relative to the current frame, and
        /// nothing when GetCursorData returns null; it does not wait for the ack, so updates can
        /// overlap.
        /// </summary>
        private static void SharingCursorTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            var ts = Utils.GetTimeStamp();

            if (CaptureEngine.GetCursorData(_currentFrameRect) is CursorData cursorData)
            {
                var jsonData = cursorData.ToOverlayMessage(ts, _currentFrameRect).ToJObject();
                Log.Debug($"<{SocketEvents.UpdateOverlay}>: {jsonData}.");
                Socket?.Emit(SocketEvents.UpdateOverlay,
                    (object result) =>
                    {
                        Log.Debug(result.IsResponseSuccess() ? "Overlay sent." : "Overlay failed.");
                    },
                    jsonData);
            }
        }

        /// <summary>
        /// Sends at most one captured frame per call and blocks until its ack arrives or 2 s pass.
        /// </summary>
        private static void SendTiles()
        {
            Log.Debug($"SendTiles() ENTER (attendees - {AttendeeListener.Attendees.Any()})");

            // With no attendees, TryDequeue is never reached, so captured frames stay queued
            // instead of being dropped.
            if (!AttendeeListener.Attendees.Any() || !CaptureEngine.SharingDataQueue.TryDequeue(out var imageData))
                return;

            Log.Debug($"SendTiles() imageData - {imageData != null}, resize - {_initialResize}");

            // Keeps the capture's left and top for the cursor timer; SplitRawOnTiles then sets the
            // width and height again from the same data.
            _currentFrameRect = new Rectangle(imageData.Rect.left, imageData.Rect.top, imageData.Rect.Width, imageData.Rect.Height);
            var tiles = SplitRawOnTiles(imageData);

            ManualResetEvent sent = new ManualResetEvent(false);

            // All tiles from one split share one timestamp, so the first tile's value is used;
            // with no tiles, the current time is used.
            long curTime = tiles.Any() ? tiles.First().TimeStamp : Utils.GetTimeStamp();

            // Takes the resize path when the frame's size or position changed, or when no
            // ResizeStream has been acknowledged since StartStream. For example, 1920×1080 after
            // 1280×720 sends ResizeStream with every tile, because SplitRawOnTiles marks all tiles
            // as changed.
            if (_prevFrameRect != _currentFrameRect || !_initialResize)
            {
                Log.Debug(
                    $"#{SocketEvents.ResizeStream} <{SocketEvents.ResizeStream}> Sending {tiles.Count} tiles. TimeStamp: {curTime}. Width: {_currentFrameRect.Width}. Height: {_currentFrameRect.Height}.");

                Socket?.Emit(SocketEvents.ResizeStream,
                    (object result) =>
                    {
                        sent.Set();
                        // _initialResize becomes true only in the ack, so an unacknowledged resize
                        // is sent again on the next tick.
                        _initialResize = true;
                    },
                    new ResizeStreamMessage
                    {
                        Dimension = new StreamDimension { Height = _currentFrameRect.Height, Width = _currentFrameRect.Width },
                        Tiles = tiles.ToArray(),
                        TimeStamp = curTime
                    }.ToJObject());
                Log.Debug(
                    $"#{SocketEvents.ResizeStream} <{SocketEvents.ResizeStream}> Sent {tiles.Count} tiles. TimeStamp: {curTime}. Width: {_currentFrameRect.Width}. Height: {_currentFrameRect.Height}.");

                // Updated right after the emit rather than in the ack; a later tick of the same
                // size reaches the resize path again only through _initialResize.
                _prevFrameRect = _currentFrameRect;
            }
            else
            {
                Log.Debug($"SendTiles() tiles - {tiles.Any()}");

                // No tile changed, so nothing is sent and the wait below is skipped.
                if (!tiles.Any())
                    return;

                Log.Debug($"#{SocketEvents.MeetingFrame} Sending {tiles.Count} tiles. TimeStamp: {curTime}.");

                Socket?.Emit(SocketEvents.MeetingFrame,
                    (object result) =>
                    {
                        sent.Set();
                    },
                    new MeetingFrameMessage
                    {
                        Tiles = tiles.ToArray(),
                        TimeStamp = curTime
                    }.ToJObject());

                Log.Debug($"#{SocketEvents.MeetingFrame} Sent {tiles.Count} tiles. TimeStamp: {curTime}.");
            }

            Log.Debug($"SendTiles LEAVE");

            // Waiting here keeps _sending held, so SharingTimer ticks during the wait are skipped
            // and at most one frame is in flight.
            sent.WaitOne(2000);
        }

        /// <summary>
        /// Splits a raw frame into tiles and encodes only the tiles that changed. Example:
        /// 1925×1080 gives tileWidth 160 with a 5 px last column and tileHeight 90 with no last
        /// row, so 13 columns × 12 rows = 156 slots.
        /// </summary>
        private static List<Tile> SplitRawOnTiles(ImageData data)
        {
            var result = new List<Tile>();
           
            _currentFrameRect.Width = data.Rect.Width;
            _currentFrameRect.Height = data.Rect.Height;
            // When this is true, every tile is re-encoded and its cache slot replaced, whatever
            // its contents.
            bool isResized = _currentFrameRect != _prevFrameRect;

            // A BitsPerPixel of 0 is treated as 32 and written back into data.
            if (data.BitsPerPixel == 0)
                data.BitsPerPixel = 32;

            int bytesPerPixel = data.BitsPerPixel / 8;
            int tileWidth = data.Rect.Width / 12;
            int tileHeight = data.Rect.Height / 12;
            int lastColumnWidth = data.Rect.Width - (tileWidth * 12);
            int lastRowHeight = data.Rect.Height - (tileHeight * 12);

            // Rounds the tile's row length up to a multiple of 4 bytes: 161 px at 3 bytes gives
            // 483, and (483+3)/4·4 = 484.
            int fullDataLineLength = ((tileWidth * bytesPerPixel + 3) / 4) * 4;

            // Every tile buffer has the full tile size, even in the narrower last column or
            // shorter last row; unused bytes stay zero.
            int fullWidthBufferSize = tileWidth * tileHeight * bytesPerPixel;

            GCHandle gcHandle = new GCHandle();

            var timeStamp = Utils.GetTimeStamp();

            // i runs over columns and j over rows; index 12 is the remainder strip, which is
            // skipped when the size divides evenly by 12.
            for (int i = 0; i <= 12; i++)
            {
                if (i == 12 && lastColumnWidth == 0)
                    continue;

                int width = i < 12 ? tileWidth : lastColumnWidth;

                for (int j = 0; j <= 12; j++)
                {
                    if (j == 12 && lastRowHeight == 0)
                        continue;

                    int height = j < 12 ? tileHeight : lastRowHeight;
                    byte[] tileBytes = new byte[fullWidthBufferSize];

                    // Source rows are read as packed with no padding. For a 1925 px width at 4
                    // bytes per pixel, tile (1, 2) starts at (2·90·1925 + 160)·4 = 1386640.
                    int tileOffset = j * tileHeight * data.Rect.Width * bytesPerPixel + i * tileWidth * bytesPerPixel;

                    // Copies width·bytesPerPixel bytes of each source row into the tile, with a
                    // row stride of tileWidth·bytesPerPixel.
                    for (int k = 0; k < height; k++)
                        Array.Copy(data.BitmapBytes, tileOffset + k * data.Rect.Width * bytesPerPixel, tileBytes, k * tileWidth * bytesPerPixel, width * bytesPerPixel);

                    // Each tile has its own cache slot, numbered in the order the loops visit
                    // them, so a first frame fills the cache in slot order.
                    int index = i * (lastRowHeight == 0 ? 12 : 13) + j;
                    // Example: with 1080 rows, so no remainder row, column 12, row 3 uses slot
                    // 12·12+3 = 147.
                    if (Tiles.Count >= index + 1)
                    {
                        if (!isResized && IsEqual(tileBytes, Tiles[index]))
                            continue;

                        Tiles[index] = tileBytes;
                    }
                    else { Tiles.Add(tileBytes); }

                    try
                    {
                        // Pinned so the Bitmap can read the managed array through a raw pointer;
                        // the handle is freed only after the Bitmap is disposed.
                        gcHandle = GCHandle.Alloc(tileBytes, GCHandleType.Pinned);

                        // The buffer is read as 32bpp ARGB with row stride fullDataLineLength,
                        // whatever the source BitsPerPixel.
                        using (var bmp = new Bitmap(width, height, fullDataLineLength, PixelFormat.Format32bppArgb, gcHandle.AddrOfPinnedObject()))
                        {
                            var img = bmp.ToByteArray(ImageFormat.Jpeg);

                            // Left and Top are in frame coordinates: tile (12, 3) of 1925×1080 is
                            // at (1920, 270) and measures 5×90.
                            result.Add(new Tile
                            {
                                Id = "t_" + i + "_" + j,
                                Width = width,
                                Height = height,
                                OriginalWidth = width,
                                OriginalHeight = height,
                                Left = i * tileWidth,
                                Top = j * tileHeight,
                                TimeStamp = timeStamp,
                                ImageBase64 = Convert.ToBase64String(img)
                            });
                        }
                    }
                    finally
                    {
                        gcHandle.Free();
                    }
                }
            }

            // Only frames with at least one changed tile are stamped and passed to StoreFrame.
            if (result.Any())
            {
                data.TimeStamp = timeStamp;
                StoreFrame(data);
            }

            return result;
        }

        /// <summary>
        /// Builds the StartStream payload from ApplicationSettings and UserContext, so both must
        /// already be filled.
        /// </summary>
        private static JObject GetStartStreamMessage()
        {
            var message = new StreamConfiguration
            {
                AskForEmail = false,
                AskForName = ApplicationSettings.AskForName,
                KnockToJoin = ApplicationSettings.KnockToJoin,
                Password = ApplicationSettings.JoinMeetingPassword,
                PasswordRequired = ApplicationSettings.RequirePassword,
                ProvideAudio = ApplicationSettings.IncludeDialInInfo,
                RoomDescription = ApplicationSettings.RoomDescription,
                RoomId = UserContext.Current.AccountInfo.room.id,
                HostContactInfo = new HostContactInfo
                {
                    Name = UserContext.Current.UserInfo.name,
                    Email = UserContext.Current.UserInfo.email,
                    AvatarUrl = string.Empty,
                    MoreInfoUrl = string.Empty,
                    Phone = string.Empty
                }
            };

            // Dial-in details are added only under the same flag that sets ProvideAudio; a null
            // phone number is turned into an empty string before formatting.
            if (ApplicationSettings.IncludeDialInInfo)
                message.DialIn = new DialInInfo()
                {
                    PhoneNumber = Utils.FormatPhoneNumber(ApplicationSettings.DialinPhoneNumber ?? string.Empty),
                    ConfNumber = ApplicationSettings.DialinConfNumber
                };

            // Dimension starts at 1×1, and SendTiles announces the real size with the first
            // ResizeStream. TimeStamp here uses DateTime.Now.Ticks.
            var startMessage = new StartStreamMessage
            {
                Dimension = new StreamDimension { Width = 1, Height = 1 },
                TimeStamp = DateTime.Now.Ticks,
                MeetingId = UserContext.Current.MeetingInfo.Id.ToString(),
                Configuration = message,
            }.ToJObject();

            Log.Debug($"StartStream message: {JsonConvert.SerializeObject(startMessage)}");

            return startMessage;
        }

        /// <summary>
        /// Checks lengths first because memcmp compares only arr1.Length bytes; tile buffers differ
        /// in length only after a size change.
        /// </summary>
        private static bool IsEqual(byte[] arr1, byte[] arr2)
        {
            if (arr1.Length != arr2.Length)
                return false;

            return NativeMethods.memcmp(arr1, arr2, arr1.Length) == 0;
        }

        /// <summary>
        /// Keeps at most one frame per 1000 timestamp units: a frame is dropped when the last
        /// buffered frame is less than 1000 units older.
        /// </summary>
        private static void StoreFrame(ImageData imageData)
        {
            if (FrameBuffer.Instance.Buffer.Any() &&
                imageData.TimeStamp - FrameBuffer.Instance.Buffer.Last().TimeStamp < 1000)
                return;

            FrameBuffer.Instance.Add(new Frame
            {
                Image = imageData.ToJpegBytes(50),
                TimeStamp = imageData.TimeStamp,
            });
        }
    }
}
