/*
 * Converts layer settings between three forms: a drawing LayerTableRecord, the LayerData model,
 * and a "LayerTableRecord" XML element. ToData copies a record into the model, and ToXml writes
 * that model as attributes. GetLayerData reads such an element back, supplying a default for every
 * missing or unparsable attribute. CreateRecord and ApplyTo push the model onto a new or existing
 * record. The linetype travels through XML by name and is turned back into an ObjectId by
 * StandardHelpers.
 */
namespace peldeNia.Services;

using Models;
using Standards;
using Teigha.DatabaseServices;
using System.Xml.Linq;

/// <summary>
/// Операции со слоями
/// </summary>
public static class LayerService
{
    /// <summary>
    /// Преобразовать в модель данных
    /// </summary>
    public static LayerData? ToData(this LayerTableRecord layerTableRecord)
    {
        // A null record gives null instead of throwing, which is why the return type is nullable.
        if (layerTableRecord == null)
            return null;

        return new LayerData
        {
            Name = layerTableRecord.Name,
            Description = layerTableRecord.Description,
            IsFrozen = layerTableRecord.IsFrozen,
            IsHidden = layerTableRecord.IsHidden,
            IsLocked = layerTableRecord.IsLocked,
            IsOff = layerTableRecord.IsOff,
            IsPlottable = layerTableRecord.IsPlottable,
            ViewportVisibilityDefault = layerTableRecord.ViewportVisibilityDefault,
            Color = layerTableRecord.Color,
            LinetypeObjectId = layerTableRecord.LinetypeObjectId,
            LineWeight = layerTableRecord.LineWeight
        };
    }

    /// <summary>
    /// Преобразовать в XML
    /// </summary>
    /// <param name="layerData">Данные слоя</param>
    public static XElement ToXml(this LayerData layerData)
    {
        // Bools become "true"/"false" and enums are written by name. GetLayerData reads them back
        // with bool.TryParse and Enum.TryParse.
        var ltr = new XElement("LayerTableRecord");
        ltr.SetAttributeValue("Name", layerData.Name);
        ltr.SetAttributeValue("IsFrozen", layerData.IsFrozen);
        ltr.SetAttributeValue("IsHidden", layerData.IsHidden);
        // SetAttributeValue with a null value leaves the attribute out, so a null Description is
        // absent from the XML and reads back as null.
        ltr.SetAttributeValue("Description", layerData.Description);
        ltr.SetAttributeValue("IsLocked", layerData.IsLocked);
        ltr.SetAttributeValue("IsOff", layerData.IsOff);
        ltr.SetAttributeValue("IsPlottable", layerData.IsPlottable);
        // The color is spread over index, name, book name, method and RGB attributes so that
        // GetLayerData can rebuild it by whichever method it records.
        ltr.SetAttributeValue("Color", layerData.Color.ColorIndex);
        ltr.SetAttributeValue("ColorName", layerData.Color.ColorName);
        ltr.SetAttributeValue("ColorBookName", layerData.Color.BookName);
        ltr.SetAttributeValue("ColorMethod", layerData.Color.ColorMethod);
        ltr.SetAttributeValue("ColorRed", layerData.Color.Red);
        ltr.SetAttributeValue("ColorGreen", layerData.Color.Green);
        ltr.SetAttributeValue("ColorBlue", layerData.Color.Blue);
        // The linetype ObjectId is stored as its name, because ids do not carry over between
        // drawings. GetLayerData resolves the name back into an id.
        ltr.SetAttributeValue("Linetype", layerData.LinetypeObjectId.GetLineTypeName());
        ltr.SetAttributeValue("LineWeight", layerData.LineWeight);
        ltr.SetAttributeValue("ViewportVisibilityDefault", layerData.ViewportVisibilityDefault);
        return ltr;
    }

    /// <summary>
    /// Получить данные слоя из элемента XML
    /// </summary>
    public static LayerData GetLayerData(this XElement element)
    {
        var layerData = new LayerData();

        // A missing Name attribute yields the fixed placeholder text instead of null.
        layerData.Name = element.Attribute("Name")?.Value ?? "Error No Name";
        layerData.Description = element.Attribute("Description")?.Value;
        // Each flag is true only when the attribute parses as true, case-insensitively. For
        // example, "True" gives true, while a missing attribute or "yes" gives false.
        layerData.IsFrozen = bool.TryParse(element.Attribute("IsFrozen")?.Value, out bool r) && r;
        layerData.IsHidden = bool.TryParse(element.Attribute("IsHidden")?.Value, out r) && r;
        layerData.IsLocked = bool.TryParse(element.Attribute("IsLocked")?.Value, out r) && r;
        layerData.IsOff = bool.TryParse(element.Attribute("IsOff")?.Value, out r) && r;
        layerData.IsPlottable = bool.TryParse(element.Attribute("IsPlottable")?.Value, out r) && r;
        layerData.ViewportVisibilityDefault = bool.TryParse(element.Attribute("ViewportVisibilityDefault")?.Value, out r) && r;

        // A missing or unknown color method falls back to ByAci, which pairs with the default
        // index 7 below.
        var colorMethod = Enum.TryParse(element.Attribute("ColorMethod")?.Value, out Teigha.Colors.ColorMethod cm)
            ? cm
            : Teigha.Colors.ColorMethod.ByAci;
        var colorName = element.Attribute("ColorName")?.Value ?? string.Empty;
        var bookName = element.Attribute("ColorBookName")?.Value ?? string.Empty;
        var colorIndex = short.TryParse(element.Attribute("Color")?.Value, out short i) ? i : (short)7;
        // A component outside 0–255 or a non-numeric one fails byte.TryParse and becomes 0.
        var red = byte.TryParse(element.Attribute("ColorRed")?.Value, out byte b) ? b : (byte)0;
        var green = byte.TryParse(element.Attribute("ColorGreen")?.Value, out b) ? b : (byte)0;
        var blue = byte.TryParse(element.Attribute("ColorBlue")?.Value, out b) ? b : (byte)0;
        // ByAci uses only the index. Any other method uses names when both color name and book
        // name are non-empty, and RGB otherwise. For example, ColorMethod="ByColor" with empty
        // names and ColorRed="255" gives FromRgb(255, 0, 0).
        if (colorMethod == Teigha.Colors.ColorMethod.ByAci)
            layerData.Color = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, colorIndex);
        else
        {
            if (!string.IsNullOrEmpty(colorName) && !string.IsNullOrEmpty(bookName))
                layerData.Color = Teigha.Colors.Color.FromNames(colorName, bookName);
            else
                layerData.Color = Teigha.Colors.Color.FromRgb(red, green, blue);
        }

        // A missing Linetype attribute passes null to the lookup.
        layerData.LinetypeObjectId = StandardHelpers.GetLineTypeObjectId(element.Attribute("Linetype")?.Value);
        layerData.LineWeight = Enum.TryParse(element.Attribute("LineWeight")?.Value, out LineWeight lew)
            ? lew
            : LineWeight.ByLineWeightDefault;

        return layerData;
    }

    /// <summary>
    /// Создать запись слоя с данными слоя
    /// </summary>
    public static LayerTableRecord CreateRecord(this LayerData layerData)
    {
        // The name is set here because ApplyTo never touches Name. Description is copied by
        // neither method.
        var ltr = new LayerTableRecord { Name = layerData.Name };
        layerData.ApplyTo(ltr);

        return ltr;
    }

    /// <summary>
    /// Применить данные слоя к записи
    /// </summary>
    public static void ApplyTo(this LayerData layerData, LayerTableRecord destinationRecord)
    {
        // ApplyTo overwrites these flags on an existing record but leaves its Name and Description
        // as they are.
        destinationRecord.IsFrozen = layerData.IsFrozen;
        destinationRecord.IsHidden = layerData.IsHidden;
        destinationRecord.IsLocked = layerData.IsLocked;
        destinationRecord.IsOff = layerData.IsOff;
        destinationRecord.IsPlottable = layerData.IsPlottable;

        destinationRecord.Color = layerData.Color;
        destinationRecord.LinetypeObjectId = layerData.LinetypeObjectId;
        destinationRecord.LineWeight = layerData.LineWeight;
        destinationRecord.ViewportVisibilityDefault = layerData.ViewportVisibilityDefault;
    }
}
