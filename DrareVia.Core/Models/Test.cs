/*
 * Holds a test's Id, Name and owning GroupId; ToJson writes only id and name, leaving GroupId out.
 */
using CommonLibrary;

namespace DrareVia.Core.Models
{
    public class Test : IJsonSerializable
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int GroupId { get; set; }

        public string ToJson()
        {
            JsonBuilder jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("id", Id)
                    .WriteProperty("name", Name);
            });

            return jb.ToString();
        }
    }
}
