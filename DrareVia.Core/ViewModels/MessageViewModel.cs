/*
 * Holds one message for display and derives its importance flags, colour and date text from
 * Importance and Date. MarkAsViewed records the message in the user settings, and
 * GetPrivacyMessage builds the privacy notice as such a message.
 */
using System;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Ralrevia;

namespace DrareVia.Core.ViewModels
{
    /// <summary>
    /// A message from the maker to the user; Importance 0 is normal, 1 high and 2 critical.
    /// </summary>
    public class MessageViewModel
    {
        public string Guid { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public DateTime Date { get; set; }

        public int Importance { get; set; }

        public bool IsNormal => Importance == 0;

        public bool IsHigh => Importance == 1;

        public bool IsCritical => Importance == 2;

        /// <summary>
        /// Importance 2 gets the critical colour and 1 the high one. Every other value, including 3
        /// or -1, gets the normal colour.
        /// </summary>
        public string HexColor => IsCritical ? "#D32F2F" : IsHigh ? "#F57C00" : "#1976D2";

        public string FormattedDate => Date.ToString("MMM dd yyyy");

        public void MarkAsViewed(IUserSettingsRepository userSettingsRepository)
        {
            // The list is written back through the setter so the repository sees the change. The
            // guid is added even when it is already present.
            var viewedMessagesIds = userSettingsRepository.ViewedMessagesIds;
            viewedMessagesIds.Add(Guid);
            userSettingsRepository.ViewedMessagesIds = viewedMessagesIds;
        }

        /// <summary>
        /// The privacy notice, critical until the user has accepted its latest version.
        /// </summary>
        public static MessageViewModel GetPrivacyMessage(IUserSettingsRepository userSettingsRepository)
        {
            var lastModified = RalreviaHelper.TextConstants.MOBILE_PRIVACY_POLICY_LASTMOD;
            // The guid carries the policy's modification date, so each new version of the notice
            // counts as a new message. It stays critical while the acceptance date is earlier than
            // that date.
            return new MessageViewModel
            {
                Guid = "PRIVACY_POLICY_" + lastModified.ToString("yyyyMMdd"),
                Subject = RalreviaHelper.TextConstants.MOBILE_PRIVACY_POLICY_TITLE,
                Body = RalreviaHelper.TextConstants.MOBILE_PRIVACY_POLICY_BODY,
                Date = lastModified,
                Importance = userSettingsRepository.DateAcceptedPrivacy < lastModified ? 2 : 0
            };
        }
    }
}
