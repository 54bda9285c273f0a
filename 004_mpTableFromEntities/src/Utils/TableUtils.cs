/*
 * Builds a table's layout and content from drawn geometry, given row and column boundary ranges in
 * order. AssignHeightAndWidthToTable sizes rows and columns from the gaps between neighbouring
 * ranges. InsertTextEntitiesToTable places texts into the cells they fall in and picks an
 * alignment for each. SetBordersFromLines copies linetype, lineweight and visibility from the
 * boundary lines onto each cell border. It reads the linetype table through the active document's
 * top transaction, so a transaction must be open.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using mpTableFromEntities.Comparers;
using mpTableFromEntities.Enum;
using mpTableFromEntities.Model;
using ModPlusAPI;
using ModPlusAPI.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpTableFromEntities.Utils
{
    public class TableUtils
    {
        /// <summary>
        /// n boundary ranges yield n-1 rows or columns, so the loops stop one short; the table must
        /// already have at least that many rows and columns.
        /// </summary>
        public static void AssignHeightAndWidthToTable(Table table, List<RestrictionRange> horizontalRestrictions, List<RestrictionRange> verticalRestrictions)
        {
            for (var rows = 0; rows < horizontalRestrictions.Count - 1; rows++)
            {
                table.Rows[rows].Style = "_DATA";

                for (var columns = 0; columns < verticalRestrictions.Count - 1; columns++)
                {
                    var cell = table.Cells[rows, columns];
                    // Sizes are distances between adjacent boundary means; for example, ranges at
                    // Y 100 and 92 give a row height of 8. Abs allows the ranges to come in either
                    // order.
                    table.Rows[rows].Height = Math.Abs(horizontalRestrictions[rows + 1].Y - horizontalRestrictions[rows].Y);
                    table.Columns[columns].Width = Math.Abs(verticalRestrictions[columns + 1].X - verticalRestrictions[columns].X);

                    // Text height is capped at a third of the row height and a fifth of the column
                    // width, so an 8-high row limits text to about 2.67.
                    if (cell.TextHeight > table.Rows[rows].Height / 3)
                        table.Rows[rows].TextHeight = table.Rows[rows].Height / 3;
                    if (cell.TextHeight > table.Columns[columns].Width / 5)
                        table.Columns[columns].TextHeight = table.Columns[columns].Width / 5;

                    // Zero margins keep the cell geometry equal to the drawn grid.
                    cell.Borders.Bottom.Margin = 0;
                    cell.Borders.Left.Margin = 0;
                    cell.Borders.Top.Margin = 0;
                    cell.Borders.Right.Margin = 0;
                    cell.Borders.Horizontal.Margin = 0;
                    cell.Borders.Vertical.Margin = 0;
                }
            }
        }

        /// <summary>
        /// Removes from the caller's list every entity that hits no cell, so afterwards the list
        /// holds only the texts that were placed.
        /// </summary>
        public static void InsertTextEntitiesToTable(Table table, List<Entity> textEntities)
        {
            var settings = UserSettings.Settings;
            var dictionary = new Dictionary<(int Row, int Column), List<Entity>>();
            for (var i = 0; i < textEntities.Count; i++)
            {
                var textEntity = textEntities[i];
                if (!EntityUtils.GetTextEntityHitInfoInTable(table, textEntity, out var hitInfo))
                {
                    textEntities.Remove(textEntity);
                    // Steps back so the element shifted into slot i is not skipped.
                    i--;
                    continue;
                }

                // Texts are grouped by the cell they hit, so that several texts in one cell become
                // one cell text.
                if (dictionary.ContainsKey((hitInfo.Row, hitInfo.Column)))
                    dictionary[(hitInfo.Row, hitInfo.Column)].Add(textEntity);
                else
                    dictionary.Add((hitInfo.Row, hitInfo.Column), [textEntity]);
            }

            foreach (var key in dictionary.Keys)
            {
                var row = key.Row;
                var column = key.Column;
                var textEntitiesList = dictionary[key];
                Entity localEntity = textEntitiesList[0];
                if (textEntitiesList.Count > 1)
                {
                    // Several texts in one cell are merged into a single entity, whose text,
                    // rotation and style then fill the cell.
                    localEntity = EntityUtils.MergeTextObjectsIntoOne(textEntitiesList);
                }

                Cell cell = table.Cells[row, column];
                cell.TextString = EntityUtils.GetTextEntityText(localEntity, false);
                cell.Contents[0].Rotation = GeometryUtils.FormatAngle(EntityUtils.GetTextEntityRotation(localEntity));
                cell.Alignment = EntityUtils.ConvertAttachmentToCellAlignment(EntityUtils.GetTextEntityAttachment(localEntity));
                cell.TextHeight = EntityUtils.GetTextEntityTextHeight(localEntity);
                // With a table style in use, the style's text style is kept; otherwise the source
                // text's style is copied.
                if (!settings.IsTableStyleNeeded)
                    cell.Contents[0].TextStyleId = EntityUtils.GetTextEntityTextStyleId(localEntity);

                // A cell with several texts gets the merged entity's common rotation and keeps the
                // alignment derived from the text attachment; a cell with a single text has its
                // alignment recomputed below and overwritten.
                if (textEntitiesList.Count != 1)
                {
                    cell.Contents[0].Rotation = EntityUtils.GetCommonRotationFromTextEntities([localEntity], out TextPositionComparisonType _);
                }
                else
                {
                    Extents3d cellExtents = GetCellExtentsWithMerge(table, cell);

                    CellAlignment alignment;
                    if (settings.IsTextPositioningNeeded)
                    {
                        alignment = GetCellAlignment(cellExtents, localEntity);
                    }
                    else
                    {
                        // With positioning off, every single-text cell is centred.
                        alignment = CellAlignment.MiddleCenter;
                    }

                    cell.Alignment = alignment;
                }
            }
        }

        /// <summary>
        /// Returns the extents of a cell, or of its whole merge range, by joining the extents of
        /// the range's top-left and bottom-right cells; an unmerged cell uses its own extents
        /// twice.
        /// </summary>
        private static Extents3d GetCellExtentsWithMerge(Table table, Cell cell)
        {
            int mergedStartRow = cell.Row;
            int mergedStartCol = cell.Column;
            int mergedEndRow = cell.Row;
            int mergedEndCol = cell.Column;
            CellRange mergedCell = cell.GetMergeRange();
            if (mergedCell != null)
            {
                mergedStartRow = mergedCell.TopRow;
                mergedStartCol = mergedCell.LeftColumn;
                mergedEndRow = mergedCell.BottomRow;
                mergedEndCol = mergedCell.RightColumn;
            }

            Extents3d startCellExtents = GeometryUtils.GetCellExtentsByMinMax(table, mergedStartRow, mergedStartCol);
            Extents3d endCellExtents = GeometryUtils.GetCellExtentsByMinMax(table, mergedEndRow, mergedEndCol);
            startCellExtents.AddExtents(endCellExtents);
            return startCellExtents;
        }

        /// <summary>
        /// When IsAngleInInterval accepts the UCS rotation for the bounds 359 and 1 degrees, the
        /// text's extents are compared with the cell borders axis by axis. Otherwise the alignment
        /// comes from the cell anchor point nearest the text centre.
        /// </summary>
        private static CellAlignment GetCellAlignment(Extents3d cellExtents, Entity textEntity)
        {
            double ucsRotation = CoordinateSystemUtils.GetCurrentUCSRotation().RadiansToDegrees();
            if (GeometryUtils.IsAngleInInterval(ucsRotation, 359, 1))
            {
                return GetCellAlignmentByBorderDistance(cellExtents, EntityUtils.GetTextEntityExtents(textEntity));
            }
            return GetCellAlignmentClosestToCenter(cellExtents, EntityUtils.GetTextEntityCenter(textEntity));
        }

        /// <summary>
        /// Checks nine anchor points. The top-left point is checked first, then the rest of the top
        /// row, then the middle and bottom rows. After each i == 2, the loop sets i to -1
        /// (incremented to 0) and advances offsetByY, until the bottom row is done. The index i +
        /// 3*offsetByY + 1 gives CellAlignment values 1 to 9, row by row from top-left to
        /// bottom-right.
        /// </summary>
        private static CellAlignment GetCellAlignmentClosestToCenter(Extents3d cellExtents, Point3d textCenter)
        {
            Point3d minPoint = cellExtents.MinPoint;
            Point3d maxPoint = cellExtents.MaxPoint;
            double cellLength = (maxPoint.X - minPoint.X);
            double cellHeight = (maxPoint.Y - minPoint.Y);
            double halfCellLength = cellLength / 2;
            double halfCellHeight = cellHeight / 2;
            var topLeftPoint = new Point3d(minPoint.X, maxPoint.Y, 0);
            // 0 stands for the top-left point, which starts as the best candidate; it is turned
            // into 1 at the end.
            int resultAlignment = 0;
            double minDistance = textCenter.DistanceTo(topLeftPoint);
            int offsetByY = 0;
            for (int i = 1; i < 3; i++)
            {
                Point3d point = topLeftPoint;
                if (i == 1)
                {
                    point += Vector3d.XAxis * halfCellLength;
                }
                if (i == 2)
                {
                    point += Vector3d.XAxis * cellLength;
                }

                if (offsetByY == 1)
                {
                    point -= Vector3d.YAxis * halfCellHeight;
                }
                if (offsetByY == 2)
                {
                    point -= Vector3d.YAxis * cellHeight;
                }

                double distance = textCenter.DistanceTo(point);
                // On a tie, the later point wins.
                if (distance <= minDistance)
                {
                    minDistance = distance;
                    resultAlignment = i + 3 * offsetByY + 1;
                }

                if (i == 2 && offsetByY < 2)
                {
                    i = -1;
                    offsetByY++;
                }
            }

            // Example: cell X 0..10, Y 0..4 and centre (9, 0.5). The nearest point is bottom-right
            // (10, 0), so i = 2 and offsetByY = 2, giving 9.
            resultAlignment = resultAlignment is >= 1 and <= 9 ? resultAlignment : 1;
            return (CellAlignment)resultAlignment;
        }

        /// <summary>
        /// Combines a column index 0..2 (left, centre, right) and a row index 0..2 (top, middle,
        /// bottom) into the same 1..9 numbering that GetCellAlignmentClosestToCenter uses.
        /// </summary>
        private static CellAlignment GetCellAlignmentByBorderDistance(Extents3d cellExtents, Extents3d textExtents)
        {
            int horizontalResult = GetTextCellAlignment(cellExtents, textExtents, true);
            int verticalResult = GetTextCellAlignment(cellExtents, textExtents, false);
            return (CellAlignment)(horizontalResult + 3 * verticalResult + 1);
        }

        /// <summary>
        /// Returns 1 when the larger gap to a border is at most three times the smaller one;
        /// otherwise returns 0 or 2, toward the nearer border. Example: cell X 0..100 with text
        /// 10..30 gives gaps 10 and 70, a ratio of 7, so 0 (left); text 40..60 gives gaps 40 and
        /// 40, so 1.
        /// </summary>
        private static int GetTextCellAlignment(Extents3d cellExtents, Extents3d textExtents, bool isHorizontal)
        {
            const double tolerance = 3;
            double cellMin = isHorizontal ? cellExtents.MinPoint.X : cellExtents.MinPoint.Y;
            double cellMax = isHorizontal ? cellExtents.MaxPoint.X : cellExtents.MaxPoint.Y;
            double textMin = isHorizontal ? textExtents.MinPoint.X : textExtents.MinPoint.Y;
            double textMax = isHorizontal ? textExtents.MaxPoint.X : textExtents.MaxPoint.Y;
            double minDistance = textMin - cellMin;
            double maxDistance = cellMax - textMax;
            double maxRatioBorderDistance = Math.Max(minDistance, maxDistance);
            double minRatioBorderDistance = Math.Min(minDistance, maxDistance);
            if (Math.Abs(maxRatioBorderDistance / minRatioBorderDistance) <= tolerance)
            {
                return 1;
            }

            // Along Y the minimum is the bottom, so the XOR flips the result: nearer the bottom
            // gives 2 and nearer the top gives 0, matching the top-to-bottom row order.
            return minDistance < maxDistance ^ !isHorizontal ? 0 : 2;
        }

        /// <summary>
        /// rows and columns must each hold one more range than the table has rows and columns,
        /// because each cell reads the ranges on both of its sides.
        /// </summary>
        public static void SetBordersFromLines(Table table, List<RestrictionRange> rows, List<RestrictionRange> columns)
        {
            for (var rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
            {
                for (var columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
                {
                    var cell = table.Cells[rowIndex, columnIndex];
                    var cellExtents = GeometryUtils.GetCellExtentsByMinMax(table, rowIndex, columnIndex);
                    var leftBorder = cell.Borders.Left;
                    var rightBorder = cell.Borders.Right;
                    var topBorder = cell.Borders.Top;
                    var bottomBorder = cell.Borders.Bottom;

                    var currentColumn = columns[columnIndex];
                    var innerColumn = columns[columnIndex + 1];
                    var currentRow = rows[rowIndex];
                    var innerRow = rows[rowIndex + 1];

                    // Left and right borders look for a member line whose Y span overlaps the
                    // cell's Y span; top and bottom borders look for one overlapping its X span.
                    // When no line is found, the border is made invisible.
                    var leftLine = currentColumn.GetRestrictionLineY(cellExtents, false);
                    var rightLine = innerColumn.GetRestrictionLineY(cellExtents, false);
                    var topLine = currentRow.GetRestrictionLineX(cellExtents, false);
                    var bottomLine = innerRow.GetRestrictionLineX(cellExtents, false);

                    SetBorderPropertiesFromLine(leftBorder, leftLine);
                    SetBorderPropertiesFromLine(rightBorder, rightLine);
                    SetBorderPropertiesFromLine(topBorder, topLine);
                    SetBorderPropertiesFromLine(bottomBorder, bottomLine);
                }
            }
        }

        private static void SetBorderPropertiesFromLine(CellBorder border, Line restrictionLine)
        {
            if (restrictionLine == null)
            {
                SetInvisibleCellBorderStyle(border);
                return;
            }

            // Reading the linetype table needs an open top transaction on the active document's
            // database.
            Document document = Application.DocumentManager.MdiActiveDocument;
            Database database = document.Database;
            Transaction transaction = database.TransactionManager.TopTransaction;
            var linetypeTable = (LinetypeTable)transaction.GetObject(database.LinetypeTableId, OpenMode.ForRead);
            // The linetype is copied only when its name exists in the linetype table; otherwise
            // the border keeps its current linetype.
            if (linetypeTable.Has(restrictionLine.Linetype))
            {
                border.Linetype = linetypeTable[restrictionLine.Linetype];
            }

            border.LineWeight = restrictionLine.LineWeight;
            border.IsVisible = true;
            // Only colour index 8 is copied to the border; any other colour leaves the border
            // colour unchanged.
            if (restrictionLine.ColorIndex != 8)
                return;

            border.Color = Color.FromColorIndex(ColorMethod.ByAci, 8);
            // Colour 8 with zero lineweight marks a hidden line, the same combination that
            // SetInvisibleCellBorderStyle writes.
            if (restrictionLine.LineWeight == LineWeight.LineWeight000)
                border.IsVisible = false;
        }

        /// <summary>
        /// Hides a border using zero lineweight and colour index 8, the same pair that
        /// SetBorderPropertiesFromLine treats as hidden.
        /// </summary>
        private static void SetInvisibleCellBorderStyle(CellBorder border)
        {
            border.LineWeight = LineWeight.LineWeight000;
            border.Color = Color.FromColorIndex(ColorMethod.ByAci, 8);
            border.IsVisible = false;
        }
    }
}
