/*
 * Holds the signed-in user's session data in a lazily created, process-wide instance. Initialize
 * fills it from a login response and two further API calls and then raises Initialized. Reset
 * swaps in a fresh instance, and the static events keep their handlers across the swap.
 */
using System;
using System.Threading.Tasks;
using RendaTor.API.DTO;
using RendaTor.Common;

namespace RendaTor.API
{
    public class UserContext
    {
        private static UserContext _instance;

        public static event EventHandler RoomNameChanged;

        public static event EventHandler Initialized;

        public bool IsAuthenticated { get; set; }

        public User UserInfo => AccountInfo?.user;

        public LoginResponse AccountInfo { get; set; }

        public Meeting MeetingInfo { get; set; }

        public InviteData InviteData { get; set; }

        public UserAudio Audio { get; set; }

        public double TrialDaysLeft { get; set; }

        private UserContext()
        {
        }

        public static UserContext Current => _instance ?? (_instance = new UserContext());

        /// <summary>
        /// Writes most values to Current but TrialDaysLeft to this instance; they are the same
        /// object when called as Current.Initialize.
        /// </summary>
        public async Task Initialize(LoginResponse loginResponse, ApiClient apiClient)
        {
            // A login with a different email from the stored one resets the saved settings before
            // the new values are written.
            if (ApplicationSettings.UserEmail != loginResponse.user.email)
                ApplicationSettings.Reset();

            Current.IsAuthenticated = true;
            Current.AccountInfo = loginResponse;
            ApplicationSettings.EncryptedToken = loginResponse.user.bearer.Protect();

            ApplicationSettings.UserEmail = loginResponse.user.email;

            // A null API result keeps the earlier value, and a value that is still null becomes an
            // empty object, so InviteData and Audio are non-null from here on.
            Current.InviteData = await apiClient.GetInviteText(Current.UserInfo.bearer) ?? Current.InviteData;
            Current.InviteData = Current.InviteData ?? new InviteData();

            Current.Audio = await apiClient.GetUserAudio(Current.UserInfo.bearer) ?? Current.Audio;
            Current.Audio = Current.Audio ?? new UserAudio();

            try
            {
                // Any failure, such as a missing subscription or an unparsable date, leaves
                // TrialDaysLeft at 99.
                TrialDaysLeft = DateTime.Parse(Current.AccountInfo.subscription.expires_on)
                    .Subtract(DateTime.Now).TotalDays;
            }
            catch
            {
                TrialDaysLeft = 99;
            }

            Initialized?.Invoke(this, EventArgs.Empty);
        }

        public void SetRoomName(string roomName)
        {
            // Needs AccountInfo and its room to have been set by Initialize.
            Current.AccountInfo.room.room_id = roomName;
            RoomNameChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {
            // Code that still holds the old instance keeps using it; only Current returns the new
            // one.
            _instance = new UserContext();
        }
    }
}
