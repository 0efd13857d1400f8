/*
 * Carries an aircraft's id, name and question count and turns it into a JSON object with
 * JsonBuilder, writing only the id and name properties.
 */
using CommonLibrary;

namespace DrareVia.Core.Models
{
    public class Aircraft : IJsonSerializable
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string QuestionCount { get; set; }

        public string ToJson()
        {
            var jsonBuilder = new JsonBuilder();
            jsonBuilder.WriteObject(jb =>
            {
                jb.WriteProperty("id", Id)
                    .WriteProperty("name", Name);
            });
            return jsonBuilder.ToString();
        }
    }
}
