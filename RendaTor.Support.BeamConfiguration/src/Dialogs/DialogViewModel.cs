using System;
using Prism.Commands;
using Prism.Services.Dialogs;
using RendaTor.Support.BeamConfiguration.ViewModels;

namespace RendaTor.Support.BeamConfiguration.Dialogs
{
    /// <summary>
    /// Shared dialog logic: Title and Message come from the "title" and "message" parameters, and each button closes
    /// the dialog with the ButtonResult named by its text.
    /// </summary>
    public abstract class DialogViewModel : ViewModelBase, IDialogAware
    {
        private string _message;

        protected DialogViewModel()
        {
            CloseCommand = new DelegateCommand<string>(Close);
        }

        public event Action<IDialogResult> RequestClose;

        public abstract string[] Buttons { get; }

        public DelegateCommand<string> CloseCommand { get; }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters.GetValue<string>("title");
            Message = parameters.GetValue<string>("message");
        }

        private void Close(string button)
        {
            Enum.TryParse(button, true, out ButtonResult result);
            RequestClose?.Invoke(new DialogResult(result));
        }
    }
}
