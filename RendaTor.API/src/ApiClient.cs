/*
 * Wraps one HttpClient that calls a JSON REST service under an "api/v2/" base address, with a
 * method for each endpoint: login, meetings, invites, audio settings, user and room updates,
 * third-party sign-in, registration, tracking events, SalesForce linking and Beam key checks. Most
 * methods first put a Bearer or Basic Authorization value on the client's shared default headers,
 * and that value stays for every later call until another method replaces it. Failures are
 * reported in different ways: some methods throw HttpRequestException with a message from
 * ErrorMessages, some return null, an empty string or a blank object, and some return a response
 * object carrying the HTTP status code. Nothing may be called after Dispose, because it sets the
 * client field to null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaTor.API.DTO;
using RendaTor.Common;
using RendaTor.Common.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace RendaTor.API
{
    /// <summary>
    /// A single instance reuses one HttpClient across all its calls, so the default headers
    /// (Accept, Client-App, Authorization) are shared state between methods.
    /// </summary>
    public class ApiClient : IDisposable
    {
        /// <summary>
        /// Relative paths such as "user/me" resolve against this base only if it ends in a slash.
        /// For a root of "host/", the base is "host/api/v2/" and the request goes to
        /// "host/api/v2/user/me"; without the trailing slash, "v2" would be replaced.
        /// </summary>
        internal string BaseApiUrl = $"{ApplicationSettings.ApiUrl}api/v2/";
        HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// this() runs first and sets the settings-based address and default headers; this body
        /// then replaces both BaseApiUrl and BaseAddress with the URL from the application state.
        /// </summary>
        public ApiClient(IApplicationState applicationState) : this()
        {
            // The assignment inside the Uri call updates the BaseApiUrl field and also passes the
            // new value on, so the field and BaseAddress stay in step.
            _httpClient.BaseAddress = new Uri(BaseApiUrl = $"{applicationState.ApiUrl}api/v2/");
        }

        public ApiClient()
        {
            _httpClient.BaseAddress = new Uri(BaseApiUrl);
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            // Only JSON is requested, which is the format every ReadAsAsync call below expects to
            // parse.
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Identifies the caller as the Windows desktop app together with its version.
            // ThirdPartyAuth and RegisterNewUser set this value again before their requests.
            _httpClient.DefaultRequestHeaders.Add("Client-App", $"desktop;Rendator-win;{SystemInformation.ApplicationVersion}");
        }

        /// <summary>
        /// With no token, the username and password are sent as Basic credentials; otherwise the
        /// token is sent as Bearer. The Authorization value chosen here is reused by any later call
        /// that doesn't set its own.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(string username, string password, string authToken = null)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                // UTF-8 keeps non-ASCII characters. For example, "a:b" encodes to "YTpi".
                byte[] byteArray = Encoding.UTF8.GetBytes($"{username}:{password}");
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            }
            else
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            HttpResponseMessage response;

            string error;
            try
            {
                // A POST with no body; the service works out the user from the Authorization
                // header alone.
                response = await _httpClient.PostAsync("user/me", null);
            }
            catch (HttpRequestException)
            {
                error = ErrorMessages.NoInternetConnection;
                throw new HttpRequestException(error);
            }

            // Only exactly 200 counts as success, so a 201 or 204 would also take the error path.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                error = ErrorMessages.SomethingWentWrong;
                // Forbidden is the only status that gets its own fallback text; every other
                // non-200 status starts from the generic message.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    error = ErrorMessages.InvalidCredentials;
                }
                // The service's own message, if the body parses and has one, replaces the
                // fallback. A body that can't be parsed is ignored, so a 403 with an unreadable
                // body still ends with the invalid-credentials text.
                try
                {
                    ApiErrorMessage errorMessage = await response.Content.ReadAsAsync<ApiErrorMessage>();
                    error = errorMessage.Message ?? error;
                }
                catch { }

                throw new HttpRequestException(error);
            }

            LoginResponse loginResponse = await response.Content.ReadAsAsync<LoginResponse>();

            return loginResponse;
        }

        public async Task<Meeting> InitiateMeetingAsync(string authToken, string applicationId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            var postData = new { applicationId = applicationId };

            HttpResponseMessage response;
            string error;
            try
            {
                response = await _httpClient.PostAsJsonAsync("meeting/initiate", postData);
            }
            catch (HttpRequestException)
            {
                error = ErrorMessages.NoInternetConnection;
                throw new HttpRequestException(error);
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                // Unlike LoginAsync, reading this error body is not guarded, so a body that
                // doesn't parse surfaces as the formatter's exception instead of
                // HttpRequestException.
                ApiErrorMessage errorMessage = await response.Content.ReadAsAsync<ApiErrorMessage>();
                error = errorMessage.Message;
                // A matching error code is raised as UpgradeRequiredException, which lets callers
                // catch it separately from other failures.
                if (errorMessage.Error == UpgradeRequiredException.Error)
                {
                    throw new UpgradeRequiredException(error);
                }

                throw new HttpRequestException(error);
            }

            Meeting meetingDetails = await response.Content.ReadAsAsync<Meeting>();

            return meetingDetails;
        }

        /// <summary>
        /// Sends the invite options from ApplicationSettings. The status code is not checked, so
        /// any body the service returns is parsed as InviteData, and any exception at all gives
        /// null.
        /// </summary>
        public async Task<InviteData> GetInviteText(string authToken)
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                var postData = new
                {
                    addPasswordToInviteUrl = ApplicationSettings.AddPasswordToInviteUrl,
                    joinRoomPassword = ApplicationSettings.JoinMeetingPassword,
                    requirePassword = ApplicationSettings.RequirePassword,
                    includeDialInInfo = ApplicationSettings.IncludeDialInInfo
                };

                var response = await _httpClient.PostAsJsonAsync("user/getInviteText", postData);

                 return await response.Content.ReadAsAsync<InviteData>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<UserAudio> GetUserAudio(string authToken)
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
                // An empty anonymous object serializes as "{}", so the POST carries an empty JSON
                // object rather than no body.
                var postData = new { };

                var response = await _httpClient.PostAsJsonAsync("user/getUserAudio", postData);

                 return await response.Content.ReadAsAsync<UserAudio>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the audio settings as the service sends them back after the update, or null if
        /// anything throws.
        /// </summary>
        public async Task<UserAudio> UpdateUserAudio(string authToken, UserAudio audio)
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                var response = await _httpClient.PostAsJsonAsync("user/updateAudio", audio);

                 return await response.Content.ReadAsAsync<UserAudio>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<User> UpdateUser(string authToken, string name, string password, string confirmPassword)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            // The email comes from UserContext.Current, so a logged-in user must be set before
            // this call.
            var data = new
            {
                name,
                email = UserContext.Current.UserInfo.email,
                password,
                confirmPassword
            };

            var response = await _httpClient.PostAsJsonAsync("user/update",data);

            // Any non-2xx status throws HttpRequestException here, and the body is not read.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<User>();
        }

        public async Task<RoomNameResponse> SetRoomName(string authToken, string roomName)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            var data = new RoomName() { Name = roomName };
            var response = await _httpClient.PostAsJsonAsync("user/setRoomName", data);

            // On 200 the body is not read, so the caller gets an empty response whose only set
            // field is StatusCode. The body is parsed only when the request fails.
            RoomNameResponse roomNameResponse = new RoomNameResponse();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                roomNameResponse = await response.Content.ReadAsAsync<RoomNameResponse>();
            }

            roomNameResponse.StatusCode = response.StatusCode;
            return roomNameResponse;
        }

        /// <summary>
        /// No Authorization is set here, so whatever an earlier call left on the client is sent
        /// along.
        /// </summary>
        public async Task<ThirdPartyLoginResponse> ThirdPartyAuth(string code, string provider = "google")
        {
            ThirdPartyLoginResponse result = new ThirdPartyLoginResponse();
            // Headers.Add appends values, so without this Remove the header would carry the value
            // twice: once from the constructor and once from this call.
            _httpClient.DefaultRequestHeaders.Remove("Client-App");
            _httpClient.DefaultRequestHeaders.Add("Client-App", $"desktop;Rendator-win;{SystemInformation.ApplicationVersion}");

            var data = new { code = code, provider = provider };
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync("auth/thirdParty", data);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result = await response.Content.ReadAsAsync<ThirdPartyLoginResponse>();
            }
            // On a non-200 status, the result is the blank object created above, with only
            // StatusCode filled in.
            result.StatusCode = response.StatusCode;
            return result;
        }

        public async Task<LoginResponse> RegisterNewUser(string email, string name, string password)
        {
            LoginResponse result = new LoginResponse();
            _httpClient.DefaultRequestHeaders.Remove("Client-App");
            _httpClient.DefaultRequestHeaders.Add("Client-App", $"desktop;Rendator-win;{SystemInformation.ApplicationVersion}");

            // confirmPassword is sent as the same value as password, so the service's confirmation
            // check always matches.
            var data = new { email = email, name = name, password = password, confirmPassword = password };
            HttpResponseMessage response = await _httpClient.PostAsJsonAsync("user/betaSignUp", data);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result = await response.Content.ReadAsAsync<LoginResponse>();
            }
            else
            {
                string myResponse = await response.Content.ReadAsStringAsync();
                // Expects an error body shaped like
                // {"invalidAttributes":{"email":[{"message":"taken"}]}}. The first JProperty is
                // "email", its first child is the array, and [0]["message"] gives "taken", which
                // is stored in result.error.
                JToken firstAttribute = JObject.Parse(myResponse)["invalidAttributes"].FirstOrDefault();
                result.error = firstAttribute?.FirstOrDefault()?[0]["message"].ToString();
            }

            return result;
        }

        /// <summary>
        /// Blocks until the post finishes. Wait wraps failures in AggregateException, which the
        /// empty catch swallows, so nothing is reported to the caller. A null token leaves the
        /// current Authorization value in place.
        /// </summary>
        public void PostTrackingEvents(TrackingEvent[] trackingEvents, string authToken = null)
        {
            try
            {
                if (authToken != null)
                {
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
                }
                _httpClient.PostAsJsonAsync("event", trackingEvents).Wait();
            }
            catch (Exception)
            {
            }
        }

        public async Task<List<SalesForceEntity>> GetSalesForceEntities(string authToken, string option)
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                // option is placed in the query string as given; for example, "x" requests
                // "salesForce/getSalesForceEntities?type=x".
                var response = await _httpClient.GetAsync($"salesForce/getSalesForceEntities?type={option}");

                return await response.Content.ReadAsAsync<List<SalesForceEntity>>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task SalesForceUpdateHistoryEntry(SalesForceHistoryEntry entity)
        {
            try
            {
                // The SalesForce methods take the bearer token from UserContext.Current rather
                // than from a parameter. The response of this post is not examined.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserContext.Current.UserInfo.bearer);

                await _httpClient.PostAsJsonAsync("salesForce/updateHistoryEntry", entity);
            }
            catch (Exception)
            {
            }
        }

        public async Task<string> SalesForceGetOAuthUrl()
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserContext.Current.UserInfo.bearer);

                var response = await _httpClient.GetAsync("salesforce/getOAuthUrl");

                var result = await response.Content.ReadAsAsync<Dictionary<string, string>>();

                // If the JSON has no "url" key, this throws KeyNotFoundException, which the catch
                // turns into an empty string.
                return result["url"];
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public async Task SalesForceLinkAccount(string code)
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserContext.Current.UserInfo.bearer);

                var postData = new { code = code };

                await _httpClient.PostAsJsonAsync("salesforce/linkAccount", postData);
            }
            catch (Exception)
            {
            }
        }

        public async Task<SalesForceUserInfo> SalesForceGetUserInfo()
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserContext.Current.UserInfo.bearer);

                var response = await _httpClient.GetAsync("salesforce/getUserInfo");
                return await response.Content.ReadAsAsync<SalesForceUserInfo>();
            }
            catch (Exception)
            {
                // Failure gives a new, empty SalesForceUserInfo rather than null, so callers can
                // read its members without a null check.
                return new SalesForceUserInfo();
            }
        }

        public async Task SalesForceDisconnectAccount()
        {
            try
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserContext.Current.UserInfo.bearer);
                // Posts an empty JSON object. The outcome, whether success or failure, is not
                // reported.
                var postData = new { };

                await _httpClient.PostAsJsonAsync("salesforce/revoveOauthToken", postData);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the service which Beam group the key opens; an unknown key comes back with Valid
        /// false and the service's message.
        /// </summary>
        public async Task<BeamKeyValidateResponse> ValidateBeamKey(string groupKey)
        {
            // This method sets no Authorization of its own, so any value left by an earlier call
            // is sent with the request.
            HttpResponseMessage response;
            try
            {
                response = await _httpClient.PostAsJsonAsync("group/validateKey", new { key = groupKey });
            }
            catch (HttpRequestException)
            {
                throw new HttpRequestException(ErrorMessages.NoInternetConnection);
            }

            // The status code is not checked; error bodies are parsed as BeamKeyValidateResponse
            // too.
            return await response.Content.ReadAsAsync<BeamKeyValidateResponse>();
        }

        #region IDisposable implementation

        /// <summary>
        /// Disposes <see cref="System.Net.Http.HttpClient"/> instance wrapped by this client.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _httpClient.Dispose();
            }

            // The field is cleared even when disposing is false, so any later method call fails
            // with a NullReferenceException.
            _httpClient = null;
        }

        /// <summary>
        /// Disposes <see cref="System.Net.Http.HttpClient"/> instance wrapped by this client.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            // Follows the standard dispose pattern, telling the runtime not to run a finalizer
            // once the object has been disposed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
