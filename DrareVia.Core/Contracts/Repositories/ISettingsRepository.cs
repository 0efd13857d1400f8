/*
 * Exposes the group, version, release date and aircraft type. It reads named settings as text or
 * integers with a fallback value, from the "_DEFAULT_" context unless told otherwise.
 */
using System;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface ISettingsRepository
    {
        int GroupId { get; }
        string VersionName { get; }
        int VersionId { get; }
        DateTime DateOfRelease { get; }
        AircraftType AircraftType { get; }

        string GetSettingValue(string name, string defaultValue, string dbContext = "_DEFAULT_");
        int GetSettingValue(string name, int defaultValue, string dbContext = "_DEFAULT_");
        void ResetMemoization();
    }
}
