/*
 * Stores per-user settings as registry string values under one HKCU key, and each property reads
 * or writes the value named after itself. Booleans are kept as "True" or "False" text and read as
 * false when absent or unparsable. Reset deletes only the values listed in UserValues, so ApiUrl
 * and ApplicationId survive it. Setting a string to null deletes its value.
 */
using System;
using Microsoft.Win32;

namespace RendaTor.Common
{
    /// <summary>
    /// Settings of the current user, kept in the registry under HKCU\Software\RendaTor.
    /// </summary>
    public static class ApplicationSettings
    {
        private const string KeyPath = @"Software\RendaTor";

        /// <summary>
        /// Values that belong to the signed-in user; Reset clears them.
        /// </summary>
        private static readonly string[] UserValues =
        {
            nameof(AddPasswordToInviteUrl), nameof(JoinMeetingPassword), nameof(RequirePassword), nameof(IncludeDialInInfo),
            nameof(UserEmail), nameof(EncryptedToken), nameof(AskForName), nameof(KnockToJoin), nameof(RoomDescription),
            nameof(DialinPhoneNumber), nameof(DialinConfNumber)
        };

        public static string ApiUrl
        {
            // When no value is stored, the built-in default is returned without being written.
            get => Get(nameof(ApiUrl)) ?? "https://meeting-service.example/";
            set => Set(nameof(ApiUrl), value);
        }

        /// <summary>
        /// Installation id, made on first use and kept.
        /// </summary>
        public static string ApplicationId
        {
            get
            {
                var id = Get(nameof(ApplicationId));
                // The id is generated and written on the first read, so later reads, in this run
                // or later runs, return the same id.
                if (id == null)
                    Set(nameof(ApplicationId), id = Guid.NewGuid().ToString());
                return id;
            }
        }

        /// <summary>
        /// bool.ToString writes "True" or "False", which GetBool parses back case-insensitively.
        /// </summary>
        public static bool AddPasswordToInviteUrl { get => GetBool(nameof(AddPasswordToInviteUrl)); set => Set(nameof(AddPasswordToInviteUrl), value.ToString()); }
        public static string JoinMeetingPassword { get => Get(nameof(JoinMeetingPassword)); set => Set(nameof(JoinMeetingPassword), value); }
        public static bool RequirePassword { get => GetBool(nameof(RequirePassword)); set => Set(nameof(RequirePassword), value.ToString()); }
        public static bool IncludeDialInInfo { get => GetBool(nameof(IncludeDialInInfo)); set => Set(nameof(IncludeDialInInfo), value.ToString()); }
        public static string UserEmail { get => Get(nameof(UserEmail)); set => Set(nameof(UserEmail), value); }
        public static string EncryptedToken { get => Get(nameof(EncryptedToken)); set => Set(nameof(EncryptedToken), value); }
        public static bool AskForName { get => GetBool(nameof(AskForName)); set => Set(nameof(AskForName), value.ToString()); }
        public static bool KnockToJoin { get => GetBool(nameof(KnockToJoin)); set => Set(nameof(KnockToJoin), value.ToString()); }
        public static string RoomDescription { get => Get(nameof(RoomDescription)); set => Set(nameof(RoomDescription), value); }
        public static string DialinPhoneNumber { get => Get(nameof(DialinPhoneNumber)); set => Set(nameof(DialinPhoneNumber), value); }
        public static string DialinConfNumber { get => Get(nameof(DialinConfNumber)); set => Set(nameof(DialinConfNumber), value); }

        public static void Reset()
        {
            // CreateSubKey creates the key if it is absent, so Reset works before any setting
            // exists; passing false to DeleteValue ignores names that were never set.
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                foreach (var name in UserValues)
                    key.DeleteValue(name, false);
        }

        /// <summary>
        /// Missing, non-string or unparsable values all read as false; for example, "yes" gives
        /// false.
        /// </summary>
        private static bool GetBool(string name) => bool.TryParse(Get(name), out var value) && value;

        private static string Get(string name)
        {
            // OpenSubKey returns null when the key does not exist, so every value then reads as
            // null.
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                return key?.GetValue(name) as string;
        }

        private static void Set(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                // A null value deletes the entry, so a later Get returns null rather than an empty
                // string.
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }
    }
}
