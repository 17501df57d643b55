/*
 * Declares the entry points of the native WinSparkle.dll that Updater calls through P/Invoke.
 * Updater passes the appcast URL, app details and callbacks first, then calls win_sparkle_init,
 * and calls win_sparkle_cleanup from Uninitialize. The callback setters are also called after
 * init, from CheckForUpdates, to swap handlers before a check.
 */
using System.Runtime.InteropServices;

namespace RendaTor.AutoUpdate
{
    /// <summary>
    /// No access modifier makes the class internal, so outside code reaches the native library only
    /// through Updater.
    /// </summary>
    static class WinSparkleApi
    {
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_init", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_init();

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_cleanup", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_cleanup();

        /// <summary>
        /// CharSet.Ansi marshals the URL as a narrow char string, unlike the app-detail setters
        /// below, which use Unicode and pass UTF-16 strings.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_appcast_url", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_appcast_url([In] string url);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_app_details", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void win_sparkle_set_app_details([In] string companyName, [In] string appName, [In] string appVersion, [In] string appLocation, [In] string allUsers);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_app_build_version", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void win_sparkle_set_app_build_version([In] string build);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_automatic_check_for_updates", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_set_automatic_check_for_updates([In] int state);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_get_automatic_check_for_updates", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_get_automatic_check_for_updates();

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_update_check_interval", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_set_update_check_interval([In] int interval);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_get_update_check_interval", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_get_update_check_interval();

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_get_last_check_time", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_get_last_check_time();

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_check_update_with_ui", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_check_update_with_ui();

        /// <summary>
        /// CheckForUpdates registers the found and not-found callbacks just before this call, so
        /// they are in place when the check reports back.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_check_update_without_ui", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_check_update_without_ui();

        /// <summary>
        /// FunctionPtr hands the native side a pointer that stays valid only while the managed
        /// delegate is alive, which is why Updater stores each delegate in a static field or
        /// property.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_error_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_error_callback(
            [MarshalAs(UnmanagedType.FunctionPtr)] ErrorCallback callback);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_can_shutdown_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_can_shutdown_callback(
            [MarshalAs(UnmanagedType.FunctionPtr)]CanShutdownCallback callback);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_shutdown_request_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_shutdown_request_callback(
            [MarshalAs(UnmanagedType.FunctionPtr)]ShutdownRequestCallback callback);

        /// <summary>
        /// CheckForUpdates can pass a null delegate here or to the found-update setter below, and
        /// it is marshaled as a null function pointer.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_did_not_find_update_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_did_not_find_update_callback(
            [MarshalAs(UnmanagedType.FunctionPtr)]UpdateNotFoundCallback callback);

        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_did_find_update_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_did_find_update_callback(
            [MarshalAs(UnmanagedType.FunctionPtr)]UpdateFoundCallback callback);
    }
}
