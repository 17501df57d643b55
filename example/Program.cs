/*
 * Picks one of two jobs from the argument count and the first word, and returns the process exit
 * code. Code 2 means bad usage, and the update job returns 1 when its check failed or got no
 * answer. The update job turns the updater's three callbacks into a single awaited answer. The
 * meeting job signs in, connects SharingEngine's events to console output and a stop signal, and
 * then starts, waits for and stops the meeting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RendaTor.API;
using RendaTor.AutoUpdate;
using RendaTor.Common;

namespace RendaTor.Example
{
    /// <summary>
    /// Runs the library's jobs from the command line:
    ///   update APPCAST_URL                          asks the updater whether the feed offers a newer version
    ///   meeting SERVICE_URL EMAIL PASSWORD SECONDS  signs in, shares the screen for SECONDS, stops
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "update")
                return CheckForUpdate(args[1]);
            // A SECONDS value that is not numeric makes int.Parse throw FormatException here,
            // instead of printing the usage line.
            if (args.Length == 5 && args[0] == "meeting")
                return RunMeeting(args[1], args[2], args[3], int.Parse(args[4])).GetAwaiter().GetResult();

            Console.Error.WriteLine("usage: RendaTor.Example.exe update APPCAST_URL | meeting SERVICE_URL EMAIL PASSWORD SECONDS");
            return 2;
        }

        private static int CheckForUpdate(string url)
        {
            var answer = new TaskCompletionSource<string>();
            Updater.AppcastUrl = url;
            Updater.Initialize();
            Updater.CheckForUpdates(() => answer.TrySetResult("No update was found."),
                () => answer.TrySetResult("An update was found."),
                () => answer.TrySetResult("The update check failed."));
            // Waits at most 30000 ms for any callback. Because each callback sets a fixed string,
            // the exit code below tests for the failure text rather than a separate flag.
            Console.WriteLine(answer.Task.Wait(30000) ? answer.Task.Result : "The updater did not answer.");
            Updater.Uninitialize();
            // Gives 0 when an answer arrived and it is not the failure text, which covers both no
            // update and an update found. Gives 1 on failure or when no answer arrived.
            return answer.Task.IsCompleted && answer.Task.Result != "The update check failed." ? 0 : 1;
        }

        private static async Task<int> RunMeeting(string serviceUrl, string email, string password, int seconds)
        {
            ApplicationSettings.ApiUrl = serviceUrl.EndsWith("/") ? serviceUrl : serviceUrl + "/";
            using (var client = new ApiClient())
            {
                var login = await client.LoginAsync(email, password);
                await UserContext.Current.Initialize(login, client);
            }
            Console.WriteLine($"Signed in as {UserContext.Current.UserInfo.name}; room {UserContext.Current.AccountInfo.room.room_id}; trial days left {UserContext.Current.TrialDaysLeft:0}");
            EventCollector.TrackApplicationEvent(TrackingEvents.UserSignIn);

            // The handlers are attached before StartMeeting, so no event raised while the meeting
            // starts is missed.
            var stopped = new ManualResetEventSlim();
            SharingEngine.MeetingStarting += () => Console.WriteLine("MeetingStarting");
            SharingEngine.MeetingStarted += () => Console.WriteLine($"MeetingStarted (meeting {SharingEngine.MeetingId})");
            SharingEngine.MeetingStopping += () => Console.WriteLine("MeetingStopping");
            SharingEngine.MeetingStopped += () => { Console.WriteLine("MeetingStopped"); stopped.Set(); };
            SharingEngine.MeetingError += e => { Console.WriteLine($"MeetingError: {e.Message}"); stopped.Set(); };

            await SharingEngine.StartMeeting();
            // Returns early if MeetingStopped or MeetingError fires before SECONDS have passed.
            // StopMeeting is called in either case.
            stopped.Wait(TimeSpan.FromSeconds(seconds));
            SharingEngine.StopMeeting();
            EventCollector.Flush();
            return 0;
        }
    }
}
