/*
 * Reads product data stored in an AutoCAD entity's extended data under the ModPlusProduct
 * application. Each ASCII string entry of the form Key=Value goes into a dictionary. BaseName and
 * ItemName must both be present, otherwise the result is null. Numbers are parsed with the
 * invariant culture; a missing or unparsable DocumentId becomes 0, and any other missing number
 * becomes null.
 */
namespace mpProductInt
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;

    /// <summary>
    /// Данные изделия в расширенных данных объекта: приложение "ModPlusProduct", затем строки
    /// "Ключ=Значение" (BaseName, DocumentId, ItemName, Length, Diameter, Width, Height, Mass)
    /// </summary>
    public static class XDataHelpersForProducts
    {
        /// <summary>
        /// Имя приложения расширенных данных изделия
        /// </summary>
        public const string AppName = "ModPlusProduct";

        /// <summary>
        /// Данные изделия, сохраненные в объекте; null, если объект не изделие
        /// </summary>
        public static MpProductToSave NewFromEntity(Entity entity)
        {
            // A null entity and an entity with no data for this application both give null.
            var xData = entity?.GetXDataForApplication(AppName);
            if (xData == null)
                return null;

            var values = new Dictionary<string, string>();
            // Only ASCII string entries are read, so the entry holding the application name itself
            // is skipped.
            foreach (var typedValue in xData.AsArray().Where(v => v.TypeCode == (int)DxfCode.ExtendedDataAsciiString))
            {
                var text = typedValue.Value as string ?? string.Empty;
                // Split at the first '=': "Length=1200" gives key Length and value 1200, and the
                // value may itself contain '='. An entry with no '=' or an empty key, as in "=5",
                // is ignored, and a repeated key keeps its last value.
                var index = text.IndexOf('=');
                if (index > 0)
                    values[text.Substring(0, index)] = text.Substring(index + 1);
            }

            if (!values.TryGetValue("BaseName", out var baseName) || !values.TryGetValue("ItemName", out var itemName))
                return null;

            return new MpProductToSave
            {
                BaseName = baseName,
                DocumentId = int.TryParse(Get(values, "DocumentId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : 0,
                ItemName = itemName,
                Length = GetDouble(values, "Length"),
                Diameter = GetDouble(values, "Diameter"),
                Width = GetDouble(values, "Width"),
                Height = GetDouble(values, "Height"),
                Mass = GetDouble(values, "Mass")
            };
        }

        private static string Get(Dictionary<string, string> values, string key) =>
            values.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// With the invariant culture "12.5" parses but "12,5" does not and yields null, as does a
        /// missing key, since parsing a null string fails.
        /// </summary>
        private static double? GetDouble(Dictionary<string, string> values, string key) =>
            double.TryParse(Get(values, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (double?)null;
    }
}
