using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

namespace RendaTor.AutoUpdate
{
    /// <summary>
    /// Called when an error occurs during an update.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ErrorCallback();

    /// <summary>
    /// Called to confirm that we can shutdown.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool CanShutdownCallback();

    /// <summary>
    /// Called to request an immediate shutdown of the host application.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ShutdownRequestCallback();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void UpdateNotFoundCallback();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void UpdateFoundCallback();

    /// <summary>
    /// This class provides methods to control WinSparkle and to subscribe
    /// to its events.
    /// </summary>
    public static class Updater
    {
        public static void Initialize()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            var company = (AssemblyCompanyAttribute)entryAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0];
            var appName = (AssemblyProductAttribute)entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
            var version = entryAssembly.GetName().Version;

            WinSparkleApi.win_sparkle_set_appcast_url(AppcastUrl);

            string appdataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps\\RendaTor");
            string appDir = Path.GetDirectoryName(entryAssembly.Location);

            string appData = appdataDir == appDir ? "" : "1";


            WinSparkleApi.win_sparkle_set_app_details(company.Company, appName.Product, version.ToString(3), appDir, appData);
            // The native library keeps the callbacks, so the delegates are held in fields where
            // the garbage collector leaves them.
            WinSparkleApi.win_sparkle_set_error_callback(_errorCallback =
            () =>
            {
                // nothing
            });

            WinSparkleApi.win_sparkle_set_can_shutdown_callback(_canShutdownCallback = () =>
            {
                return true;
            });

            if (ShutdownCallback != null) {
                WinSparkleApi.win_sparkle_set_shutdown_request_callback(ShutdownCallback);
            }

            WinSparkleApi.win_sparkle_init();
        }

        public static ShutdownRequestCallback ShutdownCallback { get; set; }

        /// <summary>
        /// Where the update feed (appcast) is read from.
        /// </summary>
        public static string AppcastUrl { get; set; } = "http://updates.example/prod/projector.xml";

        private static ErrorCallback _errorCallback;
        private static CanShutdownCallback _canShutdownCallback;
        private static UpdateNotFoundCallback _notFoundCallback;
        private static UpdateFoundCallback _foundCallback;

        public static void Uninitialize()
        {
            WinSparkleApi.win_sparkle_cleanup();
        }

        /// <summary>
        /// The callbacks given replace earlier ones; an error callback given here replaces the
        /// one that Initialize set.
        /// </summary>
        public static void CheckForUpdates(UpdateNotFoundCallback notFoundCallback, UpdateFoundCallback foundCallback = null, ErrorCallback errorCallback = null)
        {
            WinSparkleApi.win_sparkle_set_did_not_find_update_callback(_notFoundCallback = notFoundCallback);
            WinSparkleApi.win_sparkle_set_did_find_update_callback(_foundCallback = foundCallback);
            if (errorCallback != null)
                WinSparkleApi.win_sparkle_set_error_callback(_errorCallback = errorCallback);
            WinSparkleApi.win_sparkle_check_update_without_ui();
        }
    }
}
