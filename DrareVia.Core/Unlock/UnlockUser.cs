using System.Collections.Generic;
using CommonLibrary;
using DrareVia.Core.Ralrevia;

namespace DrareVia.Core.Unlock
{
    /// <summary>
    /// Whom the licence server registered the unlocked tests to; empty while nothing is unlocked.
    /// </summary>
    public class UnlockUser
    {
        public string Email { get; set; } = string.Empty;

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public IList<string> GroupNames { get; set; } = new List<string>();

        public string ToJson()
        {
            var jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("email", Email)
                    .WriteProperty("firstName", FirstName)
                    .WriteProperty("lastName", LastName)
                    .WriteProperty("groups", string.Join(", ", GroupNames));
            });
            return jb.ToString();
        }

        /// <summary>
        /// The registration as HTML: to whom, which tests, and the copyright notice.
        /// </summary>
        public string GetFormatterInfo()
        {
            return $"<p>{RalreviaHelper.TextConstants.REGISTERED_INFO_TITLE_1}</p>"
                + $"<p>{FirstName} {LastName}<br/>{Email}</p>"
                + $"<p>{RalreviaHelper.TextConstants.REGISTERED_INFO_TITLE_2}</p>"
                + "<p>" + string.Join("<br/>", GroupNames) + "</p>"
                + $"<p>{RalreviaHelper.TextConstants.REGISTERED_INFO_COPYRIGHT}</p>";
        }
    }
}
