/*
 * Exposes one BeamSettings instance, with Load and Save methods to read it in and write it out.
 */
using RendaTor.Support.BeamConfiguration.Data;

namespace RendaTor.Support.BeamConfiguration.Models
{
    public interface IBeamSettingsProvider
    {
        BeamSettings Settings { get; }
        void Load();

        void Save();
    }
}
