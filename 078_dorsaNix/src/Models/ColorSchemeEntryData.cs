using Autodesk.Revit.DB;

namespace dorsaNix.Models
{
    /// <summary>
    /// One colour of a scheme together with the string value it stands for.
    /// </summary>
    public class ColorSchemeEntryData
    {
        public ColorSchemeEntryData(string stringValue, byte red, byte green, byte blue)
        {
            // Each channel is a byte, so every component is limited to 0 to 255.
            Color = new Color(red, green, blue);
            StringValue = stringValue;
        }

        /// <summary>
        /// Цвет описанный в данных схемы
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Значение в виде строки, которое будет описывать данный цвет
        /// </summary>
        public string StringValue { get; }
    }
}
