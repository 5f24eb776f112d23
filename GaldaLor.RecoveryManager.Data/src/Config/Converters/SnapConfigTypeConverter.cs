/*
 * Serialises the SnapConfigType instances as their Value strings for Json.NET and maps strings
 * back onto the three known instances, so comparing the result by reference holds.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace GaldaLor.RecoveryManager.Data.Config.Converters
{
    /// <summary>
    /// Writes a SnapConfigType as its value and reads it back to the same static instance.
    /// </summary>
    public class SnapConfigTypeConverter : JsonConverter
    {
        private static readonly SnapConfigType[] Types = { SnapConfigType.None, SnapConfigType.SnapMirror, SnapConfigType.SnapVault };

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(SnapConfigType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null reads as None, never as null.
                return SnapConfigType.None;
            }
            var value = reader.Value as string;
            // Matches against the fixed list only; an unknown string throws below instead of
            // creating a new instance.
            var type = Types.FirstOrDefault(t => t.Value == value);
            if (type == null)
            {
                throw new JsonSerializationException(String.Format("Unknown SnapConfigType: {0}", reader.Value));
            }
            return type;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast throws if anything other than a SnapConfigType is passed.
            writer.WriteValue(((SnapConfigType) value).Value);
        }
    }
}
