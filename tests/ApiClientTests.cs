/*
 * Integration tests that drive ApiClient, UserContext, ApplicationSettings and EventCollector
 * against the service from the shared "service" fixture. Most tests register a new user with a
 * random address, so accounts never collide between tests. SignIn also makes that user the current
 * UserContext for the calls that follow. Some tests check what reached the service by reading its
 * output lines, and some change global settings such as ApplicationSettings.ApiUrl.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RendaTor.API;
using RendaTor.API.DTO;
using RendaTor.Common;
using Xunit;

namespace RendaTor.Tests
{
    [Collection("service")]
    public class ApiClientTests
    {
        private readonly ServiceFixture _service;

        public ApiClientTests(ServiceFixture service)
        {
            _service = service;
            // xUnit creates a new instance for each test, so this runs before every test and
            // undoes any earlier redirection of the API, such as the offline case or the
            // old-version service.
            service.Main.UseForApi();
        }

        internal static async Task<(string Email, LoginResponse Login)> Register(ApiClient client, string name = "Ann Host")
        {
            // A GUID in "N" form is 32 hex digits, which keeps each address unique so registration
            // never meets the taken-email error.
            var email = $"{Guid.NewGuid():N}@example.test";
            var login = await client.RegisterNewUser(email, name, "secret1");
            Assert.Null(login.error);
            // Registration reports failure in the error field rather than by throwing, which is
            // why the field is checked here.
            return (email, login);
        }

        internal static async Task SignIn(ApiClient client, string name = "Ann Host")
        {
            var (_, login) = await Register(client, name);
            await UserContext.Current.Initialize(login, client);
        }

        [Fact]
        public async Task SignInWithPasswordOrTokenAndItsErrors()
        {
            using (var client = new ApiClient())
            {
                var (email, registered) = await Register(client);

                var byPassword = await client.LoginAsync(email, "secret1");
                Assert.Equal(registered.user.id, byPassword.user.id);
                // A null email and password together with the bearer from the password login sign
                // in by token alone.
                var byToken = await client.LoginAsync(null, null, byPassword.user.bearer);
                Assert.Equal(email, byToken.user.email);

                // A non-ASCII name and password must survive the round trip to the service, so the
                // same password still logs in.
                var accented = $"{Guid.NewGuid():N}@example.test";
                Assert.Null((await client.RegisterNewUser(accented, "Zoë Host", "sécret1")).error);
                Assert.Equal(accented, (await client.LoginAsync(accented, "sécret1")).user.email);

                var wrong = await Assert.ThrowsAsync<HttpRequestException>(() => client.LoginAsync(email, "wrong-one"));
                Assert.Equal(ErrorMessages.InvalidCredentials, wrong.Message);
            }

            // Nothing is expected to listen on port 9 of the loopback address, so the client must
            // report NoInternetConnection.
            ApplicationSettings.ApiUrl = "http://127.0.0.1:9/";
            using (var offline = new ApiClient())
            {
                var error = await Assert.ThrowsAsync<HttpRequestException>(() => offline.LoginAsync("a@b.c", "secret1"));
                Assert.Equal(ErrorMessages.NoInternetConnection, error.Message);
            }
        }

        [Fact]
        public async Task RegisterRefusesATakenEmailAndThirdPartySignInFindsTheUser()
        {
            using (var client = new ApiClient())
            {
                var (email, registered) = await Register(client);
                Assert.Equal("Ann Host", registered.user.name);

                var taken = await client.RegisterNewUser(email, "Other Name", "secret2");
                Assert.Null(taken.user);
                Assert.StartsWith("A record with that `email` already exists", taken.error);

                var thirdParty = await client.ThirdPartyAuth(email);
                Assert.Equal(HttpStatusCode.OK, thirdParty.StatusCode);
                Assert.Equal(registered.user.id, thirdParty.user.id);
                // An address with no account must not give 200 OK.
                Assert.NotEqual(HttpStatusCode.OK, (await client.ThirdPartyAuth("nobody@example.test")).StatusCode);

                // Every request still names the client once.
                var http = (HttpClient)typeof(ApiClient).GetField("_httpClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
                // GetValues throws when the header is absent, and Assert.Single fails when the
                // header was added more than once after the calls above.
                Assert.Single(http.DefaultRequestHeaders.GetValues("Client-App"));
            }
        }

        [Fact]
        public async Task InitializeKeepsTheTokenProtectedFetchesInviteAndAudioAndResetsForAnotherUser()
        {
            using (var client = new ApiClient())
            {
                var (_, first) = await Register(client);
                await UserContext.Current.Initialize(first, client);
                // This is set for the first user so the test can show that initializing the second
                // user clears it.
                ApplicationSettings.RoomDescription = "first user's room";

                var (email, second) = await Register(client, "Bob Second");
                await UserContext.Current.Initialize(second, client);

                Assert.Null(ApplicationSettings.RoomDescription);
                Assert.Equal(email, ApplicationSettings.UserEmail);
                // EncryptedToken is base64 of DPAPI output in CurrentUser scope with no extra
                // entropy. Decrypting it must give the second user's bearer, and the stored text
                // itself must differ from that bearer.
                var token = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                    Convert.FromBase64String(ApplicationSettings.EncryptedToken), null, DataProtectionScope.CurrentUser));
                Assert.Equal(second.user.bearer, token);
                Assert.NotEqual(token, ApplicationSettings.EncryptedToken);

                Assert.EndsWith("/" + second.room.room_id, UserContext.Current.InviteData.url);
                Assert.StartsWith("Bob Second invites you", UserContext.Current.InviteData.text);
                Assert.Equal(second.user.id, UserContext.Current.Audio.id);
                // A new account has about 14 days of trial. The lower bound of 13.9 days leaves
                // 0.1 day, about 2.4 hours, for the time spent since registration.
                Assert.InRange(UserContext.Current.TrialDaysLeft, 13.9, 14.01);
                ApplicationSettings.Reset();
            }
        }

        [Fact]
        public async Task ProfileRoomNameAndAudioChanges()
        {
            using (var client = new ApiClient())
            {
                // This user's room id is tried below as the signed-in user's room name, which must
                // be refused.
                var (_, other) = await Register(client);
                await SignIn(client);
                var bearer = UserContext.Current.UserInfo.bearer;

                var user = await client.UpdateUser(bearer, "Ann Renamed", "secret9", "secret9");
                Assert.Equal("Ann Renamed", user.name);
                Assert.Equal("Ann Renamed", (await client.LoginAsync(user.email, "secret9")).user.name);
                // When the last two arguments differ ("secret9" and "other"), the update must
                // throw.
                await Assert.ThrowsAsync<HttpRequestException>(() => client.UpdateUser(bearer, "Ann", "secret9", "other"));

                var taken = await client.SetRoomName(bearer, other.room.room_id);
                Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
                // The 400 response names the rejected room_id under invalidAttributes.
                Assert.Equal(other.room.room_id, taken.invalidAttributes.room_id[0].value);
                Assert.Equal(HttpStatusCode.OK, (await client.SetRoomName(bearer, "fresh-" + Guid.NewGuid().ToString("N"))).StatusCode);

                var audio = await client.GetUserAudio(bearer);
                audio.uses_default = false;
                audio.phone_number = "15551234567";
                await client.UpdateUserAudio(bearer, audio);
                var stored = await client.GetUserAudio(bearer);
                Assert.False(stored.uses_default);
                Assert.Equal("15551234567", stored.phone_number);
            }
        }

        [Fact]
        public async Task InitiateMeetingAndUpgradeRequired()
        {
            using (var client = new ApiClient())
            {
                await SignIn(client);
                var meeting = await client.InitiateMeetingAsync(UserContext.Current.UserInfo.bearer, "app-1");
                Assert.Equal(UserContext.Current.UserInfo.id, meeting.HostId);
                // SocketUrl must equal the service URL without its trailing slash.
                Assert.Equal(_service.Main.Url, meeting.SocketUrl + "/");
            }

            // A service created with "999.0.0" must make InitiateMeetingAsync throw
            // UpgradeRequiredException naming that version. The using block disposes that service
            // afterwards.
            using (var old = new Service("999.0.0", 600))
            {
                old.UseForApi();
                using (var client = new ApiClient())
                {
                    var (_, login) = await Register(client);
                    var error = await Assert.ThrowsAsync<UpgradeRequiredException>(() => client.InitiateMeetingAsync(login.user.bearer, "app-1"));
                    Assert.Contains("999.0.0", error.Message);
                }
            }
        }

        [Fact]
        public async Task CrmEntitiesHistoryAndAccountLink()
        {
            using (var client = new ApiClient())
            {
                await SignIn(client);
                var accounts = await client.GetSalesForceEntities(UserContext.Current.UserInfo.bearer, "Account");
                Assert.NotEmpty(accounts);
                Assert.All(accounts, a => Assert.False(string.IsNullOrEmpty(a.Label)));

                await client.SalesForceUpdateHistoryEntry(new SalesForceHistoryEntry
                {
                    MeetingInfo = new SalesForceMeetingInfo { Id = 7, UserId = UserContext.Current.UserInfo.id },
                    EntityInfo = new SalesForceEntityInfo { Type = "Account", Entity = accounts[0].Id, Notes = "demo done" }
                });
                // The notes must show up in the service's "history-entry " output line.
                Assert.Contains("demo done", _service.Main.WaitForLine("history-entry "));

                Assert.StartsWith(_service.Main.Url, await client.SalesForceGetOAuthUrl());
                // Before linking, the CRM user info has no email. Linking with a code sets it to
                // the signed-in user's email, and disconnecting clears it again.
                Assert.Null((await client.SalesForceGetUserInfo()).email);
                await client.SalesForceLinkAccount("code-1");
                Assert.Equal(UserContext.Current.UserInfo.email, (await client.SalesForceGetUserInfo()).email);
                await client.SalesForceDisconnectAccount();
                Assert.Null((await client.SalesForceGetUserInfo()).email);
            }
        }

        [Fact]
        public async Task TrackedEventsReachTheServiceAsOneBatch()
        {
            using (var client = new ApiClient())
                await SignIn(client);

            // Both events are flushed together, so the service must receive a single JSON array
            // holding them in tracking order.
            EventCollector.TrackApplicationEvent(TrackingEvents.AppStart);
            EventCollector.TrackUIEvent("share-button");
            EventCollector.Flush();

            var batch = JArray.Parse(_service.Main.WaitForLine("event-batch "));
            Assert.Equal(new[] { "app-start", "ux-interaction" }, batch.Select(e => (string)e["event-name"]));
            Assert.Equal(ApplicationSettings.ApplicationId, (string)batch[0]["cid"]);
            Assert.Equal(SystemInformation.ApplicationVersion, (string)batch[0]["app"]["app-version"]);
            // The state is "stopped" because this test starts no meeting.
            Assert.Equal("stopped", (string)batch[0]["state"]["meeting"]);
            Assert.True((ulong)batch[0]["system"]["ram"] > 0);
            Assert.NotEmpty(batch[0]["system"]["screens"]);
            Assert.Equal("share-button", (string)batch[1]["uiaction"]["element"]);
            // The UI event must carry the id of the user signed in at the start of the test.
            Assert.Equal(UserContext.Current.UserInfo.id, (int)batch[1]["user"]["id"]);
        }
    }
}
