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

    /// <summary>
    /// This class provides methods to control WinSparkle and to subscribe
    /// to its events.
    /// </summary>
    public static class Updater
    {
        public static void Initialize()
        {
            var url = "http://updates.example/prod/projector.xml";
            var entryAssembly = Assembly.GetExecutingAssembly();
            var company = ((AssemblyCompanyAttribute)entryAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0]);
            var appName = ((AssemblyProductAttribute)entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]);
            var version = entryAssembly.GetName().Version;

            WinSparkleApi.win_sparkle_set_appcast_url(url);

            string appdataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps\\RendaTor");
            string appDir = Path.GetDirectoryName(entryAssembly.Location);

            string appData = appdataDir == appDir ? "" : "1";


            WinSparkleApi.win_sparkle_set_app_details(company.Company, appName.Product, version.ToString(3), appDir, appData);
            WinSparkleApi.win_sparkle_set_error_callback(
            () =>
            {
                // nothing
            });

            WinSparkleApi.win_sparkle_set_can_shutdown_callback(() =>
            {
                return true;
            });

            if (ShutdownCallback != null) {
                WinSparkleApi.win_sparkle_set_shutdown_request_callback(ShutdownCallback);
            }

            WinSparkleApi.win_sparkle_init();
        }

        public static ShutdownRequestCallback ShutdownCallback { get; set; }

        public static void Uninitialize()
        {
            WinSparkleApi.win_sparkle_cleanup();
        }

        public static void CheckForUpdates(UpdateNotFoundCallback notFoundCallback)
        {
            WinSparkleApi.win_sparkle_set_did_not_find_update_callback(notFoundCallback);
            WinSparkleApi.win_sparkle_check_update_without_ui();
        }
    }
}
