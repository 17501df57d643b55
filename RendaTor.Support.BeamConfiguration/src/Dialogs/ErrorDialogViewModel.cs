using System;
using System.Windows;
using NLog;
using Prism.Commands;

namespace RendaTor.Support.BeamConfiguration.Dialogs
{
    /// <summary>
    /// Error or information message with an OK button; Ctrl+C copies the message.
    /// </summary>
    public class ErrorDialogViewModel : DialogViewModel
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly string[] OkButton = { "OK" };

        public ErrorDialogViewModel()
        {
            CopyContentCommand = new DelegateCommand(CopyContent);
        }

        public override string[] Buttons => OkButton;

        public DelegateCommand CopyContentCommand { get; }

        private void CopyContent()
        {
            // The clipboard can be held by another program, in which case the copy is only logged as failed.
            try
            {
                Clipboard.SetText(Message ?? string.Empty);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to copy the message to the clipboard");
            }
        }
    }
}
