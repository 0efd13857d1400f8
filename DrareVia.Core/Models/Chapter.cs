/*
 * Holds a chapter's id, name and question count and writes them as camel-case JSON. Equality and
 * hash code use only Id and Name, so chapters differing only in QuestionCount count as the same
 * item in a HashSet<Chapter>.
 */
using CommonLibrary;

namespace DrareVia.Core.Models
{
    public class Chapter : IJsonSerializable
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int QuestionCount { get; set; }

        public string ToJson()
        {
            JsonBuilder jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("id", Id)
                    .WriteProperty("name", Name)
                    .WriteProperty("questionCount", QuestionCount);
            });

            return jb.ToString();
        }

        public override int GetHashCode()
        {
            // Hashes the id text joined with the name: Id 7 and Name "Air" hash "7Air". A null
            // Name joins as empty.
            return (Id.ToString() + Name).GetHashCode();
        }

        public override bool Equals(object other)
        {
            if (!(other is Chapter otherChapter))
            {
                return false;
            }

            return Id == otherChapter.Id && Name == otherChapter.Name;
        }
    }
}
