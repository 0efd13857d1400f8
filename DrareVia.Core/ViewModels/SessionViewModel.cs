/*
 * Carries a saved session's fields for the session lists and converts it to and from JSON. ToJson
 * writes one object with camel-case names, and FromJson reads an array of such objects.
 */
using System.Collections.Generic;
using CommonLibrary;
using Newtonsoft.Json;

namespace DrareVia.Core.ViewModels
{
    /// <summary>
    /// A saved session as the session lists show it.
    /// </summary>
    public class SessionViewModel : IJsonSerializable
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public bool Synchronized { get; set; }

        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public string ToJson()
        {
            var jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("id", Id)
                    .WriteProperty("name", Name)
                    .WriteProperty("label", Label)
                    .WriteProperty("synchronized", Synchronized)
                    .WriteProperty("groupId", GroupId)
                    .WriteProperty("groupName", GroupName);
            });
            return jb.ToString();
        }

        /// <summary>
        /// The cloud's session list, a JSON array of sessions; blank text gives none.
        /// </summary>
        public static IEnumerable<SessionViewModel> FromJson(string json)
        {
            // Blank text yields an empty list instead of a deserialization error.
            if (string.IsNullOrWhiteSpace(json))
            {
                return new SessionViewModel[0];
            }
            // Json.NET matches property names without regard to case, so the camel-case names that
            // ToJson writes read back into these properties.
            return JsonConvert.DeserializeObject<List<SessionViewModel>>(json);
        }
    }
}
