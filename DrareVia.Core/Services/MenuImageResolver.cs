/*
 * Picks the menu image resource name for the current install. Some groups have one fixed image
 * regardless of aircraft, and these checks run first. For all other groups the aircraft id is
 * looked up in a fixed table, and ids not in the table fall back to a default image.
 */
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using System.Collections.Generic;

namespace DrareVia.Core.Services
{
    public class MenuImageResolver : IMenuImageResolver
    {
        private ISettingsRepository settingsRepository;

        /// <summary>
        /// Keys are not contiguous: 1 to 13 and 20 to 27, so ids 14 to 19 fall back to the default.
        /// </summary>
        private Dictionary<int, string> aircraftMenuImages;

        public MenuImageResolver(ISettingsRepository settingsRepository)
        {
            this.settingsRepository = settingsRepository;

            this.aircraftMenuImages = new Dictionary<int, string>
            {
                { 1, "MENU_PIPER_WARRIOR_II" },
                { 2, "MENU_CESSNA_150" },
                { 3, "MENU_CESSNA_152" },
                { 4, "MENU_C172N" },
                { 5, "MENU_CESSNA_172SP" },
                { 6, "MENU_CESSNA_172RG" },
                { 7, "MENU_PIPER_ARROW_II" },
                { 8, "MENU_KATANA" },
                { 9, "MENU_PIPER_SEMINOLE" },
                { 10, "MENU_TWIN_COMANCHE" },
                { 11, "MENU_PIPER_SENECA" },
                { 12, "MENU_CESSNA_310" },
                { 13, "MENU_BEECH_DUCHESS" },
                { 20, "MENU_PIPER_ARCHER_PA_28_180" },
                { 21, "MENU_PIPER_ARCHER_II_PA_28_181" },
                { 22, "MENU_DIAMOND_STAR_DA40" },
                { 23, "MENU_DIAMOND_DA42" },
                { 24, "MENU_CIRRUS_SR20" },
                { 25, "MENU_CIRRUS_SR22" },
                { 26, "MENU_CESSNA_162_SKYCATCHER" },
                { 27, "MENU_CESSNA_182Q" }
            };
        }

        /// <summary>
        /// For the groups checked here the aircraftId argument is ignored entirely. GroupId is read
        /// from the repository on each check.
        /// </summary>
        public string GetMenuImageForAircraftId(int aircraftId)
        {
            // balloon
            if (this.settingsRepository.GroupId == 7)
            {
                return "MENU_BALLON";
            }

            // helicopter
            if (this.settingsRepository.GroupId == 8)
            {
                return "MENU_HELI_PVT";
            }

            // helicopter
            if (this.settingsRepository.GroupId == 9)
            {
                return "MENU_HELI_IFR";
            }

            // helicopter
            if (this.settingsRepository.GroupId == 11)
            {
                return "MENU_HELI_CFI";
            }

            // seaplane
            if (this.settingsRepository.GroupId == 13)
            {
                return "MENU_SEAPLANE";
            }

            // glider
            if (this.settingsRepository.GroupId == 16)
            {
                return "MENU_GLIDER";
            }

            // tailwheel
            if (this.settingsRepository.GroupId == 17)
            {
                return "MENU_TAILWHEEL";
            }

            // For example id 14 has no entry and returns the Cessna 150 image, the same one as id
            // 2.
            if (!this.aircraftMenuImages.ContainsKey(aircraftId))
            {
                return "MENU_CESSNA_150";
            }

            return this.aircraftMenuImages[aircraftId];
        }
    }
}
