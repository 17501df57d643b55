/*
 * Loads the Beam configuration from InstallerConfig and the update service into one cached
 * BeamSettings object, and writes it back. Settings loads lazily on its first read. Load builds a
 * new object and publishes BeamSettingsLoadedEvent. Save copies the cached object into a new
 * InstallerConfig, stores the three update flags through the update service, and then publishes
 * BeamSettingsSavedEvent. View models edit the shared Settings object in place before Save is
 * called, so Save persists whatever values they left in it.
 */
using System;
using NLog;
using Prism.Events;
using RendaTor.API;
using RendaTor.Common;
using RendaTor.Support.BeamConfiguration.Data;
using RendaTor.Support.BeamConfiguration.Events;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class BeamSettingsProvider : IBeamSettingsProvider
    {
        /// <summary>
        /// Cached settings. This is null until Load runs, and each later Load replaces it.
        /// </summary>
        private BeamSettings _settings;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private IEventAggregator EventAggregator { get; }
        private IUpdateService UpdateService { get; }

        public BeamSettingsProvider(IEventAggregator eventAggregator, IUpdateService updateService)
        {
            EventAggregator = eventAggregator;
            UpdateService = updateService;
        }

        public BeamSettings Settings
        {
            get
            {
                // The first read triggers Load, which reads the config and blocks on the update
                // service before returning.
                if(_settings == null)
                {
                    Load();
                }

                return _settings;
            }
        }

        /// <summary>
        /// Builds a new settings object each time, so edits made to the previous object are
        /// dropped. It then notifies subscribers.
        /// </summary>
        public void Load()
        {
            Log.Debug("Loading settings..");    
            var config = new InstallerConfig();

            // GetAwaiter().GetResult() blocks the calling thread until each async call returns. It
            // rethrows a failing call's exception directly rather than wrapping it in an
            // AggregateException.
            bool autoCheckForUpdate = UpdateService.GetAutoCheckForUpdatesEnabled().GetAwaiter().GetResult();
            bool autoUpgrade = UpdateService.GetAutoUpgradeEnabled().GetAwaiter().GetResult();
            bool userCanUpdate = UpdateService.GetUserCanUpdate().GetAwaiter().GetResult();

            // The config stores "connection activated", so the value is inverted:
            // ConnectionActivated true gives DeactivateBeamService false.
            var settings = new BeamSettings
            {
                GroupKey = config.GroupKey,
                GroupId = config.GroupId,
                GroupName = config.GroupName,
                OrganizationId = config.OrganizationId,
                Uuid = config.Uuid,
                HideUi = config.HideUi,
                DeactivateBeamService = !config.ConnectionActivated,
                AuthenticationType = config.AuthType,
                AutoCheckForUpdate = autoCheckForUpdate,
                AutoUpdate = autoUpgrade,
                UserCanUpdate = userCanUpdate,
                Label = config.FilterLabel,
                Tags = config.FilterTags,
                EnableLog = config.EnableFileLog,
                UploadLog = config.EnableUploadLog,
                DeviceSig = config.DeviceSig,
                SessionPromptPolicy = config.SessionPromptPolicy
            };
            // The password is copied only for password authentication. For other authentication
            // types, this code leaves it unset.
            if (config.AuthType == "password")
            {
                settings.Password = config.Password;
            }
            // An always-prompt session policy forces HideUi off, whatever value is stored.
            if (config.SessionPromptPolicy == "always-prompt")
            {
                settings.HideUi = false;
            }

            // The cache is assigned before publishing, so a subscriber that reads Settings gets
            // this object and does not trigger another Load.
            _settings = settings;
            Log.Debug("Settings loaded");
            EventAggregator.GetEvent<BeamSettingsLoadedEvent>().Publish(_settings);
        }

        /// <summary>
        /// Save reads through Settings, so calling it before any Load first loads from the config.
        /// Only the fields listed below are copied into the new InstallerConfig.
        /// </summary>
        public void Save()
        {
            try
            {
                Log.Debug("Saving Beam configuration settings");
                var config = new InstallerConfig
                {
                    GroupKey = Settings.GroupKey,
                    GroupId = Settings.GroupId,
                    GroupName = Settings.GroupName,
                    HideUi = Settings.HideUi,
                    ConnectionActivated = !Settings.DeactivateBeamService,
                    FilterLabel = Settings.Label,
                    FilterTags = Settings.Tags,
                    EnableFileLog = Settings.EnableLog,
                    EnableUploadLog = Settings.UploadLog,
                    AuthType = Settings.AuthenticationType,
                };
                // Password and PasswordUpdated are set on the config only when password
                // authentication is selected and the settings mark the password as changed.
                if(Settings.AuthenticationType == "password" && Settings.PasswordUpdated)
                {
                    config.Password = Settings.Password;
                    config.PasswordUpdated = true;
                }
                if (config.SessionPromptPolicy == "always-prompt")
                {
                    config.HideUi = false;
                }
                Log.Debug("Installer Config prepared");
                // The config is written before the three update flags. If config.Save throws, none
                // of the flags are stored. If a later store throws, the flags before it remain
                // stored.
                config.Save();
                UpdateService.StoreAutoCheckForUpdatesEnabled(Settings.AutoCheckForUpdate).GetAwaiter().GetResult();
                UpdateService.StoreAutoUpgradeEnabled(Settings.AutoUpdate).GetAwaiter().GetResult();
                UpdateService.StoreUserCanUpdate(Settings.UserCanUpdate).GetAwaiter().GetResult();
                EventAggregator.GetEvent<BeamSettingsSavedEvent>().Publish(Settings);
            }
            catch(Exception e)
            {
                // Any failure, from the config or from the update service, is rethrown as one
                // exception that keeps the original as InnerException.
                throw new Exception("Failed to save Beam settings to the registry", e);
            }
        }
    }
}
