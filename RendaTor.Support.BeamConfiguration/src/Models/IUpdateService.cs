using System;
using System.Threading.Tasks;

namespace RendaTor.Support.BeamConfiguration.Models
{
    /// <summary>
    /// Update options and update checks. The events may be raised on a thread other than the UI thread.
    /// </summary>
    public interface IUpdateService
    {
        event Action UpdateAvailable;
        event Action UpdateNotAvailable;

        Task<bool> GetAutoCheckForUpdatesEnabled();
        Task<bool> GetAutoUpgradeEnabled();
        Task<bool> GetUserCanUpdate();

        Task StoreAutoCheckForUpdatesEnabled(bool value);
        Task StoreAutoUpgradeEnabled(bool value);
        Task StoreUserCanUpdate(bool value);

        /// <summary>
        /// Completes with true when an update was found; notify raises UpdateAvailable or UpdateNotAvailable.
        /// </summary>
        Task<bool> CheckForUpdate(bool install, bool notify);

        /// <summary>
        /// Same check without notification; false means no update was found or the check failed.
        /// </summary>
        Task<bool> UpdateAsync(bool install);
    }
}
