/*
 * Mirrors the Beam service's machine-wide registry settings in a plain object. The constructor
 * reads each value once and leaves defaults when the key is absent; Save writes the values back
 * and creates the key if needed, which under HKLM normally needs administrator rights. Strings are
 * stored as string values, while the flags and the organization id are stored as DWORDs, with 1
 * for true. The constructor never reads PasswordUpdated, so a freshly loaded object saved again
 * leaves the stored password alone.
 */
using System;
using Microsoft.Win32;

namespace RendaTor.Common
{
    /// <summary>
    /// The Beam service's settings as the installer left them in the registry
    /// (HKLM\SOFTWARE\RendaTor\Beam). The constructor reads them and Save writes them back.
    /// </summary>
    public class InstallerConfig
    {
        public const string RegistryKey = @"SOFTWARE\RendaTor\Beam";

        public string GroupKey { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public int OrganizationId { get; set; }
        public string Uuid { get; set; }
        public bool HideUi { get; set; }
        public bool ConnectionActivated { get; set; }
        public string AuthType { get; set; }
        public string Password { get; set; }
        public bool PasswordUpdated { get; set; }
        public string FilterLabel { get; set; }
        public string FilterTags { get; set; }
        public bool EnableFileLog { get; set; }
        public bool EnableUploadLog { get; set; }
        public string DeviceSig { get; set; }
        public string SessionPromptPolicy { get; set; }

        public InstallerConfig()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryKey))
            {
                // With no key, every property keeps its default: null, 0 or false.
                if (key == null)
                    return;

                GroupKey = key.GetValue(nameof(GroupKey)) as string;
                GroupId = key.GetValue(nameof(GroupId)) as string;
                GroupName = key.GetValue(nameof(GroupName)) as string;
                // Convert.ToInt32 accepts a DWORD and also numeric text, and a missing value
                // defaults to 0; non-numeric text throws FormatException.
                OrganizationId = Convert.ToInt32(key.GetValue(nameof(OrganizationId), 0));
                Uuid = key.GetValue(nameof(Uuid)) as string;
                // Any non-zero number reads as true, so 2 gives true and Save writes it back as 1.
                HideUi = Convert.ToInt32(key.GetValue(nameof(HideUi), 0)) != 0;
                ConnectionActivated = Convert.ToInt32(key.GetValue(nameof(ConnectionActivated), 0)) != 0;
                AuthType = key.GetValue(nameof(AuthType)) as string;
                // Read here, but Save rewrites it only when PasswordUpdated is set.
                Password = key.GetValue(nameof(Password)) as string;
                FilterLabel = key.GetValue(nameof(FilterLabel)) as string;
                FilterTags = key.GetValue(nameof(FilterTags)) as string;
                EnableFileLog = Convert.ToInt32(key.GetValue(nameof(EnableFileLog), 0)) != 0;
                EnableUploadLog = Convert.ToInt32(key.GetValue(nameof(EnableUploadLog), 0)) != 0;
                DeviceSig = key.GetValue(nameof(DeviceSig)) as string;
                SessionPromptPolicy = key.GetValue(nameof(SessionPromptPolicy)) as string;
            }
        }

        /// <summary>
        /// Writes every setting; the password and its PasswordUpdated flag only when it was
        /// changed, so that the service can tell a new password from the one it has.
        /// </summary>
        public void Save()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryKey))
            {
                // Null strings are written as empty strings, so after a save and reload they come
                // back as "" rather than null.
                key.SetValue(nameof(GroupKey), GroupKey ?? string.Empty);
                key.SetValue(nameof(GroupId), GroupId ?? string.Empty);
                key.SetValue(nameof(GroupName), GroupName ?? string.Empty);
                // The DWord kind keeps the value numeric, so the constructor's Convert.ToInt32
                // reads it back directly.
                key.SetValue(nameof(OrganizationId), OrganizationId, RegistryValueKind.DWord);
                key.SetValue(nameof(Uuid), Uuid ?? string.Empty);
                key.SetValue(nameof(HideUi), HideUi ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue(nameof(ConnectionActivated), ConnectionActivated ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue(nameof(AuthType), AuthType ?? string.Empty);
                key.SetValue(nameof(FilterLabel), FilterLabel ?? string.Empty);
                key.SetValue(nameof(FilterTags), FilterTags ?? string.Empty);
                key.SetValue(nameof(EnableFileLog), EnableFileLog ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue(nameof(EnableUploadLog), EnableUploadLog ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue(nameof(DeviceSig), DeviceSig ?? string.Empty);
                key.SetValue(nameof(SessionPromptPolicy), SessionPromptPolicy ?? string.Empty);
                // When the flag is false, the stored Password and PasswordUpdated values are left
                // as they are, not cleared.
                if (PasswordUpdated)
                {
                    key.SetValue(nameof(Password), Password ?? string.Empty);
                    key.SetValue(nameof(PasswordUpdated), 1, RegistryValueKind.DWord);
                }
            }
        }
    }
}
