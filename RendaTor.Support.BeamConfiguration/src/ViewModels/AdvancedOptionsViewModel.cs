/*
 * Backs the Advanced page. It mirrors the log and update flags from the shared BeamSettings into
 * bindable properties, and copies them back when the application-wide save-all command runs. The
 * constructor registers SaveCommand with SaveAllCommand, then either reads the settings at once or
 * waits for BeamSettingsLoadedEvent. A manual update check disables its button while the update
 * service works. The UpdateAvailable and UpdateNotAvailable events are answered with dialogs on
 * the UI thread. Accepting an update publishes UpdateRequestedEvent, which the main window acts
 * on.
 */
using System;
using System.IO;
using System.Windows;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using RendaTor.API;
using RendaTor.Support.BeamConfiguration.Commands;
using RendaTor.Support.BeamConfiguration.Data;
using RendaTor.Support.BeamConfiguration.Events;
using RendaTor.Support.BeamConfiguration.Models;
using RendaTor.Support.BeamConfiguration.Utility;

namespace RendaTor.Support.BeamConfiguration.ViewModels
{
    public class AdvancedOptionsViewModel : ViewModelBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly IUpdateService _updateService;
        private bool _isCheckForUpdatesEnabled;
        private bool _enableFileLog;
        private bool _uploadLog;
        private bool _autoCheckForUpdate;
        private bool _autoUpdate;
        private bool _userCanUpdate;

        public IBeamSettingsProvider BeamSettingsProvider { get; }
        private IEventAggregator EventAggregator { get; }
        private IApplicationCommands ApplicationCommands { get; }
        public ILogDestinationProvider LogDestinationProvider { get; }
        private IDialogService DialogService { get; }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand ShowLogFolderCommand { get; }
        public DelegateCommand CheckForUpdatesCommand { get; }

        public AdvancedOptionsViewModel(IBeamSettingsProvider beamSettingsProvider, IEventAggregator eventAggregator,
            IApplicationCommands applicationCommands, ILogDestinationProvider logDestinationProvider,
            IDialogService dialogService, IUpdateService updateService)
        {
            BeamSettingsProvider = beamSettingsProvider;
            EventAggregator = eventAggregator;
            ApplicationCommands = applicationCommands;
            LogDestinationProvider = logDestinationProvider;
            DialogService = dialogService;
            _updateService = updateService;
            SaveCommand = new DelegateCommand(Save);
            ShowLogFolderCommand = new DelegateCommand(ShowLogFolder);
            CheckForUpdatesCommand = new DelegateCommand(CheckForUpdates);
            Title = "Advanced";

            // Registering with SaveAllCommand makes Save run inside the main window's save-all
            // step, which happens before the provider writes the settings.
            ApplicationCommands.SaveAllCommand.RegisterCommand(SaveCommand);

            // With BeamSettingsProvider, reading Settings triggers Load, so the values are already
            // available here. With a provider that returns null until it is loaded, the properties
            // are filled when BeamSettingsLoadedEvent arrives.
            if(BeamSettingsProvider.Settings == null)
            {
                EventAggregator.GetEvent<BeamSettingsLoadedEvent>().Subscribe(SettingsLoaded);
            }
            else
            {
                SettingsLoaded(BeamSettingsProvider.Settings);
            }

            // The manual check starts enabled, and CheckForUpdates toggles it around each check.
            IsCheckForUpdatesEnabled = true;

            // Each handler shows its dialog through Application.Current.Dispatcher.Invoke, so the
            // dialog appears on the UI thread whichever thread raises the event.
            _updateService.UpdateAvailable += OnUpdateAvailable;
            _updateService.UpdateNotAvailable += OnUpdateNotAvailable;
        }

        private void OnUpdateNotAvailable()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The result callback ignores the dialog's answer.
                DialogService.ShowErrorDialog("Information", "No update is available", r => { });
            });
        }

        private void OnUpdateAvailable()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogService.ShowConfirmationDialog("Update is available",
                    $"New version of the RendaTor is available. Would you like to apply update now?",
                    r =>
                    {
                        // Only an explicit Yes publishes the request. Any other result returns
                        // without acting.
                        if(r.Result != ButtonResult.Yes)
                        {
                            return;
                        }
                        EventAggregator.GetEvent<UpdateRequestedEvent>().Publish();
                    });
            });
        }

        /// <summary>
        /// The check's enabled flag is false while the check is awaited, so repeated clicks cannot
        /// start overlapping checks.
        /// </summary>
        private async void CheckForUpdates()
        {
            IsCheckForUpdatesEnabled = false;
            await _updateService.CheckForUpdate(false, true);
            IsCheckForUpdatesEnabled = true;
        }

        /// <summary>
        /// Copies the five persisted flags into the bindable properties. AutoCheckForUpdate is
        /// assigned after AutoUpdate, so a stored auto-check of false also clears AutoUpdate. For
        /// example, stored AutoUpdate true with AutoCheckForUpdate false shows both as false.
        /// </summary>
        private void SettingsLoaded(BeamSettings settings)
        {
            UploadLog = settings.UploadLog;
            EnableFileLog = settings.EnableLog;
            AutoUpdate = settings.AutoUpdate;
            AutoCheckForUpdate = settings.AutoCheckForUpdate;
            UserCanUpdate = settings.UserCanUpdate;
        }

        /// <summary>
        /// False while a manual update check is running, true otherwise.
        /// </summary>
        public bool IsCheckForUpdatesEnabled
        {
            get
            {
                return _isCheckForUpdatesEnabled;
            }
            set
            {
                SetProperty(ref _isCheckForUpdatesEnabled, value);
            }
        }

        public bool EnableFileLog
        {
            get
            {
                return _enableFileLog;
            }
            set
            {
                SetProperty(ref _enableFileLog, value);
            }
        }

        public bool UploadLog
        {
            get
            {
                return _uploadLog;
            }
            set
            {
                SetProperty(ref _uploadLog, value);
            }
        }

        public bool AutoCheckForUpdate
        {
            get
            {
                return _autoCheckForUpdate;
            }
            set
            {
                SetProperty(ref _autoCheckForUpdate, value);
                // Turning auto-check off also turns auto-update off. Turning auto-check back on
                // leaves AutoUpdate false until it is set again.
                if (!value)
                {
                    AutoUpdate = false;
                }
            }
        }

        public bool AutoUpdate
        {
            get
            {
                return _autoUpdate;
            }
            set
            {
                SetProperty(ref _autoUpdate, value);
            }
        }

        public bool UserCanUpdate
        {
            get
            {
                return _userCanUpdate;
            }
            set
            {
                SetProperty(ref _userCanUpdate, value);
            }
        }

        private void Save()
        {
            // Writes straight into the shared BeamSettings object. Nothing is persisted until the
            // provider's Save runs afterwards.
            BeamSettingsProvider.Settings.EnableLog = EnableFileLog;
            BeamSettingsProvider.Settings.UploadLog = UploadLog;
            BeamSettingsProvider.Settings.AutoCheckForUpdate = AutoCheckForUpdate;
            // Auto-update is stored as true only when auto-check is also on. For example,
            // AutoCheckForUpdate false with AutoUpdate true stores false.
            BeamSettingsProvider.Settings.AutoUpdate = AutoCheckForUpdate && AutoUpdate;
            BeamSettingsProvider.Settings.UserCanUpdate = UserCanUpdate;
            Log.Debug("Advanced options saved");
        }

        private void ShowLogFolder()
        {
            try
            {
                // If the folder does not exist, an error dialog is shown instead of opening
                // anything.
                if(!Directory.Exists(LogDestinationProvider.FolderPath))
                {
                    DialogService.ShowErrorDialog("Error", "Log directory does not exist yet", r => { });
                    return;
                }

                // Process.Start on a directory path asks the shell to open that folder. Any
                // exception from here or from Directory.Exists is logged, not shown.
                System.Diagnostics.Process.Start(LogDestinationProvider.FolderPath);
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
