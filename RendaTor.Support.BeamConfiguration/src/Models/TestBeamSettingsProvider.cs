/*
 * Implements IBeamSettingsProvider with fixed in-memory values. Load builds a hard-coded
 * BeamSettings and publishes BeamSettingsLoadedEvent. Save waits three seconds and then publishes
 * BeamSettingsSavedEvent, without writing anything.
 */
using System.Threading.Tasks;
using Prism.Events;
using RendaTor.Support.BeamConfiguration.Data;
using RendaTor.Support.BeamConfiguration.Events;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public class TestBeamSettingsProvider : IBeamSettingsProvider
    {
        private BeamSettings _settings;
        private IEventAggregator EventAggregator { get; }

        public TestBeamSettingsProvider(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Unlike BeamSettingsProvider, reading Settings here never triggers Load, so it stays null
        /// until Load is called.
        /// </summary>
        public BeamSettings Settings => _settings;

        public void Load()
        {
            var settings = new BeamSettings()
            {
                GroupKey = "sdfghjklsdfghjkmsdfghnjasdfghnm",
                Uuid = "f5e0307412234baeb287bc935b16f03b",
                HideUi = true,
                DeactivateBeamService = false,
                AuthenticationType = "password",
                Password = "password",
                Label = "label1",
                Tags = "tag2,tag3",
                AutoCheckForUpdate = true,
                AutoUpdate = true,
                EnableLog = true,
                UploadLog = true
            };

            _settings = settings;
            EventAggregator.GetEvent<BeamSettingsLoadedEvent>().Publish(_settings);
        }

        public void Save()
        {
            // Task.Delay(...).Wait() blocks the calling thread for the full three seconds.
            Task.Delay(3000).Wait();
            EventAggregator.GetEvent<BeamSettingsSavedEvent>().Publish(_settings);
        }
    }
}
