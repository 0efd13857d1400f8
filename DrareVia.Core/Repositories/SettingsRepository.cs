/*
 * Reads named settings from the ZTBLSETTINGS table and caches four of them in nullable fields.
 * GroupId, VersionName, DateOfRelease and VersionId each query once on first read and reuse the
 * cached value until ResetMemoization clears the fields. AircraftType is computed from GroupId on
 * each read. The integer GetSettingValue overload builds on the string overload, which performs
 * the lookup.
 */
using System;
using System.Globalization;
using System.Linq;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Repositories
{
    public class SettingsRepository : ISettingsRepository
    {
        IDSPersistence persistence;

        public SettingsRepository(IDSPersistence persistence)
        {
            this.persistence = persistence;
        }

        /// <summary>
        /// Clearing the caches makes the next read of each memoized property query the database
        /// again.
        /// </summary>
        public void ResetMemoization()
        {
            groupId = null;
            versionName = null;
            dateOfRelease = null;
            versionId = null;
        }

        private int? groupId;
        public int GroupId
        { 
            get
            {
                if (groupId == null)
                    groupId = GetSettingValue("GroupID", 0, "_DEFAULT_");
                return groupId.Value;
            }
        }

        private string versionName;
        public string VersionName
        {
            get
            {
                if (versionName == null)
                    versionName = GetSettingValue("AppVersionName", String.Empty, "_DEFAULT_");
                return versionName;
            }
        }

        private DateTime? dateOfRelease;
        public DateTime DateOfRelease
        {
            get
            {
                if (dateOfRelease == null)
                {
                    DateTime dateOfReleaseValue;
                    // A missing or unparseable date falls back to today's date. That fallback is
                    // cached too, so it stays fixed until ResetMemoization is called.
                    if (!DateTime.TryParse(GetSettingValue("AppDateOfRelease", String.Empty, "_DEFAULT_"), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateOfReleaseValue))
                        dateOfReleaseValue = DateTime.Today;
                    dateOfRelease = dateOfReleaseValue;
                }
                return dateOfRelease.Value;
            }
        }

        private int? versionId;
        public int VersionId
        {
            get
            {
                if (versionId == null)
                    versionId = GetSettingValue("AppVersionID", 0, "_DEFAULT_");
                return versionId.Value;
            }
        }

        public AircraftType AircraftType
        {
            get
            {
                int[] airplaneGroupIds = { 1, 2, 3, 4, 5, 6 };
                int[] helicopterGroupIds = { 8, 9, 10, 11, 12 };

                // Group ids 1 through 6 map to Airplane and 8 through 12 map to Helicopter.
                // Anything else, including 7 and the default 0, gives Other.
                if (airplaneGroupIds.Contains(GroupId))
                {
                    return AircraftType.Airplane;
                }
                else if (helicopterGroupIds.Contains(GroupId))
                {
                    return AircraftType.Helicopter;
                }

                return AircraftType.Other;
            }
        }

        public int GetSettingValue(string name, int defaultValue, string dbContext = "_DEFAULT_")
        {
            int valueParsed = defaultValue;

            string value = GetSettingValue(name, string.Empty, dbContext);

            // An absent setting and an empty stored value both return the default. A failed
            // TryParse sets valueParsed to 0, so it is reset here: "abc" returns defaultValue,
            // while a stored " 42 " is trimmed by the string overload and parses to 42.
            if (value != string.Empty && !Int32.TryParse(value, out valueParsed))
                valueParsed = defaultValue;

            return valueParsed;
        }

        public string GetSettingValue(string name, string defaultValue, string dbContext = "_DEFAULT_")
        {
            string value = defaultValue;

            // The name is trimmed and upper-cased, and an empty name skips the query and returns
            // the default.
            name = name.Trim().ToUpperInvariant();

            if (name != string.Empty)
            {
                // SQLite's LIKE compares ASCII text case-insensitively, so the upper-cased name
                // still matches names stored in any case. A found value is trimmed, and a null
                // result keeps the default.
                string subvalue = persistence.Context[dbContext].GetScalar<string>("SELECT ZSVALUE FROM ZTBLSETTINGS WHERE ZSNAME LIKE ?", name);
                if (subvalue != null)
                    value = subvalue.Trim();
            }

            return value;
        }

    }

}
