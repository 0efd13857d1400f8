/*
 * Kinds of aircraft, exposed through ISettingsRepository.AircraftType.
 */
namespace DrareVia.Core.Utils
{
    public enum AircraftType
    {
        Airplane,
        Helicopter,
        Other
    }
}
