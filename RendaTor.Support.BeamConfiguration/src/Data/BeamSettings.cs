/*
 * A plain configuration record with no logic of its own. It holds the group key, id and name,
 * organization, device and uuid identifiers, session prompt and authentication choices, and
 * switches for hiding the UI, updates and logging. IBeamSettingsProvider exposes an instance
 * through its Load and Save methods, and attributes mark GroupKey and Password for whatever code
 * reads them.
 */
using RendaTor.Common;

namespace RendaTor.Support.BeamConfiguration.Data
{
    public class BeamSettings
    {
        [Obfuscate(ObfuscationType.EntropyString)]
        public string GroupKey { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string SessionPromptPolicy { get; set; }
        public int OrganizationId { get; set; }
        public string Uuid { get; set; }
        public bool HideUi { get; set; }
        public bool DeactivateBeamService { get; set; }
        public string AuthenticationType { get; set; }

        [IgnoreProperty]
        public string Password { get; set; }

        public string Label { get; set; }
        public string Tags { get; set; }
        public bool PasswordUpdated { get; set; }
        public bool AutoCheckForUpdate { get; set; }
        public bool AutoUpdate { get; set; }
        public bool UserCanUpdate { get; set; }
        public bool EnableLog { get; set; }
        public bool UploadLog { get; set; }
        public string DeviceSig { get; set; }
    }
}
