/*
 * Exercises the Beam configuration models and view models against the local-machine registry, the
 * shared update service and the node server, with no window opened. Each test instance first
 * rewrites InstallerConfig in the registry, so every test starts from the same group key, name,
 * password and flags. Dialogs go to a recorder that keeps each message and answers OK at once.
 * Service restarts go to a counter that can be told to throw. MainWindow builds the main and
 * advanced-options view models over one settings provider and one command set, so advanced-page
 * edits are what the main window's save writes; Save runs that save and waits until it is no
 * longer in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using RendaTor.AutoUpdate;
using RendaTor.Common;
using RendaTor.Logging;
using RendaTor.Support.BeamConfiguration.Commands;
using RendaTor.Support.BeamConfiguration.Data;
using RendaTor.Support.BeamConfiguration.Events;
using RendaTor.Support.BeamConfiguration.Models;
using RendaTor.Support.BeamConfiguration.ViewModels;
using Xunit;

namespace RendaTor.Tests
{
    /// <summary>
    /// The Beam configuration program's models and view models, without a window.
    /// </summary>
    [Collection("service")]
    public class BeamConfigurationTests
    {
        private readonly ServiceFixture _service;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own aggregator and its
        /// subscriptions do not carry into other tests.
        /// </summary>
        private readonly EventAggregator _events = new EventAggregator();
        private readonly UpdateService _updateService = new UpdateService();
        private readonly RecordingDialogs _dialogs = new RecordingDialogs();

        public BeamConfigurationTests(ServiceFixture service)
        {
            _service = service;
            // Removes the whole key before writing, so values written by an earlier test cannot
            // survive; passing false means an absent key is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(InstallerConfig.RegistryKey, false);
            new InstallerConfig
            {
                GroupKey = "key-1", GroupName = "Support Team", Uuid = "uuid-1", AuthType = "password",
                Password = "old-password", PasswordUpdated = true, HideUi = true, SessionPromptPolicy = "always-prompt"
            }.Save();
        }

        /// <summary>
        /// Keeps the "message" parameter of each dialog and completes it at once with OK, so code
        /// that waits on a dialog carries on without a user.
        /// </summary>
        private sealed class RecordingDialogs : IDialogService
        {
            public List<string> Messages { get; } = new List<string>();

            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            {
                Messages.Add(parameters.GetValue<string>("message"));
                callback(new DialogResult(ButtonResult.OK));
            }
        }

        /// <summary>
        /// The counter is raised before the optional throw, so a failed restart is still counted.
        /// </summary>
        private sealed class RecordingRestart : IServiceRestart
        {
            public int Restarts { get; private set; }
            public bool Fails { get; set; }

            public void Restart()
            {
                Restarts++;
                if (Fails)
                    throw new Exception("Failed to restart Beam service");
            }
        }

        [Fact]
        public void SettingsLoadAndSaveThroughTheRegistry()
        {
            BeamSettings loaded = null, saved = null;
            _events.GetEvent<BeamSettingsLoadedEvent>().Subscribe(s => loaded = s);
            _events.GetEvent<BeamSettingsSavedEvent>().Subscribe(s => saved = s);
            var provider = new BeamSettingsProvider(_events, _updateService);

            // The provider loads as it is built and publishes the same object it exposes through
            // Settings.
            Assert.Same(provider.Settings, loaded);
            Assert.Equal("key-1", loaded.GroupKey);
            Assert.Equal("old-password", loaded.Password);
            // The registry holds HideUi true, yet the loaded settings are expected to report
            // false.
            Assert.False(loaded.HideUi);

            // The password changes while PasswordUpdated is left alone, and HideUi and the group
            // name change too.
            loaded.Password = "not-updated";
            loaded.HideUi = true;
            loaded.GroupName = "Renamed Team";
            provider.Save();
            Assert.Same(loaded, saved);
            var config = new InstallerConfig();
            // After the save, the group name is written, but the password stays "old-password" and
            // HideUi stays false; the Uuid, which nothing touched, is kept.
            Assert.Equal(("Renamed Team", "old-password", false, "uuid-1"), (config.GroupName, config.Password, config.HideUi, config.Uuid));

            loaded.Password = "new-password";
            // With PasswordUpdated set, the next save does write the new password.
            loaded.PasswordUpdated = true;
            provider.Save();
            Assert.Equal("new-password", new InstallerConfig().Password);
        }

        private (MainWindowViewModel, AdvancedOptionsViewModel, RecordingRestart) MainWindow()
        {
            var commands = new ApplicationCommands();
            var provider = new BeamSettingsProvider(_events, _updateService);
            var restart = new RecordingRestart();
            var main = new MainWindowViewModel(null, provider, commands, _events, restart, _dialogs, new SystemInformationProvider(), _updateService);
            var advanced = new AdvancedOptionsViewModel(provider, _events, commands, new LogDestinationProvider(), _dialogs, _updateService);
            return (main, advanced, restart);
        }

        private static async Task Save(MainWindowViewModel main)
        {
            Assert.True(main.SaveCommand.CanExecute());
            main.SaveCommand.Execute();
            // The save finishes in the background, so this polls InProgress on a pool thread;
            // SpinUntil returns false when the 10 seconds run out.
            Assert.True(await Task.Run(() => SpinWait.SpinUntil(() => !main.InProgress, 10000)), "the save did not end");
        }

        [Fact]
        public async Task SaveChecksEveryPageWritesTheRegistryAndRestartsTheService()
        {
            var (main, advanced, restart) = MainWindow();
            advanced.EnableFileLog = true;
            advanced.AutoCheckForUpdate = true;
            advanced.AutoUpdate = true;
            // A page whose check throws ValidationException; once registered in the composite
            // SaveAllCommand, it makes the whole save fail its check.
            var invalidPage = new DelegateCommand(() => throw new ValidationException("The group key is missing"));
            main.ApplicationCommands.SaveAllCommand.RegisterCommand(invalidPage);

            await Save(main);
            // The message is the exception text plus ".", then "\n\r", then the notice that the
            // settings will not apply.
            Assert.Equal("The group key is missing.\n\rNew settings will not apply.", Assert.Single(_dialogs.Messages));
            // A failed check stops the save before anything is written or restarted.
            Assert.False(new InstallerConfig().EnableFileLog);
            Assert.Equal(0, restart.Restarts);

            (main, advanced, restart) = MainWindow();
            // Fresh view models with a fresh ApplicationCommands, so the failing page is no longer
            // part of SaveAllCommand.
            advanced.EnableFileLog = true;
            advanced.AutoCheckForUpdate = true;
            advanced.AutoUpdate = true;
            await Save(main);
            Assert.True(new InstallerConfig().EnableFileLog);
            Assert.True(await _updateService.GetAutoUpgradeEnabled());
            Assert.Equal(1, restart.Restarts);
            // A successful save adds no dialog; the one message is still the one from the first
            // round.
            Assert.Single(_dialogs.Messages);

            (main, advanced, restart) = MainWindow();
            // Now the restart throws after being counted.
            restart.Fails = true;
            advanced.UploadLog = true;
            await Save(main);
            // The restart failure is reported as the exception text followed by ".", and it is the
            // second recorded message.
            Assert.StartsWith("Failed to restart Beam service.", _dialogs.Messages[1]);
            // The upload-log setting still reaches the registry, so the registry is written before
            // the restart is attempted.
            Assert.True(new InstallerConfig().EnableUploadLog);
        }

        [Fact]
        public async Task AdvancedOptionsKeepAutoUpdateOnlyWithChecksAndReportAMissingLogFolder()
        {
            var (main, advanced, _) = MainWindow();
            advanced.AutoCheckForUpdate = true;
            advanced.AutoUpdate = true;
            // Clearing the update checks also clears AutoUpdate.
            advanced.AutoCheckForUpdate = false;
            Assert.False(advanced.AutoUpdate);

            // AutoUpdate is set again while checks are off, and the save still stores auto-upgrade
            // as disabled.
            advanced.AutoUpdate = true;
            await Save(main);
            Assert.False(await _updateService.GetAutoUpgradeEnabled());

            // A new random folder name under the temp path, which therefore does not exist yet.
            LogSettings.ApplicationFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            new AdvancedOptionsViewModel(new BeamSettingsProvider(_events, _updateService), _events, new ApplicationCommands(),
                new LogDestinationProvider(), _dialogs, _updateService).ShowLogFolderCommand.Execute();
            // This test's recorder holds only this one message, because a successful save adds
            // none.
            Assert.Equal("Log directory does not exist yet", Assert.Single(_dialogs.Messages));
        }

        [Fact]
        public async Task BeamKeyValidatorAsksTheService()
        {
            // Sets the API URL back to the shared server, because the sharing tests point it at a
            // server of their own.
            _service.Main.UseForApi();
            var validator = new BeamKeyValidator(new ApplicationState());

            var known = await validator.Validate("b3f1c2d4e5a6978812ab34cd56ef7890a1b2c3d4e5f60718293a4b5c6d7e8f90");
            Assert.True(known.Valid);
            Assert.Equal("Support Team", known.GroupName);
            var unknown = await validator.Validate("no-such-key");
            Assert.False(unknown.Valid);
            // An unrecognised key is rejected with the service's message rather than with an
            // exception.
            Assert.Equal("Unknown group key", unknown.Message);
        }

        [Fact]
        public async Task UpdateServiceKeepsItsFlagsAndTellsWhatTheFeedOffers()
        {
            // Both flags are stored first and then read back through the same update service.
            await _updateService.StoreAutoCheckForUpdatesEnabled(true);
            await _updateService.StoreUserCanUpdate(false);
            Assert.True(await _updateService.GetAutoCheckForUpdatesEnabled());
            Assert.False(await _updateService.GetUserCanUpdate());

            var told = new List<string>();
            _updateService.UpdateAvailable += () => told.Add("available");
            _updateService.UpdateNotAvailable += () => told.Add("not available");
            // Expected results: "later.xml" makes the updater report an update, and "current.xml"
            // makes it report none.
            foreach (var feed in new[] { "later.xml", "current.xml" })
            {
                Updater.AppcastUrl = _service.Main.Url + "updates/" + feed;
                // Initialize and Uninitialize pair around each check so that the next feed URL
                // takes effect.
                Updater.Initialize();
                var check = _updateService.CheckForUpdate(false, true);
                // The delay acts as a 15-second timeout; WhenAny returns the check only if it
                // finished first.
                Assert.True(await Task.WhenAny(check, Task.Delay(15000)) == check, "the updater did not answer");
                Updater.Uninitialize();
            }
            Assert.Equal(new[] { "available", "not available" }, told);
        }
    }
}
