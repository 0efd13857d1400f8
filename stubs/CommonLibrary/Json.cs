// Stand-in for the maker's CommonLibrary (not to be had): JSON writing used by the models and views.
using System;
using System.Text;
using Newtonsoft.Json;

namespace CommonLibrary
{
    public interface IJsonSerializable
    {
        string ToJson();
    }

    /// <summary>
    /// Storage classes of the maker's mobile platforms; on the desktop every folder is stored alike.
    /// </summary>
    public enum SafeStorageFolder
    {
        Default,
        TemporaryFolder,
        Saved
    }

    /// <summary>
    /// Writes one JSON object, property by property; nested objects are written through callbacks.
    /// </summary>
    public class JsonBuilder
    {
        private readonly StringBuilder json = new StringBuilder();
        private bool isFirstProperty = true;

        public JsonBuilder WriteObject(Action<JsonBuilder> writeProperties)
        {
            json.Append('{');
            isFirstProperty = true;
            writeProperties(this);
            json.Append('}');
            isFirstProperty = false;
            return this;
        }

        public JsonBuilder WriteObject(string name, Action<JsonBuilder> writeProperties)
        {
            WriteName(name);
            return WriteObject(writeProperties);
        }

        public JsonBuilder WriteProperty(string name, object value)
        {
            return WriteProperty(name, value, false);
        }

        /// <summary>
        /// With escapeNonAscii, characters outside ASCII in a string value are written as \u escapes.
        /// </summary>
        public JsonBuilder WriteProperty(string name, object value, bool escapeNonAscii)
        {
            WriteName(name);
            json.Append(value is string text
                ? JsonConvert.ToString(text, '"', escapeNonAscii ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default)
                : JsonConvert.ToString(value));
            return this;
        }

        private void WriteName(string name)
        {
            if (!isFirstProperty)
            {
                json.Append(',');
            }
            isFirstProperty = false;
            json.Append(JsonConvert.ToString(name)).Append(':');
        }

        public override string ToString()
        {
            return json.ToString();
        }
    }
}
