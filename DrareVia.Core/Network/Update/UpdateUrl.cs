/*
 * Builds a query string onto the fixed updates address, starting with the settings' appid, for
 * subclasses to extend and read back with GetUrlString.
 */
using System;
using System.Text;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Extensions;

namespace DrareVia.Core.Network.Update
{
    public abstract class UpdateUrl
    {
        private StringBuilder updateUrlBuilder;
        const string updatesBaseUrl = "http://www.examprep.example/ralrevia/getupdates.asp?";

        public UpdateUrl(ISettingsRepository settingsRepository)
        {
            updateUrlBuilder = new StringBuilder(updatesBaseUrl);
            AddParameter("appid", settingsRepository.VersionId);
        }

        public void AddParameter(string name, string value)
        {
            // Only the first parameter, added while the builder still ends with '?', gets no '&';
            // values are percent-escaped, and a null value makes Uri.EscapeDataString throw.
            updateUrlBuilder.AppendFormat("{0}{1}={2}",
            updateUrlBuilder.EndsWith("?") ? "" : "&",
            name,
            Uri.EscapeDataString(value));
        }

        public void AddParameter(string name, int value)
        {
            AddParameter(name, value.ToString());
        }

        public string GetUrlString()
        {
            return updateUrlBuilder.ToString();
        }
    }
}
