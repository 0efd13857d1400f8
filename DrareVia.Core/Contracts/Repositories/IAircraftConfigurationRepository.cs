/*
 * Loads, saves and resets configuration by aircraft id, with RestoreDefaults returning the reset
 * configuration. It also reports whether an aircraft is multi-engine.
 */
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IAircraftConfigurationRepository
    {
        AircraftConfiguration GetConfigurationForAircraftId(int aircraftId);
        void SaveAircraftConfiguration(AircraftConfiguration newConfiguration, int aircraftId);
        AircraftConfiguration RestoreDefaults(int aircraftId);

        bool IsAircraftMultiEngine(int aircraftId);
    }
}
