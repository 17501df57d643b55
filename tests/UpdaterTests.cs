/*
 * Checks the updater against appcast feeds served by the shared node server and against a port
 * where the test runs no server. Check points the static Updater at a URL and turns whichever of
 * the three callbacks fires first into a string. It always uninitializes, so the next check starts
 * afresh.
 */
using System.Threading.Tasks;
using RendaTor.AutoUpdate;
using Xunit;

namespace RendaTor.Tests
{
    [Collection("service")]
    public class UpdaterTests
    {
        private readonly ServiceFixture _service;

        public UpdaterTests(ServiceFixture service)
        {
            _service = service;
        }

        private static string Check(string url)
        {
            var answer = new TaskCompletionSource<string>();
            Updater.AppcastUrl = url;
            Updater.Initialize();
            try
            {
                Updater.CheckForUpdates(() => answer.TrySetResult("not found"), () => answer.TrySetResult("found"), () => answer.TrySetResult("error"));
                // Wait blocks for up to 15 seconds and returns false if no callback fired.
                Assert.True(answer.Task.Wait(15000), "the updater did not answer");
                return answer.Task.Result;
            }
            finally
            {
                Updater.Uninitialize();
            }
        }

        [Fact]
        public void FindsNothingNewerInTheFeedAndReportsAFeedThatDoesNotAnswer()
        {
            Assert.Equal("not found", Check(_service.Main.Url + "updates/current.xml"));
            // The application is the test host (version 15), which is past newer.xml's 9.9.0.
            Assert.Equal("not found", Check(_service.Main.Url + "updates/newer.xml"));
            // Loopback port 9 gets no answer during the test, so the updater reports an error.
            Assert.Equal("error", Check("http://127.0.0.1:9/updates/current.xml"));
        }
    }
}
