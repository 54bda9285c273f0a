/*
 * Converts text style settings between three forms: a drawing's TextStyleTableRecord, the
 * TextStyleData model and an XML element. ToData reads a record into data, and ToXml writes that
 * data as an element with a nested Font child. GetTextStyleData reads such an element back and
 * fills a default for each attribute that is missing or cannot be parsed. CreateRecord and ApplyTo
 * write data into a new or existing record. The font is stored as five flat fields and rebuilt as
 * a FontDescriptor on write.
 */
namespace peldeNia.Services
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Models;
    using Teigha.DatabaseServices;
    using Teigha.GraphicsInterface;
    using static System.Convert;

    /// <summary>
    /// Работа с текстовым стилем
    /// </summary>
    public static class TextServise
    {
        /// <summary>
        /// Возвращает данные стиля из записи
        /// </summary>
        /// <param name="textStyleTableRecord">Запись из таблицы текстовых стилей</param>
        /// <returns>Данные из записи</returns>
        public static TextStyleData ToData(this TextStyleTableRecord textStyleTableRecord)
        {
            // A null record gives null instead of throwing.
            if (textStyleTableRecord == null)
                return null;
            // The font descriptor is read once and split into the five Font fields, which ApplyTo
            // later joins back into one descriptor.
            var font = textStyleTableRecord.Font;
            // PaperOrientation is kept as a bool that is true only for
            // PaperOrientationStates.True; every other state becomes false.
            return new TextStyleData
            {
                Name = textStyleTableRecord.Name,
                BigFontFileName = textStyleTableRecord.BigFontFileName,
                FileName = textStyleTableRecord.FileName,
                IsShapeFile = textStyleTableRecord.IsShapeFile,
                IsVertical = textStyleTableRecord.IsVertical,
                FlagBits = textStyleTableRecord.FlagBits,
                ObliquingAngle = textStyleTableRecord.ObliquingAngle,
                PriorSize = textStyleTableRecord.PriorSize,
                TextSize = textStyleTableRecord.TextSize,
                XScale = textStyleTableRecord.XScale,
                Annotative = textStyleTableRecord.Annotative,
                HasSaveVersionOverride = textStyleTableRecord.HasSaveVersionOverride,
                PaperOrientation = textStyleTableRecord.PaperOrientation == PaperOrientationStates.True,
                FontTypeFace = font.TypeFace,
                FontBold = font.Bold,
                FontItalic = font.Italic,
                FontCharacterSet = font.CharacterSet,
                FontPitchAndFamily = font.PitchAndFamily
            };
        }

        /// <summary>
        /// Возвращает XML-элемент на данных
        /// </summary>
        /// <param name="textStyleData">Данные текствого стиля</param>
        public static XElement ToXml(this TextStyleData textStyleData)
        {
            // The attribute names here are the ones GetTextStyleData reads, so written data can be
            // read back. SetAttributeValue with a null value writes no attribute, so a null
            // BigFontFileName comes back as null.
            var element = new XElement("TextStyleTableRecord");
            element.SetAttributeValue("Name", textStyleData.Name);
            element.SetAttributeValue("BigFontFileName", textStyleData.BigFontFileName);
            element.SetAttributeValue("FileName", textStyleData.FileName);
            element.SetAttributeValue("IsShapeFile", textStyleData.IsShapeFile);
            element.SetAttributeValue("IsVertical", textStyleData.IsVertical);
            element.SetAttributeValue("FlagBits", textStyleData.FlagBits);
            // Numbers and booleans are converted by XAttribute in a culture-independent form,
            // which matches the InvariantCulture parsing used when reading.
            element.SetAttributeValue("ObliquingAngle", textStyleData.ObliquingAngle);
            element.SetAttributeValue("PriorSize", textStyleData.PriorSize);
            element.SetAttributeValue("TextSize", textStyleData.TextSize);
            element.SetAttributeValue("XScale", textStyleData.XScale);
            // The enum is stored by its name, which Enum.TryParse accepts when reading.
            element.SetAttributeValue("Annotative", textStyleData.Annotative);
            element.SetAttributeValue("HasSaveVersionOverride", textStyleData.HasSaveVersionOverride);
            element.SetAttributeValue("PaperOrientation", textStyleData.PaperOrientation);
            // The font is written as a child element, not as attributes of the record element.
            var fontEl = new XElement("Font");
            fontEl.SetAttributeValue("TypeFace", textStyleData.FontTypeFace);
            fontEl.SetAttributeValue("Bold", textStyleData.FontBold);
            fontEl.SetAttributeValue("Italic", textStyleData.FontItalic);
            fontEl.SetAttributeValue("CharacterSet", textStyleData.FontCharacterSet);
            fontEl.SetAttributeValue("PitchAndFamily", textStyleData.FontPitchAndFamily);
            element.Add(fontEl);

            return element;
        }

        /// <summary>
        /// Данные стиля текста из XML-элемента
        /// </summary>
        public static TextStyleData GetTextStyleData(this XElement element)
        {
            // Parsing never throws on bad input: each missing or invalid attribute falls back to a
            // default. Booleans default to false, CharacterSet to 0, Name to "Error No Name",
            // FileName to "isocpeur.ttf" and Annotative to True.
            var data = new TextStyleData();
            // With no Font element, the null-conditional chain gives a null TypeFace and the font
            // defaults.
            var fontEl = element.Element("Font");
            data.FontTypeFace = fontEl?.Attribute("TypeFace")?.Value;
            data.FontBold = bool.TryParse(fontEl?.Attribute("Bold")?.Value, out var b) && b;
            data.FontItalic = bool.TryParse(fontEl?.Attribute("Italic")?.Value, out b) && b;
            data.FontCharacterSet = int.TryParse(fontEl?.Attribute("CharacterSet")?.Value, out var i) ? i : 0;
            // A missing or invalid PitchAndFamily falls back to 0x22, while CharacterSet falls
            // back to 0.
            data.FontPitchAndFamily = int.TryParse(fontEl?.Attribute("PitchAndFamily")?.Value, out i) ? i : 0x22;
            data.Name = element.Attribute("Name")?.Value ?? "Error No Name";
            data.BigFontFileName = element.Attribute("BigFontFileName")?.Value;
            data.FileName = element.Attribute("FileName")?.Value ?? "isocpeur.ttf";
            data.IsShapeFile = bool.TryParse(element.Attribute("IsShapeFile")?.Value, out b) && b;
            data.IsVertical = bool.TryParse(element.Attribute("IsVertical")?.Value, out b) && b;
            data.FlagBits = byte.TryParse(element.Attribute("FlagBits")?.Value, out var by) ? by : ToByte(0);
            // The default obliquing angle is 10 degrees in radians: 10 / 180 × π ≈ 0.1745.
            data.ObliquingAngle = double.TryParse(element.Attribute("ObliquingAngle")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var d) ? d : 10.0 / 180.0 * Math.PI;
            // PriorSize and TextSize default to 2.5, and XScale on the next lines defaults to 0.8.
            data.PriorSize = double.TryParse(element.Attribute("PriorSize")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 2.5;
            data.TextSize = double.TryParse(element.Attribute("TextSize")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 2.5;
            data.XScale = double.TryParse(element.Attribute("XScale")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 0.8;
            data.Annotative = Enum.TryParse<AnnotativeStates>(element.Attribute("Annotative")?.Value, out var state) ? state : AnnotativeStates.True;
            data.HasSaveVersionOverride = bool.TryParse(element.Attribute("HasSaveVersionOverride")?.Value, out b) && b;
            data.PaperOrientation = bool.TryParse(element.Attribute("PaperOrientation")?.Value, out b) && b;
            return data;
        }

        /// <summary>
        /// Создание экземпляра TextStyleTableRecord и присвоение его свойствам значения, заданные данным объектом
        /// </summary>
        /// <param name="textStyleData">Данные текстового стиля</param>
        /// <returns>Созданная запись</returns>
        public static TextStyleTableRecord CreateRecord(this TextStyleData textStyleData)
        {
            // The name is set only here; ApplyTo never writes Name, so updating an existing record
            // keeps its name.
            var destinationRecord = new TextStyleTableRecord
            {
                Name = textStyleData.Name,
            };
            textStyleData.ApplyTo(destinationRecord);

            return destinationRecord;
        }

        /// <summary>
        /// Применение текстовых настроек к указанной записи таблицтекстовых стилей
        /// </summary>
        /// <param name="textStyleData">Данные текстового стиля</param>
        /// <param name="destinationRecord">Записьтекстового стиля, к которой применяем свойства</param>
        public static void ApplyTo(this TextStyleData textStyleData, TextStyleTableRecord destinationRecord)
        {
            // The five flat font fields are joined back into one descriptor.
            destinationRecord.Font = new FontDescriptor(
                textStyleData.FontTypeFace,
                textStyleData.FontBold,
                textStyleData.FontItalic,
                textStyleData.FontCharacterSet,
                textStyleData.FontPitchAndFamily);
            destinationRecord.BigFontFileName = textStyleData.BigFontFileName;
            destinationRecord.FileName = textStyleData.FileName;
            destinationRecord.IsShapeFile = textStyleData.IsShapeFile;
            destinationRecord.IsVertical = textStyleData.IsVertical;
            destinationRecord.FlagBits = textStyleData.FlagBits;
            destinationRecord.ObliquingAngle = textStyleData.ObliquingAngle;
            destinationRecord.PriorSize = textStyleData.PriorSize;
            destinationRecord.TextSize = textStyleData.TextSize;
            destinationRecord.XScale = textStyleData.XScale;
            destinationRecord.Annotative = textStyleData.Annotative;
            destinationRecord.HasSaveVersionOverride = textStyleData.HasSaveVersionOverride;
            // Paper orientation is written through a method that takes the stored bool.
            destinationRecord.SetPaperOrientation(textStyleData.PaperOrientation);
        }
    }
}
