/*
 * Holds per-user preferences, account state and sync state as read-write properties. It also reads
 * other named settings as text or integers with a fallback value.
 */
using System;
using System.Collections.Generic;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IUserSettingsRepository
    {
        int FontSize { get; set; }
        string Email { get; set; }
        string Password { get; set; }
        bool IsLoggedIn { get; set; }
        bool IsAutoSync { get; set; }
        bool SyncOnStartup { get; set; }
        bool ShowDemoView { get; set; }
        HashSet<string> ViewedMessagesIds { get; set; }

        string CachedMessagesJson { get; set; }
        DateTime LastUpdateDate { get; set; }
        DateTime LastSyncDate { get; set; }

        DateTime DateAcceptedPrivacy { get; set; }
        bool FitExplanationImage { get; set; }

        /// <summary>
        /// Defaults to the "USER" context, unlike the "_DEFAULT_" context used by
        /// ISettingsRepository, so the same setting name can resolve in a different context.
        /// </summary>
        string GetSettingValue(string name, string defaultValue, string dbContext = "USER");
        int GetSettingValue(string name, int defaultValue, string dbContext = "USER");
        void ResetMemoization();
    }
}
