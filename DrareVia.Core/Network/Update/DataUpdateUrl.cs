/*
 * Builds the update download URL for one configured group. It adds fixed request flags after the
 * appid that the base class writes first, plus one parameter that depends on the data update type.
 */
using System.Globalization;
using DrareVia.Core.Network.Update;

namespace DrareVia.Core.Network.Update
{
    public class DataUpdateUrl : UpdateUrl
    {
        public DataUpdateUrl(UpdateConfig updateConfig) : base(updateConfig.SettingsRepository)
        {
            AddParameter("gid", updateConfig.GroupId);
            AddParameter("gcode", updateConfig.GroupCode);
            AddParameter("sqlite", 1);
            AddParameter("v", updateConfig.ApplicationData.ApplicationVersion);
            AddParameter("ds", 1);
            AddParameter("definitions", 1);
            AddParameter("device", "win");

            switch (updateConfig.DataUpdateType)
            {
                case UpdateTask.DataUpdateType.Replace:
                    AddParameter("initial", 1);
                break;
                case UpdateTask.DataUpdateType.Patch:
                    // Patch sends the stored release date as lu, formatted month/day/year with the
                    // invariant culture so the current locale cannot alter it; AddParameter
                    // percent-escapes the slashes.
                    AddParameter("lu", updateConfig.SettingsRepository.DateOfRelease.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                break;
            }
        }
    }
}
