/*
 * Opens the dialogs registered under the names "ErrorDialog" and "ConfirmationDialog". Each call
 * passes the title and message under the keys "title" and "message" and forwards the caller's
 * callback unchanged.
 */
using System;
using Prism.Services.Dialogs;

namespace RendaTor.Support.BeamConfiguration.Utility
{
    /// <summary>
    /// Shortcuts for the two registered dialogs.
    /// </summary>
    public static class DialogServiceExtensions
    {
        public static void ShowErrorDialog(this IDialogService dialogService, string title, string message,
            Action<IDialogResult> callback)
        {
            dialogService.ShowDialog("ErrorDialog", Parameters(title, message), callback);
        }

        public static void ShowConfirmationDialog(this IDialogService dialogService, string title, string message,
            Action<IDialogResult> callback)
        {
            dialogService.ShowDialog("ConfirmationDialog", Parameters(title, message), callback);
        }

        /// <summary>
        /// A new DialogParameters is built for each call, so entries from one dialog never carry
        /// over to the next.
        /// </summary>
        private static IDialogParameters Parameters(string title, string message)
        {
            var parameters = new DialogParameters();
            parameters.Add("title", title);
            parameters.Add("message", message);
            return parameters;
        }
    }
}
