// Stand-in of the auto-update module's library: reads a component type from JSON without failing on
// a type that this build does not know.
namespace mpAutoUpdater.Web
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Чтение типа компонента из JSON: имя или число. Неизвестный тип читается как значение по
    /// умолчанию, а не как ошибка
    /// </summary>
    public class SafeComponentTypeConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType) => objectType == typeof(ComponentType);

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.String when Enum.TryParse((string)reader.Value, true, out ComponentType byName):
                    return byName;
                case JsonToken.Integer when Enum.IsDefined(typeof(ComponentType), Convert.ToInt32(reader.Value)):
                    return (ComponentType)Convert.ToInt32(reader.Value);
                default:
                    return default(ComponentType);
            }
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
