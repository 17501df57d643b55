/*
 * Drives the main window: navigation between views, the status text and busy flag, and a
 * three-stage save. Save first runs the shared SaveAllCommand, through which registered pages copy
 * their values into BeamSettings and may throw ValidationException. It then persists the settings
 * through the provider and finally restarts the service. A failure in either of the first two
 * stages shows an error dialog and stops the save. InProgress starts true and is cleared once
 * settings are loaded, so Save stays disabled until then and while any stage or update is running.
 * UpdateRequestedEvent starts an update install, with the window's close button greyed out through
 * user32 calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using RendaTor.API;
using RendaTor.Common;
using RendaTor.Support.BeamConfiguration.Commands;
using RendaTor.Support.BeamConfiguration.Data;
using RendaTor.Support.BeamConfiguration.Events;
using RendaTor.Support.BeamConfiguration.Models;
using RendaTor.Support.BeamConfiguration.Utility;

namespace RendaTor.Support.BeamConfiguration.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly IRegionManager _regionManager;
        private readonly IBeamSettingsProvider _beamSettingsProvider;
        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;
        private readonly IServiceRestart _serviceRestart;
        private readonly IDialogService _dialogService;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly IUpdateService _updateService;
        /// <summary>
        /// Starts true, so Save stays disabled until OnBeamSettingsLoaded clears it.
        /// </summary>
        private bool _inProgress = true;
        private string _state;

        public IApplicationCommands ApplicationCommands
        {
            get { return _applicationCommands; }
            set { SetProperty(ref _applicationCommands, value); }
        }

        public string State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        public bool InProgress
        {
            get { return _inProgress; }
            set { SetProperty(ref _inProgress, value); }
        }

        /// <summary>
        /// GetSystemMenu and EnableMenuItem grey out or restore the Close item of the window's
        /// system menu. Changing that item also greys out or restores the title-bar close button.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Win32 values: MF_GRAYED disables and greys a menu item, MF_ENABLED restores it, and
        /// SC_CLOSE identifies the Close command.
        /// </summary>
        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_ENABLED = 0x00000000;
        private const uint SC_CLOSE = 0xF060;

        /// <summary>
        /// Asks the system information provider for the version on every read.
        /// </summary>
        public string Version
        {
            get { return $"Version {_systemInformationProvider.GetSystemInfo().AppVersion}"; }
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }

        public MainWindowViewModel(IRegionManager regionManager,
                                    IBeamSettingsProvider beamSettingsProvider,
                                    IApplicationCommands applicationCommands,
                                    IEventAggregator eventAggregator,
                                    IServiceRestart serviceRestart,
                                    IDialogService dialogService,
                                    ISystemInformationProvider systemInformationProvider,
                                    IUpdateService updateService)
        {
            _beamSettingsProvider = beamSettingsProvider;
            ApplicationCommands = applicationCommands;
            _eventAggregator = eventAggregator;
            _serviceRestart = serviceRestart;
            _dialogService = dialogService;
            _systemInformationProvider = systemInformationProvider;
            _regionManager = regionManager;
            _updateService = updateService;
            // Whether Save can run depends on SaveAllCommand, so its CanExecuteChanged is
            // forwarded to SaveCommand.
            ApplicationCommands.SaveAllCommand.CanExecuteChanged += SaveAllCommand_CanExecuteChanged;
            NavigateCommand = new DelegateCommand<string>(Navigate);
            // ObservesProperty re-evaluates CanSave whenever InProgress raises PropertyChanged.
            SaveCommand = new DelegateCommand(Save, CanSave)
                .ObservesProperty(() => InProgress);

            // If the provider already has settings, the loaded handler runs now and clears
            // InProgress immediately.
            if (_beamSettingsProvider.Settings == null)
            {
                _eventAggregator.GetEvent<BeamSettingsLoadedEvent>().Subscribe(OnBeamSettingsLoaded);
            }
            else
            {
                OnBeamSettingsLoaded(_beamSettingsProvider.Settings);
            }

            _eventAggregator.GetEvent<ServiceRestartedEvent>().Subscribe(OnServiceRestarted);
            _eventAggregator.GetEvent<ViewStateUpdatedEvent>().Subscribe(OnViewStateUpdated);
            _eventAggregator.GetEvent<UpdateRequestedEvent>().Subscribe(UpdateRequested);
            State = "Loading";
        }

        /// <summary>
        /// Greys out the close button and marks the window busy for the whole install.
        /// </summary>
        private async void UpdateRequested()
        {
            SetCloseButtonEnabled(false);
            InProgress = true;
            State = "The update is being installed. Please wait...";
            try
            {
                // The dialog and the close-button work go through Dispatcher.Invoke so they run on
                // the UI thread. A false result shows an error dialog. If UpdateAsync faults,
                // reading t.Result throws inside the continuation, the awaited task faults, and
                // the catch below logs the error and re-enables the window.
                await _updateService.UpdateAsync(true).ContinueWith(t =>
                {
                    InProgress = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SetCloseButtonEnabled(true);
                        if(!t.Result)
                        {
                            _dialogService.ShowErrorDialog("Error", "Failed to install update.", result => {});
                        }
                    });
                });
            }
            catch(Exception e)
            {
                Log.Error(e);
                InProgress = false;
                SetCloseButtonEnabled(true);
            }
        }

        private void SaveAllCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void OnViewStateUpdated()
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Save is allowed only when SaveAllCommand reports it can execute and nothing is in
        /// progress.
        /// </summary>
        private bool CanSave()
        {
            return ApplicationCommands.SaveAllCommand.CanExecute(null) && !InProgress;
        }

        /// <summary>
        /// Each stage runs through Task.Run and is awaited, so the UI thread stays free. State is
        /// updated before each stage.
        /// </summary>
        private async void Save()
        {
            Log.Trace("Entered save command");
            InProgress = true;

            try
            {
                State = "Checking data";
                // An exception thrown by a command registered with SaveAllCommand comes back
                // through this await.
                await Task.Run(() => ApplicationCommands.SaveAllCommand.Execute(null));
                Log.Debug("Data prepared");
            }
            catch(ValidationException e)
            {
                // The validation message is shown to the user, and the return skips both the write
                // and the restart.
                Log.Error(e, "Configuration check failed");
                Log.Trace("Exited save command");
                _dialogService.ShowErrorDialog("Error", e.Message + ".\n\rNew settings will not apply.", r => { });
                InProgress = false;
                return;
            }
            catch(Exception e)
            {
                // Any other failure is logged in full but shown to the user only as a generic
                // message.
                Log.Error(e, "Configuration check failed");
                Log.Trace("Exited save command");
                _dialogService.ShowErrorDialog("Error", "Validation failed.\n\rNew settings will not apply.", r => { });
                InProgress = false;
                return;
            }

            try
            {
                State = "Saving to the registry";
                // The provider wraps any save failure in one exception. If it fails, the return
                // below means the service is not restarted.
                await Task.Run(() => _beamSettingsProvider.Save());
                Log.Info("Configuration saved.");
            }
            catch(Exception e)
            {
                Log.Error(e, "Failed to save configuration to the registry.");
                Log.Trace("Exited save command");
                _dialogService.ShowErrorDialog("Error", "Unable to save new settings.\n\rChanges will not apply.", r => { });
                InProgress = false;
                return;
            }

            try
            {
                State = "Restarting Beam service";
                // A restart failure does not roll back the saved settings. The dialog states that
                // they take effect after the next restart.
                await Task.Run(() => _serviceRestart.Restart());
                Log.Info("Beam service restarted");
            }
            catch(Exception e)
            {
                Log.Error(e, $"Failed to restart Beam service. {e.Message}");
                _dialogService.ShowErrorDialog("Error", "Failed to restart Beam service.\n\rNew settings will not take effect until the Beam service has been restarted.", r => { });
            }
            finally
            {
                Log.Trace("Exited save command");
                // Clears InProgress after success and failure alike. OnServiceRestarted may
                // already have cleared it when the restart event was published.
                InProgress = false;
            }
        }

        private void OnServiceRestarted()
        {
            // ServiceRestartedEvent is published from inside Restart, which runs through Task.Run
            // here. With Prism's default publisher-thread delivery, this handler therefore runs on
            // that worker thread.
            InProgress = false;
        }

        private void OnBeamSettingsLoaded(BeamSettings settings)
        {
            // Clears the initial busy state and re-evaluates Save once the settings exist.
            InProgress = false;
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void Navigate(string viewName)
        {
            // Navigates ContentRegion to the view named by the command parameter. The callback
            // ignores the NavigationResult.
            _regionManager.RequestNavigate("ContentRegion", viewName, Callback);
        }

        private void Callback(NavigationResult result)
        {
        }

        private void SetCloseButtonEnabled(bool enabled)
        {
            // Uses the main window's handle. With bRevert false, GetSystemMenu returns the
            // window's current menu so it can be edited.
            EnableMenuItem(
                GetSystemMenu(new WindowInteropHelper(Application.Current.MainWindow).Handle, false),
                SC_CLOSE, enabled ? MF_ENABLED : MF_GRAYED);
        }
    }
}
