/*
 * Holds a group with install and unlock flags. IsUpToDate is stored not on the instance but in a
 * static dictionary keyed by Abbreviation. Every Group with the same abbreviation therefore shares
 * one flag, and the flag outlives the objects. ToJson includes that shared value.
 */
using CommonLibrary;
using System.Collections.Generic;

namespace DrareVia.Core.Models
{
    public class Group : IJsonSerializable
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public bool IsInstalled { get; set; }

        public bool IsUnlocked { get; set; }

        public bool IsUpToDate
        {
            get
            {
                // An abbreviation never set reads as false. A null Abbreviation makes both
                // accessors throw, since dictionary keys can't be null.
                if (!upToDateContainer.ContainsKey(Abbreviation))
                {
                    return false;
                }

                return upToDateContainer[Abbreviation];
            }
            set => upToDateContainer[Abbreviation] = value;
        }

        private static Dictionary<string, bool> upToDateContainer = new Dictionary<string, bool>();

        public string ToJson()
        {
            JsonBuilder jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("id", Id)
                    .WriteProperty("name", Name)
                    .WriteProperty("abbreviation", Abbreviation)
                    .WriteProperty("isInstalled", IsInstalled)
                    .WriteProperty("isUpToDate", IsUpToDate)
                    .WriteProperty("isUnlocked", IsUnlocked);
            });

            return jb.ToString();
        }
    }
}
