using System.IO;
using System.Linq;
using System.Windows;
using NLog;
using NLog.Config;
using NLog.Targets;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using RendaTor.AutoUpdate;
using RendaTor.Common;
using RendaTor.Support.BeamConfiguration.Commands;
using RendaTor.Support.BeamConfiguration.Dialogs;
using RendaTor.Support.BeamConfiguration.Models;
using RendaTor.Support.BeamConfiguration.ViewModels;
using RendaTor.Support.BeamConfiguration.Views;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace RendaTor.Support.BeamConfiguration
{
    /// <summary>
    /// Builds the object graph by hand and shows the main window on the Advanced page. With --test, settings,
    /// service restart and key validation are simulated instead of touching the registry, the service or the API.
    /// </summary>
    public partial class App : Application
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public IBeamKeyValidator BeamKeyValidator { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var test = e.Args.Contains("--test");

            var logDestinationProvider = new LogDestinationProvider();
            ConfigureLogging(logDestinationProvider.FolderPath);
            Log.Info(test ? "Starting in test mode" : "Starting");

            // Set before Initialize, which hands it to the native updater; the property keeps it referenced.
            Updater.ShutdownCallback = () => Dispatcher.Invoke(Shutdown);
            Updater.Initialize();

            var eventAggregator = new EventAggregator();
            var applicationCommands = new ApplicationCommands();
            var updateService = new UpdateService();
            var beamSettingsProvider = test
                ? (IBeamSettingsProvider)new TestBeamSettingsProvider(eventAggregator)
                : new BeamSettingsProvider(eventAggregator, updateService);
            var serviceRestart = test
                ? (IServiceRestart)new TestServiceRestart(eventAggregator)
                : new ServiceRestart(eventAggregator);
            BeamKeyValidator = test
                ? (IBeamKeyValidator)new TestBeamKeyValidator()
                : new BeamKeyValidator(new ApplicationState());
            var regionManager = new RegionManager();
            var dialogService = new DialogService();

            regionManager.RegisterForNavigation("AdvancedOptionsView", () => new AdvancedOptionsView
            {
                DataContext = new AdvancedOptionsViewModel(beamSettingsProvider, eventAggregator, applicationCommands,
                    logDestinationProvider, dialogService, updateService)
            });
            // One view serves both dialogs; it adds Ctrl+C copying only for the error dialog.
            dialogService.RegisterDialog("ErrorDialog", () => new ConfirmationDialog(), () => new ErrorDialogViewModel());
            dialogService.RegisterDialog("ConfirmationDialog", () => new ConfirmationDialog(),
                () => new ConfirmationDialogViewModel());

            var viewModel = new MainWindowViewModel(regionManager, beamSettingsProvider, applicationCommands,
                eventAggregator, serviceRestart, dialogService, new SystemInformationProvider(), updateService);
            MainWindow = new MainWindow { DataContext = viewModel };
            MainWindow.Show();
            viewModel.NavigateCommand.Execute("AdvancedOptionsView");

            // The real provider loads on first access (already done by the view models); the test one loads here,
            // once every page is subscribed to the loaded event.
            if (beamSettingsProvider.Settings == null)
            {
                beamSettingsProvider.Load();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Updater.Uninitialize();
            LogManager.Shutdown();
            base.OnExit(e);
        }

        private static void ConfigureLogging(string folderPath)
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(folderPath, "BeamConfiguration.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}"
            };
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, file);
            LogManager.Configuration = config;
        }
    }
}
