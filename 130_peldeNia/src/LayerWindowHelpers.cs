using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.DatabaseServices;
using ModPlusAPI;
using ModPlusAPI.Annotations;
using peldeNia.Models;
using peldeNia.Standards;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace peldeNia;

/// <summary>
/// Вспомогательные методы для работы с окном слоёв
/// </summary>
[PublicAPI]
public static class LayerWindowHelpers
{
    /// <summary>
    /// Получает список с данными , описывающими слои из списка слоёв для окна
    /// </summary>
    /// <param name="layersForWindow">Список с данными , описывающими слои для окна</param>
    /// <returns>Список с данными , описывающими слои из списка слоёв для окна</returns>
    public static List<LayerData> ConvertLayersForWindowToLayers(List<LayerForWindow> layersForWindow)
    {
        // The colour is rebuilt in a fixed order of preference. ACI uses the index, a colour-book
        // entry is used only when both the colour name and the book name are non-empty, and
        // anything else falls back to the RGB of the brush. An unknown line weight label parses as
        // ByLineWeightDefault.
        return layersForWindow.Select(forWindow => new LayerData
        {
            Name = forWindow.Name,
            IsOff = !forWindow.IsOn,
            IsFrozen = forWindow.IsFrozen,
            IsLocked = forWindow.IsLocked,
            LinetypeObjectId = StandardHelpers.GetLineTypeObjectId(forWindow.LineType),
            LineWeight = System.Enum.TryParse(LocalToLineWeight(forWindow.LineWeight), out LineWeight weight)
                ? weight
                : LineWeight.ByLineWeightDefault,
            IsPlottable = forWindow.IsPlottable,
            Description = forWindow.Description,
            IsHidden = forWindow.IsHidden,
            ViewportVisibilityDefault = forWindow.ViewportVisibilityDefault,
            Color = forWindow.ColorMethod == ColorMethod.ByAci
                ? Teigha.Colors.Color.FromColorIndex(ColorMethod.ByAci, forWindow.ColorIndex)
                : !string.IsNullOrEmpty(forWindow.ColorName) && !string.IsNullOrEmpty(forWindow.ColorBookName)
                    ? Teigha.Colors.Color.FromNames(forWindow.ColorName, forWindow.ColorBookName)
                    : Teigha.Colors.Color.FromRgb(forWindow.Color.Color.R, forWindow.Color.Color.G, forWindow.Color.Color.B)
        }).ToList();
    }

    /// <summary>
    /// Получает список с данными , описывающими слои для окна из списка слоёв
    /// </summary>
    /// <param name="layers">Список с данными , описывающими слои</param>
    /// <param name="canChange">Можно ли изменять объект в окне</param>
    /// <param name="selected">Выбран ли слой для обработки</param>
    /// <returns>Список с данными , описывающими слои для окна</returns>
    public static List<LayerForWindow> ConvertLayersToLayersForWindow(List<LayerData> layers, bool canChange, bool selected)
    {
        // All rows receive the same Selected and CanChange values. Non-ACI colours, such as book
        // or true colours, are shown from their stored RGB, while the name, book, index and method
        // are copied as well, so the reverse conversion can choose the same source again.
        return layers.Select(layer => new LayerForWindow
            {
                Selected = selected,
                Name = layer.Name,
                IsOn = !layer.IsOff,
                IsFrozen = layer.IsFrozen,
                IsLocked = layer.IsLocked,
                Color = layer.Color.ColorMethod == ColorMethod.ByAci
                    ? new SolidColorBrush(ColorIndexToMediaColor(layer.Color.ColorIndex))
                    : new SolidColorBrush(Color.FromRgb(layer.Color.Red, layer.Color.Green, layer.Color.Blue)),
                ColorName = layer.Color.ColorName,
                ColorBookName = layer.Color.BookName,
                ColorIndex = layer.Color.ColorIndex,
                ColorMethod = layer.Color.ColorMethod,
                ColorNameForDisplay = layer.Color.ColorNameForDisplay,
                LineType = StandardHelpers.GetLineTypeName(layer.LinetypeObjectId),
                LineWeight = LineWeightToLocalName(layer.LineWeight.ToString()),
                IsPlottable = layer.IsPlottable,
                Description = layer.Description,
                IsHidden = layer.IsHidden,
                ViewportVisibilityDefault = layer.ViewportVisibilityDefault,
                CanChange = canChange
            })
            .ToList();
    }

    /// <summary>
    /// Метод для возврата объекта System.Windows.Media.Color из индекса цвета
    /// </summary>
    /// <param name="cla">Индекс цвета</param>
    /// <returns>Объект System.Windows.Media.Color</returns>
    public static Color ColorIndexToMediaColor(int cla)
    {
        // Index 7 is special-cased to pure white, so the window never shows whatever the lookup
        // returns for this index.
        if (cla == 7)
            return Color.FromArgb(255, 255, 255, 255);

        // LookUpRgb packs the colour as 0xRRGGBB in the low 24 bits; the shifts below take the
        // bytes out. For example 0xFF8000 gives r = 255, g = 128, b = 0. The cast to byte keeps
        // only the low byte of the index, so values above 255 wrap around.
        var name = EntityColor.LookUpRgb((byte)cla);
        var b = (byte)name;
        var g = (byte)(name >> 8);
        var r = (byte)(name >> 16);
        return Color.FromRgb(r, g, b);
    }

    /// <summary>
    /// Получает строку с рудиментарной формой названи веса линии
    /// </summary>
    /// <param name="lineWeight">Вес линии из Params</param>
    /// <returns>Строка с рудиментарной формой названи веса линии</returns>
    public static string LineWeightToLocalName(string lineWeight)
    {
        // The input is the LineWeight enum name from ToString(). Any value without a millimetre
        // case (ByLayer, ByBlock, the default) is shown as the localized "h14" item, and on the
        // way back it turns into ByLineWeightDefault.
        return lineWeight switch
        {
            "LineWeight000" => "0.00 мм",
            "LineWeight005" => "0.05 мм",
            "LineWeight009" => "0.09 мм",
            "LineWeight013" => "0.13 мм",
            "LineWeight015" => "0.15 мм",
            "LineWeight018" => "0.18 мм",
            "LineWeight020" => "0.20 мм",
            "LineWeight025" => "0.25 мм",
            "LineWeight030" => "0.30 мм",
            "LineWeight035" => "0.35 мм",
            "LineWeight040" => "0.40 мм",
            "LineWeight050" => "0.50 мм",
            "LineWeight053" => "0.53 мм",
            "LineWeight060" => "0.60 мм",
            "LineWeight070" => "0.70 мм",
            "LineWeight080" => "0.80 мм",
            "LineWeight090" => "0.90 мм",
            "LineWeight100" => "1.00 мм",
            "LineWeight106" => "1.06 мм",
            "LineWeight120" => "1.20 мм",
            "LineWeight140" => "1.40 мм",
            "LineWeight158" => "1.58 мм",
            "LineWeight200" => "2.00 мм",
            "LineWeight211" => "2.11 мм",
            _ => Language.GetItem("h14")
        };
    }

    /// <summary>
    /// Получает строку с параметром веса линии из слоя
    /// </summary>
    /// <param name="local">Строка с рудиментарной формой названи веса линии</param>
    /// <returns>Строка с параметром веса линии из слоя</returns>
    public static string LocalToLineWeight(string local)
    {
        // This must stay the exact inverse of LineWeightToLocalName; a label with no case here,
        // including the localized "h14" text, falls back to ByLineWeightDefault, and the result is
        // then parsed by Enum.TryParse, so each string must match a LineWeight member name
        // exactly.
        return local switch
        {
            "0.00 мм" => "LineWeight000",
            "0.05 мм" => "LineWeight005",
            "0.09 мм" => "LineWeight009",
            "0.13 мм" => "LineWeight013",
            "0.15 мм" => "LineWeight015",
            "0.18 мм" => "LineWeight018",
            "0.20 мм" => "LineWeight020",
            "0.25 мм" => "LineWeight025",
            "0.30 мм" => "LineWeight030",
            "0.35 мм" => "LineWeight035",
            "0.40 мм" => "LineWeight040",
            "0.50 мм" => "LineWeight050",
            "0.53 мм" => "LineWeight053",
            "0.60 мм" => "LineWeight060",
            "0.70 мм" => "LineWeight070",
            "0.80 мм" => "LineWeight080",
            "0.90 мм" => "LineWeight090",
            "1.00 мм" => "LineWeight100",
            "1.06 мм" => "LineWeight106",
            "1.20 мм" => "LineWeight120",
            "1.40 мм" => "LineWeight140",
            "1.58 мм" => "LineWeight158",
            "2.00 мм" => "LineWeight200",
            "2.11 мм" => "LineWeight211",
            _ => "ByLineWeightDefault"
        };
    }
}
