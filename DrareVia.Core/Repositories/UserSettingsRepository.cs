/*
 * Keeps per-user preferences as name/value text rows in the SETTING table, reached through named
 * persistence contexts, mostly "USER". Each property getter reads its row once into a nullable or
 * string field and returns that cached value afterwards, while each setter updates the field and
 * writes through with SetSettingValue. Typed values are encoded as text: ints in decimal, bools as
 * 1 or 0, dates as yyyyMMddHH, the viewed-message set as JSON and the password through Protect.
 * The installed-groups helpers walk groupRepository's installed groups and repoint the shared
 * GROUP_USER_TEMP context at each group's user database before reading or writing.
 * ResetMemoization clears the cached fields so the next reads go back to the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;

namespace DrareVia.Core.Repositories
{
    /// <summary>
    /// Per-user settings from the SETTING table in the USER database, cached in fields until
    /// ResetMemoization; setters write through at once.
    /// </summary>
    public class UserSettingsRepository : IUserSettingsRepository
    {
        /// <summary>
        /// Holds the named database contexts; the "USER" context and the GROUP_USER_TEMP context
        /// set by the installed-groups helpers are both reached through it.
        /// </summary>
        private IDSPersistence persistence;
        /// <summary>
        /// Supplies the installed groups, whether each has a user database, and that database's
        /// name for the installed-groups helpers.
        /// </summary>
        private IGroupRepository groupRepository;

        public UserSettingsRepository(IDSPersistence persistence, IGroupRepository groupRepository)
        {
            this.persistence = persistence;
            this.groupRepository = groupRepository;
        }

        /// <summary>
        /// Null means the row has not been read yet; once read, the value stays cached until
        /// ResetMemoization or the setter.
        /// </summary>
        private int? fontSize;
        public int FontSize
        {
            get
            {
                // A missing or non-numeric FONT_SIZE row reads as 14 through the int overload.
                if (!fontSize.HasValue)
                    fontSize = GetSettingValue("FONT_SIZE", 14, "USER");
                return fontSize.Value;
            }
            set
            {
                // The field is set before the write, so the getter returns the new value without
                // another query.
                fontSize = value;
                SetSettingValue("FONT_SIZE", value);
            }
        }

        private string userEmail;
        public string Email
        {
            get
            {
                // An empty or blank cached value is read again each time, so only non-empty emails
                // stay cached.
                if (string.IsNullOrWhiteSpace(userEmail))
                {
                    userEmail = GetSettingValue("USER_EMAIL", string.Empty, "USER");

                    if ( string.IsNullOrWhiteSpace(userEmail))
                    {
                        // Falls back to the user databases of installed groups when the current
                        // USER database has no email.
                        userEmail = GetSettingValueForInstalledGroups("USER_EMAIL", string.Empty);
                    }
                }
                return userEmail;
            }
            set
            {
                // The email is written to the current user database and to every installed group's
                // user database, keeping them the same.
                userEmail = value;
                SetSettingValue("USER_EMAIL", value, "USER");
                SetSettingValueForInstalledGroups("USER_EMAIL", value);
            }
        }

        private string userPassword;
        public string Password
        {
            get
            {
                // The stored text is passed through Unprotect, so both encrypted and plain stored
                // values come back as the readable password.
                if (string.IsNullOrWhiteSpace(userPassword))
                    userPassword = Unprotect(GetSettingValue("USER_PASSWORD", string.Empty, "USER"));
                return userPassword;
            }
            set
            {
                userPassword = value;
                // Clearing the password stores an empty string, which Unprotect returns unchanged
                // on the next read.
                SetSettingValue("USER_PASSWORD", Protect(value), "USER");
            }
        }

        /// <summary>
        /// The password is stored encrypted for the current user (DPAPI), as base 64.
        /// </summary>
        private static string Protect(string password)
        {
            // Null and empty both become an empty string, so nothing is encrypted for them.
            if (string.IsNullOrEmpty(password))
                return string.Empty;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A stored value that does not decrypt was written as plain text before the password was
        /// encrypted, and is read as it is.
        /// </summary>
        private static string Unprotect(string stored)
        {
            try
            {
                // The text is base 64 decoded, decrypted for the current Windows user and read as
                // UTF-8; null or empty input is returned as it is.
                return string.IsNullOrEmpty(stored) ? stored : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return stored;
            }
        }


        private bool? isLoggedIn;
        public bool IsLoggedIn
        {
            get
            {
                // The bool overload reads 1 or 0 from USER; with no row the getter returns false.
                if (!isLoggedIn.HasValue)
                    isLoggedIn = GetSettingValue("IS_LOGGED_IN", false);
                return isLoggedIn.Value;
            }
            set
            {
                isLoggedIn = value;
                SetSettingValue("IS_LOGGED_IN", value);
            }
        }

        private bool? isAutoSync;
        public bool IsAutoSync
        {
            get
            {
                // With no stored row, auto sync counts as on.
                if (!isAutoSync.HasValue)
                    isAutoSync = GetSettingValue("IS_AUTO_SYNC", true);
                return isAutoSync.Value;
            }
            set
            {
                isAutoSync = value;
                SetSettingValue("IS_AUTO_SYNC", value);
            }
        }

        private bool? syncOnStartup;
        public bool SyncOnStartup
        {
            get
            {
                // With no stored row, syncing on startup counts as on.
                if (!syncOnStartup.HasValue)
                    syncOnStartup = GetSettingValue("SYNC_ON_STARTUP", true);
                return syncOnStartup.Value;
            }
            set
            {
                syncOnStartup = value;
                SetSettingValue("SYNC_ON_STARTUP", value);
            }
        }

        private bool? showDemoView;
        public bool ShowDemoView
        {
            get
            {
                // With no stored row, the demo view is shown.
                if (!showDemoView.HasValue)
                    showDemoView = GetSettingValue("SHOW_DEMO_VIEW", true);
                return showDemoView.Value;
            }
            set
            {
                showDemoView = value;
                SetSettingValue("SHOW_DEMO_VIEW", value);
            }
        }

        private string viewedMessagesIds;
        public HashSet<string> ViewedMessagesIds
        {
            get
            {
                // A blank cache is refilled from the database; if it is still blank, a new empty
                // set is returned and nothing is cached.
                if (string.IsNullOrWhiteSpace(viewedMessagesIds))
                    viewedMessagesIds = GetSettingValue("VIEWED_MESSAGES_IDS", string.Empty, "USER");
                if (string.IsNullOrWhiteSpace(viewedMessagesIds))
                    return new HashSet<string>();
                // Each read deserializes a new set, so changes to the returned set are stored only
                // when it is assigned back.
                return JsonConvert.DeserializeObject<HashSet<string>>(viewedMessagesIds);
            }
            set
            {
                // The JSON text, not the set, is cached; assigning null stores the JSON literal
                // null, which later deserializes back to null rather than an empty set.
                viewedMessagesIds = JsonConvert.SerializeObject(value);
                SetSettingValue("VIEWED_MESSAGES_IDS", viewedMessagesIds, "USER");
            }
        }

        private string cachedMessagesJson;
        public string CachedMessagesJson
        {
            get
            {
                // A blank cached value is read again on each access, so only non-empty JSON stays
                // cached.
                if (string.IsNullOrWhiteSpace(cachedMessagesJson))
                    cachedMessagesJson = GetSettingValue("CACHED_MESSAGES_JSON", string.Empty, "USER");
                return cachedMessagesJson;
            }
            set
            {
                cachedMessagesJson = value;
                SetSettingValue("CACHED_MESSAGES_JSON", cachedMessagesJson, "USER");
            }
        }
        
        private string lastUpdateDate;
        public DateTime LastUpdateDate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(lastUpdateDate))
                    lastUpdateDate = GetSettingValue("LAST_UPDATE_DATE", string.Empty, "USER");

                // A missing date reads as DateTime.MinValue rather than throwing.
                if (string.IsNullOrWhiteSpace(lastUpdateDate))
                    return DateTime.MinValue;

                // Dates are stored to the hour as yyyyMMddHH in the Gregorian calendar, e.g. 14:35
                // on 3 May 2021 is stored as 2021050314, and minutes are lost on the round trip.
                return DateTime.ParseExact(lastUpdateDate, "yyyyMMddHH", CultureInfo.InvariantCulture);
            }
            set
            {
                // The cache keeps the formatted text, so reading right after a set also returns
                // the value cut to the hour.
                lastUpdateDate = value.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);
                SetSettingValue("LAST_UPDATE_DATE", lastUpdateDate, "USER");
            }
        }


        private string lastSyncDate;
        public DateTime LastSyncDate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(lastSyncDate))
                    lastSyncDate = GetSettingValue("LAST_SYNC_DATE", string.Empty, "USER");

                if (string.IsNullOrWhiteSpace(lastSyncDate))
                    return DateTime.MinValue;

                // ParseExact throws FormatException if the stored text is not exactly ten digits
                // in the yyyyMMddHH layout.
                return DateTime.ParseExact(lastSyncDate, "yyyyMMddHH", CultureInfo.InvariantCulture);
            }
            set
            {
                lastSyncDate = value.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);
                SetSettingValue("LAST_SYNC_DATE", lastSyncDate, "USER");
            }
        }

		private string dateAcceptedPrivacy;
		public DateTime DateAcceptedPrivacy
		{
			get
			{
                if (string.IsNullOrWhiteSpace(dateAcceptedPrivacy))
                    dateAcceptedPrivacy = GetSettingValue("DATE_ACCEPTED_PRIVACY", string.Empty, "USER");

                // As with the other dates, no stored value reads as DateTime.MinValue.
                if (string.IsNullOrWhiteSpace(dateAcceptedPrivacy))
                    return DateTime.MinValue;

                return DateTime.ParseExact(dateAcceptedPrivacy, "yyyyMMddHH", CultureInfo.InvariantCulture);
            }
			set
			{
                dateAcceptedPrivacy = value.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);
                SetSettingValue("DATE_ACCEPTED_PRIVACY", dateAcceptedPrivacy, "USER");
			}
		}

		private bool? fitExplanationImage;
        public bool FitExplanationImage
		{
			get
			{
                // With no stored row, explanation images are not fitted.
                if (!fitExplanationImage.HasValue)
                    fitExplanationImage = GetSettingValue("FIT_EXPLANATION_IMAGE", false);
                return fitExplanationImage.Value;
            }
			set
			{
                fitExplanationImage = value;
                SetSettingValue("FIT_EXPLANATION_IMAGE", value);
			}
		}

        public int GetSettingValue(string name, int defaultValue, string dbContext = "USER")
        {
            int valueParsed = defaultValue;

            // The lookup always uses the USER context, whatever dbContext is passed.
            string value = GetSettingValue(name, string.Empty, "USER");

            // Example: stored "16" returns 16, stored "" keeps defaultValue, and stored "abc"
            // fails TryParse and is reset to defaultValue.
            if (value != string.Empty && !Int32.TryParse(value, out valueParsed))
                valueParsed = defaultValue;

            return valueParsed;
        }

        public string GetSettingValue(string name, string defaultValue, string dbContext = "USER")
        {
            string value = defaultValue;

            // Names are trimmed and upper-cased, so " font_size " and "FONT_SIZE" reach the same
            // row; underscores in a name act as LIKE single-character wildcards.
            name = name.Trim().ToUpperInvariant();

            if (name != string.Empty)
            {
                // A missing row gives null and the default stays; a found value is trimmed, so
                // surrounding spaces never reach callers.
                string subvalue = persistence.Context[dbContext].GetScalar<string>("SELECT VALUE FROM SETTING WHERE NAME LIKE ?", name);
                if (subvalue != null)
                    value = subvalue.Trim();
            }

            return value;
        }

        /// <summary>
        /// Example: default true passes 1, so a missing row yields true; stored "0" yields false,
        /// and stored "2" also yields false.
        /// </summary>
        public bool GetSettingValue(string name, bool defaultValue)
        {
            // Booleans are stored as 1 and 0; any other stored number reads as false.
            return GetSettingValue(name, defaultValue ? 1 : 0, "USER") == 1;
        }    

        public void SetSettingValue(string name, string value, string dbContext = "USER")
        {
            // The name is normalized the same way as in the readers, so a write hits the row a
            // later read finds; a blank name writes nothing.
            name = name.Trim().ToUpperInvariant();

            if (name != string.Empty)
            {
                // Update or insert depends on a prior lookup with the same LIKE name match; the
                // two steps are separate statements.
                bool exists = persistence.Context[dbContext].RunQuery("SELECT VALUE FROM SETTING WHERE NAME LIKE ?", name).Any();
                if (exists)
                    persistence.Context[dbContext].ExecuteNonQuery("UPDATE SETTING SET VALUE=? WHERE NAME LIKE ?", value ?? string.Empty, name);
                else
                    persistence.Context[dbContext].ExecuteNonQuery("INSERT INTO SETTING(NAME, VALUE) VALUES(?, ?)", name, value ?? string.Empty);
            }
        }

        public void SetSettingValue(string name, int value)
        {
            // The int and bool overloads always write to USER; only the string overload takes a
            // context, which the installed-groups path uses.
            SetSettingValue(name, value.ToString(), "USER");
        }

        public void SetSettingValue(string name, bool value)
        {
            SetSettingValue(name, value ? 1 : 0);
        }

        public void ResetMemoization()
        {
            // Every cached field is cleared, so each getter queries the database again on its next
            // access.
            fontSize = null;
            userEmail = null;
            userPassword = null;
            isLoggedIn = null;
            isAutoSync = null;
            syncOnStartup = null;
            showDemoView = null;
            viewedMessagesIds = null;
            cachedMessagesJson = null;
            lastSyncDate = null;
            lastUpdateDate = null;
            dateAcceptedPrivacy = null;
            fitExplanationImage = null;
        }

        /// <summary>
        /// Returns the first value that differs from the default, in GetInstalled order; groups
        /// without a user database are skipped.
        /// </summary>
        public string GetSettingValueForInstalledGroups(string name, string defaultValue)
        {
            string value = defaultValue;

            // Groups are tried in the order GetInstalled returns them, and the first match wins.
            var installedGroups = groupRepository.GetInstalled();

            foreach (var group in installedGroups)
            {
                if (groupRepository.IsUserDbExists(group))
                {
                    // Each group's database is attached under the shared GROUP_USER_TEMP context,
                    // which points at the last group visited afterwards.
                    persistence.SetDB(groupRepository.GetUserDbName(group), "GROUP_USER_TEMP");

                    value = GetSettingValue(name, defaultValue, "GROUP_USER_TEMP");
                    // A group whose stored value equals defaultValue is treated like a missing one
                    // and the loop moves on; if no group differs, defaultValue comes back.
                    if ( value != defaultValue)
                    {
                        return value;
                    }
                }
            }

            return value;
        }

        public bool GetSettingValueForInstalledGroups(string name, bool defaultValue)
        {
            // Example: default false searches with "0"; the first group storing anything but "0"
            // decides, and only "1" reads as true.
            return GetSettingValueForInstalledGroups(name, defaultValue ? "1" : "0") == "1";
        }

        public int GetSettingValueForInstalledGroups(string name, int defaultValue)
        {
			// An empty string is used as the default, so any non-empty stored value counts as
			// found.
			string value = GetSettingValueForInstalledGroups(name, string.Empty);
            
			if ( string.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			int valueResult = defaultValue;
			// A non-numeric stored value yields 0 instead of the default, because TryParse sets
			// the out value to 0 on failure.
			Int32.TryParse(value, out valueResult);

			return valueResult;
        }

        public long GetSettingValueForInstalledGroups(string name, long defaultValue)
        {
            string value = GetSettingValueForInstalledGroups(name, string.Empty);

            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            long valueResult = defaultValue;
            // Same as the int overload: a failed parse returns 0.
            Int64.TryParse(value, out valueResult);

            return valueResult;
        }

        public void SetSettingValueForInstalledGroups(string name, string value)
        {
            var installedGroups = groupRepository.GetInstalled();

            foreach (var group in installedGroups)
            {
                if (groupRepository.IsUserDbExists(group))
                {
                    // Each installed group with a user database gets the value; groups without one
                    // are skipped and no database is created for them.
                    persistence.SetDB(groupRepository.GetUserDbName(group), "GROUP_USER_TEMP");

                    SetSettingValue(name, value, "GROUP_USER_TEMP");
                }
            }
        }

        public void SetSettingValueForInstalledGroups(string name, bool value)
        {
            // Bools are written as 1 or 0, matching what the bool reader compares against.
            SetSettingValueForInstalledGroups(name, value ? "1" : "0");
        }

        public void SetSettingValueForInstalledGroups(string name, int value)
        {
            SetSettingValueForInstalledGroups(name, value.ToString());
        }

        public void SetSettingValueForInstalledGroups(string name, long value)
        {
            SetSettingValueForInstalledGroups(name, value.ToString());
        }

    }
}
