namespace solnoriaTableFromEntities.Utils;

using System;
using System.Collections.Generic;
using Comparers;
using Enum;
using HostMgd.ApplicationServices;
using Model;
using ModPlusAPI;
using Teigha.DatabaseServices;
using Teigha.Geometry;

/// <summary>
/// Utils for table
/// </summary>
public class TableUtils
{
    /// <summary>
    /// Задание высоты и ширины ячейкам таблицы по средним размерам
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="horizontalRestrictions">Горизонтальные ограничения по средней линии</param>
    /// <param name="verticalRestrictions">Вертикальные ограничения по средней линии</param>
    public static void AssignHeightAndWidthToTable(Table table, List<RestrictionRange> horizontalRestrictions, List<RestrictionRange> verticalRestrictions)
    {
        // Restrictions mark boundaries, so N boundaries give N-1 rows; the table needs at least
        // Count-1 rows and columns or indexing throws.
        for (int i = 0; i < horizontalRestrictions.Count - 1; i++)
        {
            table.Rows[i].Style = "_DATA";
            for (int j = 0; j < verticalRestrictions.Count - 1; j++)
            {
                Cell cell = table.Cells[i, j];

                // Row height is the gap between neighbouring averaged boundary lines; Math.Abs
                // keeps it positive whichever way the list is ordered, e.g. Y 100 then 92 gives
                // height 8.
                table.Rows[i].Height = Math.Abs(horizontalRestrictions[i + 1].Y - horizontalRestrictions[i].Y);
                // Column width comes the same way from the averaged X of neighbouring vertical
                // boundaries, e.g. X 10 and 40 give width 30.
                table.Columns[j].Width = Math.Abs(verticalRestrictions[j + 1].X - verticalRestrictions[j].X);

                // Высота текста в таблице не должна быть больше 1/3 высоты ячейки таблицы
                if (cell.TextHeight > table.Rows[i].Height / 3)
                {
                    // Caps the text height for the whole row, e.g. a row of height 9 gets at most
                    // 3.
                    table.Rows[i].TextHeight = table.Rows[i].Height / 3;
                }

                // Высота текста не должна быть больше 1/5 ширины ячейки
                if (cell.TextHeight > table.Columns[j].Width / 5)
                {
                    // Caps the text height for the whole column, e.g. a column of width 20 gets at
                    // most 4.
                    table.Columns[j].TextHeight = table.Columns[j].Width / 5;
                }

                // Задание отступов внутри ячейки в 0
                cell.Borders.Bottom.Margin = 0;
                // Margins are zeroed so that positioning text by its distance to the cell borders
                // matches the drawn lines.
                cell.Borders.Left.Margin = 0;
                cell.Borders.Top.Margin = 0;
                cell.Borders.Right.Margin = 0;
                cell.Borders.Horizontal.Margin = 0;
                cell.Borders.Vertical.Margin = 0;
            }
        }
    }

    /// <summary>
    /// Вставить текст в таблицу
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="textEntities">Текст</param>
    public static void InsertTextEntitiesToTable(
        Table table,
        List<Entity> textEntities)
    {
        UserSettings us = UserSettings.Settings;

        // Словарь: ключ - номер строки и колонки, значение - тексты ячейки
        var textRowColumnKeys = new Dictionary<(int RowIndex, int ColumnIndex), List<Entity>>();

        for (var i = 0; i < textEntities.Count; i++)
        {
            Entity entity = textEntities[i];

            // Получить номер строки и колонки таблицы для текста таблицы
            if (!EntityUtils.GetTextEntityHitInfoInTable(table, entity, out TableHitTestInfo hitInfo))
            {
                // Texts that hit no cell are removed from the caller's list; i is stepped back so
                // the element shifted into this slot is not skipped.
                textEntities.Remove(entity);
                i--;
                continue;
            }

            // Если есть строка и колонка в ключах коллекции
            if (textRowColumnKeys.ContainsKey((hitInfo.Row, hitInfo.Column)))
            {
                textRowColumnKeys[(hitInfo.Row, hitInfo.Column)].Add(entity);
            }
            else
            {
                textRowColumnKeys.Add(
                    (hitInfo.Row, hitInfo.Column),
                    new List<Entity>(1) { entity });
            }
        }

        foreach ((int RowIndex, int ColumnIndex) keyPair in textRowColumnKeys.Keys)
        {
            int row = keyPair.RowIndex;
            int column = keyPair.ColumnIndex;

            var textEntitiesForCell = textRowColumnKeys[keyPair];
            // Every list in the dictionary holds at least one entity, so index 0 always exists.
            Entity textEntity = textEntitiesForCell[0];

            if (textEntitiesForCell.Count > 1)
            {
                // Several texts hit the same cell, so they are merged into one entity and that
                // entity is used for the cell.
                textEntity = EntityUtils.MergeTextObjectsIntoOne(textEntitiesForCell);
            }

            Cell cell = table.Cells[row, column];

            // Сначала вставляем текст в ячейку для определения Contents[0].Rotation
            cell.TextString = EntityUtils.GetTextEntityText(textEntity, false);

            // определяем угол Contents[0].Rotation и устанавливаем сначала по тексту
            cell.Contents[0].Rotation = EntityUtils.GetCommonRotationFromTextEntities(
                new List<Entity>(1) { textEntity },
                out TextPositionComparisonType _,
                true);

            // Alignment is first taken from the text's own attachment; for a single text it may be
            // overwritten below.
            cell.Alignment = EntityUtils.ConvertAttachmentToCellAlignment(EntityUtils.GetTextEntityAttachment(textEntity));
            cell.TextHeight = EntityUtils.GetTextEntityTextHeight(textEntity);

            // Если стиль таблицы не нужен, то задаем стиль для ячейки из копируемого текста
            if (!us.IsTableStyleNeeded)
            {
                cell.Contents[0].TextStyleId = EntityUtils.GetTextEntityTextStyleId(textEntity);
            }

            // A merged text keeps its attachment-based alignment and only has its rotation
            // recomputed with the other flag; positioning by cell location applies only to a
            // single text.
            if (textEntitiesForCell.Count != 1)
            {
                cell.Contents[0].Rotation = EntityUtils.GetCommonRotationFromTextEntities(
                    new List<Entity>(1) { textEntity },
                    out TextPositionComparisonType _,
                    false);
            }
            else
            {
                // Merged cells are measured over their whole merge range so the alignment reflects
                // the full area.
                Extents3d cellExtents = GetCellExtentsWithMerge(table, cell);

                // Задание положения текста
                CellAlignment newTextCellAlignment = us.IsTextPositioningNeeded
                    ? GetCellAlignment(cellExtents, textEntity)
                    : CellAlignment.MiddleCenter;
                cell.Alignment = newTextCellAlignment;
            }
        }
    }

    /// <summary>
    /// Получить границы ячейки с объединением, при условии что ячейка является объединением
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="cell">Ячейка</param>
    /// <returns>Границы ячейки с учетом объединения</returns>
    private static Extents3d GetCellExtentsWithMerge(Table table, Cell cell)
    {
        // Without a merge range the cell spans just itself.
        int minRowIndex = cell.Row;
        int minColumnIndex = cell.Column;
        int maxRowIndex = cell.Row;
        int maxColumnIndex = cell.Column;
        CellRange cellRange = cell.GetMergeRange();
        if (cellRange != null)
        {
            minRowIndex = cellRange.TopRow;
            minColumnIndex = cellRange.LeftColumn;
            maxRowIndex = cellRange.BottomRow;
            maxColumnIndex = cellRange.RightColumn;
        }

        Extents3d extentMin = GeometryUtils.GetCellExtentsByMinMax(table, minRowIndex, minColumnIndex);
        Extents3d extentMax = GeometryUtils.GetCellExtentsByMinMax(table, maxRowIndex, maxColumnIndex);
        // The combined extents run from the top-left cell of the range to the bottom-right one.
        extentMin.AddExtents(extentMax);
        return extentMin;
    }

    /// <summary>
    /// Выбрать вариант структирования ячейки
    /// </summary>
    /// <param name="cellExtents">Границы ячейки</param>
    /// <param name="textEntity">Сущность текста</param>
    /// <returns>Тип структурирования ячейки</returns>
    private static CellAlignment GetCellAlignment(Extents3d cellExtents, Entity textEntity)
    {
        // Border-distance alignment is used only when the UCS is within 1 degree of unrotated;
        // otherwise the nearest of nine anchor points is chosen.
        double rotationUCS = CoordinateSystemUtils.GetCurrentUCSRotation().RadiansToDegrees();
        return GeometryUtils.IsAngleInInterval(rotationUCS, 359, 1)
            ? GetCellAlignmentByBorderDistance(cellExtents, EntityUtils.GetTextEntityExtents(textEntity))
            : GetCellAlignmentClosestToCenter(cellExtents, EntityUtils.GetTextEntityCenter(textEntity));
    }

    /// <summary>
    /// Выбрать вариант структирования ячейки
    /// </summary>
    /// <param name="cellExtents">Границы ячейки</param>
    /// <param name="textExtents">Размер текста</param>
    /// <returns>Тип структурирования ячейки</returns>
    private static CellAlignment GetCellAlignmentByBorderDistance(Extents3d cellExtents, Extents3d textExtents)
    {
        // Выбираем выравнивание по расстояниям от текста до границ ячейки
        int horizontalAlignment = GetTextCellAlignment(cellExtents, textExtents, true);
        int verticalAlignment = GetTextCellAlignment(cellExtents, textExtents, false);
        // Each axis gives 0, 1 or 2, and the enum value is h + 3*v + 1; e.g. left (0) and middle
        // (1) gives 4.
        return (CellAlignment)(horizontalAlignment + (3 * verticalAlignment) + 1);
    }

    /// <summary>
    /// Выбрать вариант структирования ячейки
    /// </summary>
    /// <param name="cellExtents">Границы ячейки</param>
    /// <param name="textExtents">Размер текста</param>
    /// <param name="isHorizontal">Горизонтальный набор</param>
    /// <returns>Тип структурирования ячейки</returns>
    private static int GetTextCellAlignment(Extents3d cellExtents, Extents3d textExtents, bool isHorizontal)
    {
        // If the larger gap is at most three times the smaller one, the text counts as centred on
        // that axis.
        const double measured = 3.0;
        double cellMinCoordinate = isHorizontal ? cellExtents.MinPoint.X : cellExtents.MinPoint.Y;
        double cellMaxCoordinate = isHorizontal ? cellExtents.MaxPoint.X : cellExtents.MaxPoint.Y;
        double textMinCoordinate = isHorizontal ? textExtents.MinPoint.X : textExtents.MinPoint.Y;
        double textMaxCoordinate = isHorizontal ? textExtents.MaxPoint.X : textExtents.MaxPoint.Y;
        double distLeft = textMinCoordinate - cellMinCoordinate;
        double distRight = cellMaxCoordinate - textMaxCoordinate;
        double distMax = Math.Max(distLeft, distRight);
        double distMin = Math.Min(distLeft, distRight);
        // On the vertical axis the XOR flips the result, so a smaller gap at the bottom gives 2
        // and a smaller gap at the top gives 0, since the top row comes first in the enum.
        return Math.Abs(distMax / distMin) <= measured ? 1 : (distLeft < distRight ^ !isHorizontal) ? 0 : 2;
    }

    /// <summary>
    /// Выбрать вариант структирования ячейки
    /// </summary>
    /// <param name="cellExtents">Границы ячейки</param>
    /// <param name="textCenter">Центр текста</param>
    /// <returns>Тип структурирования ячейки</returns>
    private static CellAlignment GetCellAlignmentClosestToCenter(Extents3d cellExtents, Point3d textCenter)
    {
        // Список вариантов структурирования и их центров
        Point3d minPoint = cellExtents.MinPoint;
        Point3d maxPoint = cellExtents.MaxPoint;
        double width = maxPoint.X - minPoint.X;
        double height = maxPoint.Y - minPoint.Y;
        double midWidth = width / 2.0;
        double midHeight = height / 2.0;
        // Scanning starts at the top-left corner of the cell, which also gives the distance to
        // beat.
        Point3d directionPoint = new(minPoint.X, maxPoint.Y, 0);

        var cellAlignmentOption = 0;
        double textLenth = textCenter.DistanceTo(directionPoint);
        var resolutionGlobalX = 0;
        // Walks a 3x3 grid of anchors: the local index is X (left, middle, right) and the global
        // index is Y (top, middle, bottom). The inner loop starts at 1 because the top-left corner
        // is already the starting distance.
        for (var resolutionLocalX = 1; resolutionLocalX < 3; resolutionLocalX++)
        {
            Point3d pointForDistance = directionPoint;
            if (resolutionLocalX == 1)
            {
                pointForDistance += (Vector3d.XAxis * midWidth);
            }

            if (resolutionLocalX == 2)
            {
                pointForDistance += (Vector3d.XAxis * width);
            }

            if (resolutionGlobalX == 1)
            {
                pointForDistance -= (Vector3d.YAxis * midHeight);
            }

            if (resolutionGlobalX == 2)
            {
                pointForDistance -= (Vector3d.YAxis * height);
            }

            double factLenth = textCenter.DistanceTo(pointForDistance);
            // Because of <=, a tie goes to the anchor checked later.
            if (factLenth <= textLenth)
            {
                textLenth = factLenth;
                cellAlignmentOption = resolutionLocalX + (3 * resolutionGlobalX) + 1;
            }

            if (resolutionLocalX == 2 && resolutionGlobalX < 2)
            {
                // Set to -1 so the loop's increment makes it 0 and the next row starts at the left
                // anchor.
                resolutionLocalX = -1;
                resolutionGlobalX++;
            }
        }

        // If no anchor beat the top-left starting distance, the option stays 0 and the top-left
        // value 1 is used.
        cellAlignmentOption = cellAlignmentOption is >= 1 and <= 9 ? cellAlignmentOption : 1;
        return (CellAlignment)cellAlignmentOption;
    }

    /// <summary>
    /// Установить границы ячеек таблицы
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="rows">Горизонтальные ограничения</param>
    /// <param name="columns">Вертикальные ограничения</param>
    public static void SetBordersFromLines(Table table, List<RestrictionRange> rows, List<RestrictionRange> columns)
    {
        // Задаем границы ячейкам
        for (var rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
        {
            // Restriction lists must have one more element than the table has rows or columns,
            // because index+1 is read.
            for (var columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
            {
                Cell cell = table.Cells[rowIndex, columnIndex];
                Extents3d cellExtents = GeometryUtils.GetCellExtentsByMinMax(table, rowIndex, columnIndex);
                CellBorder left = cell.Borders.Left;
                CellBorder right = cell.Borders.Right;
                CellBorder top = cell.Borders.Top;
                CellBorder bottom = cell.Borders.Bottom;

                var columnLeft = columns[columnIndex];
                var columnRight = columns[columnIndex + 1];
                var rowTop = rows[rowIndex];
                var rowBottom = rows[rowIndex + 1];

                // Matching uses an intersection with the cell side rather than a full cover, so a
                // line that is broken into segments still supplies each cell's border.
                Line? leftLine = columnLeft.GetRestrictionLineY(cellExtents, false);
                Line? rightLine = columnRight.GetRestrictionLineY(cellExtents, false);
                Line? topLine = rowTop.GetRestrictionLineX(cellExtents, false);
                Line? bottomLine = rowBottom.GetRestrictionLineX(cellExtents, false);

                SetBorderPropertiesFromLine(left, leftLine);
                SetBorderPropertiesFromLine(right, rightLine);
                SetBorderPropertiesFromLine(top, topLine);
                SetBorderPropertiesFromLine(bottom, bottomLine);
            }
        }
    }

    /// <summary>
    /// Задать параметры границы ячейки по линии, если линия не задана, задаем три удаления границы
    /// </summary>
    /// <param name="border">Граница ячейки</param>
    /// <param name="restrictionLine">Линия ограничения</param>
    private static void SetBorderPropertiesFromLine(CellBorder border, Line restrictionLine)
    {
        // A cell side with no matching line is hidden instead of keeping the style's default
        // border.
        if (restrictionLine == null!)
        {
            SetInvisibleCellBorderStyle(border);
        }
        else
        {
            // Документ и бд
            Document document = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database dataBase = document.Database;
            // This uses the top transaction, so it must run inside an open transaction.
            Transaction transaction = dataBase.TransactionManager.TopTransaction;

            // Получить таблицу типов линий
            LinetypeTable linetypeTable = (LinetypeTable)transaction.GetObject(dataBase.LinetypeTableId, OpenMode.ForRead);

            // The border gets the linetype only if it exists in the drawing's linetype table;
            // otherwise it keeps its current linetype.
            if (linetypeTable.Has(restrictionLine.Linetype))
            {
                border.Linetype = linetypeTable[restrictionLine.Linetype];
            }

            border.LineWeight = restrictionLine.LineWeight;
            border.IsVisible = true;

            // Указать цвет границы
            if (restrictionLine.ColorIndex == 8)
            {
                // Если цвет линии ограничения с индексом 8, то граница получает тот же цвет
                border.Color = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, 8);

                // Colour 8 with zero weight is the same pattern used by the invisible-border
                // style, so such lines stay hidden.
                if (restrictionLine.LineWeight == LineWeight.LineWeight000)
                {
                    // Если вес линии ограничения нулевой, то граница невидима
                    border.IsVisible = false;
                }
            }
        }
    }

    /// <summary>
    /// Задает невидимый стиль границы ячейки
    /// </summary>
    /// <param name="border">Граница ячейки</param>
    private static void SetInvisibleCellBorderStyle(CellBorder border)
    {
        border.LineWeight = LineWeight.LineWeight000;
        border.Color = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, 8);
        border.IsVisible = false;
    }
}
