using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace mpTableSort.Models;

/// <summary>
/// Снимок ячейки таблицы: её содержимое вместе с оформлением, чтобы перенести их в другую ячейку
/// </summary>
public class CellSnapshot
{
    /// <summary>
    /// Текст ячейки (как он хранится в ячейке, с форматированием)
    /// </summary>
    public string TextString { get; private set; } = string.Empty;

    /// <summary>
    /// Стиль ячейки
    /// </summary>
    public string Style { get; private set; } = string.Empty;

    /// <summary>
    /// Высота текста
    /// </summary>
    public double TextHeight { get; private set; }

    /// <summary>
    /// Текстовый стиль
    /// </summary>
    public ObjectId TextStyleId { get; private set; }

    /// <summary>
    /// Выравнивание
    /// </summary>
    public CellAlignment Alignment { get; private set; }

    /// <summary>
    /// Цвет содержимого
    /// </summary>
    public Color? ContentColor { get; private set; }

    /// <summary>
    /// Цвет фона
    /// </summary>
    public Color? BackgroundColor { get; private set; }

    /// <summary>
    /// Снимает содержимое и оформление ячейки
    /// </summary>
    /// <param name="cell">Ячейка таблицы</param>
    public static CellSnapshot FromCell(Cell cell)
    {
        return new CellSnapshot
        {
            TextString = cell.TextString,
            Style = cell.Style,
            TextHeight = cell.TextHeight,
            TextStyleId = cell.TextStyleId,
            Alignment = cell.Alignment,
            ContentColor = cell.ContentColor,
            BackgroundColor = cell.BackgroundColor,
        };
    }

    /// <summary>
    /// Переносит снятые содержимое и оформление в ячейку
    /// </summary>
    /// <param name="cell">Ячейка таблицы</param>
    public void ApplyToCell(Cell cell)
    {
        // The style goes first: setting a cell style may reset the properties that follow.
        if (!string.IsNullOrEmpty(Style))
            cell.Style = Style;
        cell.TextStyleId = TextStyleId;
        cell.TextHeight = TextHeight;
        cell.Alignment = Alignment;
        if (ContentColor != null)
            cell.ContentColor = ContentColor;
        if (BackgroundColor != null)
            cell.BackgroundColor = BackgroundColor;
        cell.TextString = TextString;
    }
}
