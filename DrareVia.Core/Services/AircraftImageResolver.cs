/*
 * Maps an aircraft to the key of its picture in three steps. If the group has its own picture,
 * that picture wins over everything. Otherwise an id above 1000 gets one of two generic pictures,
 * chosen by isMultiEngine. Otherwise the aircraft's entry in the table is used, or a fixed default
 * key for ids the table lacks.
 */
using System.Collections.Generic;
using DrareVia.Core.Contracts.Services;

namespace DrareVia.Core.Services
{
    /// <summary>
    /// Names the picture of an aircraft, as MenuImageResolver names the menu's: groups without a
    /// choice of aircraft have one picture each, custom aircraft a single- or multi-engine one.
    /// </summary>
    public class AircraftImageResolver : IAircraftImageResolver
    {
        /// <summary>
        /// A group listed here shows the same picture whatever aircraft is chosen in it.
        /// </summary>
        private readonly Dictionary<int, string> groupImages = new Dictionary<int, string>
        {
            { 7, "AIRCRAFT_BALLON" },
            { 8, "AIRCRAFT_HELI_PVT" },
            { 9, "AIRCRAFT_HELI_IFR" },
            { 11, "AIRCRAFT_HELI_CFI" },
            { 13, "AIRCRAFT_SEAPLANE" },
            { 16, "AIRCRAFT_GLIDER" },
            { 17, "AIRCRAFT_TAILWHEEL" }
        };

        private readonly Dictionary<int, string> aircraftImages = new Dictionary<int, string>
        {
            { 1, "AIRCRAFT_PIPER_WARRIOR_II" },
            { 2, "AIRCRAFT_CESSNA_150" },
            { 3, "AIRCRAFT_CESSNA_152" },
            { 4, "AIRCRAFT_C172N" },
            { 5, "AIRCRAFT_CESSNA_172SP" },
            { 6, "AIRCRAFT_CESSNA_172RG" },
            { 7, "AIRCRAFT_PIPER_ARROW_II" },
            { 8, "AIRCRAFT_KATANA" },
            { 9, "AIRCRAFT_PIPER_SEMINOLE" },
            { 10, "AIRCRAFT_TWIN_COMANCHE" },
            { 11, "AIRCRAFT_PIPER_SENECA" },
            { 12, "AIRCRAFT_CESSNA_310" },
            { 13, "AIRCRAFT_BEECH_DUCHESS" },
            { 20, "AIRCRAFT_PIPER_ARCHER_PA_28_180" },
            { 21, "AIRCRAFT_PIPER_ARCHER_II_PA_28_181" },
            { 22, "AIRCRAFT_DIAMOND_STAR_DA40" },
            { 23, "AIRCRAFT_DIAMOND_DA42" },
            { 24, "AIRCRAFT_CIRRUS_SR20" },
            { 25, "AIRCRAFT_CIRRUS_SR22" },
            { 26, "AIRCRAFT_CESSNA_162_SKYCATCHER" },
            { 27, "AIRCRAFT_CESSNA_182Q" }
        };

        /// <summary>
        /// For example, aircraft 1500 in group 7 gets group 7's picture, while aircraft 1500 in
        /// group 1 gets a custom picture. isMultiEngine matters only in that second case.
        /// </summary>
        public string GetImageForAircraftId(int aircraftId, int groupId, bool isMultiEngine = false)
        {
            if (groupImages.ContainsKey(groupId))
            {
                return groupImages[groupId];
            }

            // Custom aircraft have ids above 1000 and no picture of their own.
            if (aircraftId > 1000)
            {
                return isMultiEngine ? "AIRCRAFT_CUSTOM_MULTI_ENGINE" : "AIRCRAFT_CUSTOM_SINGLE_ENGINE";
            }

            // Ids of 1000 and below that are not in the table, such as 14 or 1000 itself, fall
            // back to the same key as aircraft 2.
            return aircraftImages.ContainsKey(aircraftId) ? aircraftImages[aircraftId] : "AIRCRAFT_CESSNA_150";
        }
    }
}
