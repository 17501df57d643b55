using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using NLog;
using RendaTor.AutoUpdate;
using RendaTor.Common;

namespace RendaTor.Support.BeamConfiguration.Models
{
    /// <summary>
    /// Keeps the update options as DWORD values beside the installer config (missing means false) and checks for
    /// updates through the updater, which must have been initialized.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        private const string AutoCheckForUpdatesValue = "AutoCheckForUpdates";
        private const string AutoUpgradeValue = "AutoUpgrade";
        private const string UserCanUpdateValue = "UserCanUpdate";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public event Action UpdateAvailable;
        public event Action UpdateNotAvailable;

        public async Task<bool> GetAutoCheckForUpdatesEnabled() => ReadFlag(AutoCheckForUpdatesValue);

        public async Task<bool> GetAutoUpgradeEnabled() => ReadFlag(AutoUpgradeValue);

        public async Task<bool> GetUserCanUpdate() => ReadFlag(UserCanUpdateValue);

        public async Task StoreAutoCheckForUpdatesEnabled(bool value) => WriteFlag(AutoCheckForUpdatesValue, value);

        public async Task StoreAutoUpgradeEnabled(bool value) => WriteFlag(AutoUpgradeValue, value);

        public async Task StoreUserCanUpdate(bool value) => WriteFlag(UserCanUpdateValue, value);

        /// <summary>
        /// When an update is found the updater itself offers and installs it, so install needs no extra step here.
        /// </summary>
        public Task<bool> CheckForUpdate(bool install, bool notify)
        {
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            UpdateNotFoundCallback notFound = () =>
            {
                Log.Debug("No update found");
                if (notify)
                {
                    UpdateNotAvailable?.Invoke();
                }
                completion.TrySetResult(false);
            };
            UpdateFoundCallback found = () =>
            {
                Log.Debug("Update found");
                if (notify)
                {
                    UpdateAvailable?.Invoke();
                }
                completion.TrySetResult(true);
            };
            ErrorCallback error = () =>
            {
                Log.Warn("Update check failed");
                completion.TrySetResult(false);
            };
            // The updater keeps the callbacks referenced while the native side holds them.
            Updater.CheckForUpdates(notFound, found, error);
            return completion.Task;
        }

        public Task<bool> UpdateAsync(bool install) => CheckForUpdate(install, false);

        private static bool ReadFlag(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(InstallerConfig.RegistryKey))
            {
                return key?.GetValue(name) is int value && value != 0;
            }
        }

        private static void WriteFlag(string name, bool value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(InstallerConfig.RegistryKey))
            {
                key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
