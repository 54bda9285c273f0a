/*
 * Builds an AutoCAD table from drawing objects the user selects. Start shows the settings dialog
 * bound to the shared UserSettings and saves them on confirmation. CreateTableFromEntities then
 * splits the selection into text and geometry and breaks geometry into lines taken out of the UCS.
 * Row and column lines are grouped into ranges that size and merge the table before text fills it.
 * All work uses the caller's top transaction, and a false result tells the caller to abort it.
 */
namespace mpTableFromEntities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using ModPlusAPI;
    using Model;
    using Utils;

    /// <summary>
    /// Класс, отвечающий за логику создания таблицы из выбранных примитивов
    /// </summary>
    public class TableMaker
    {
        /// <summary>
        /// Основной метод логики создания таблицы
        /// </summary>
        public bool Start()
        {
            var sw = new SettingsWindow();
            var settings = UserSettings.Settings;
            // Refreshes licensing flags and reads the drawing's table styles through the top
            // transaction.
            settings.SetNonLoadableData();
            sw.DataContext = settings;
            bool? dr = Application.ShowModalWindow(sw);
            // A closed or cancelled dialog (null or false) returns false before settings are
            // saved.
            if (!dr.GetValueOrDefault())
                return false;

            settings.Save();

            return CreateTableFromEntities();
        }

        private bool CreateTableFromEntities()
        {
            UserSettings settings = UserSettings.Settings;

            if (!SelectionUtils.GetAllowedObjectsFromUser(out var objectIds))
                return false;

            var selObjects = EntityUtils.GetObjectsFromIds(objectIds);

            var textTypes = SelectionUtils.GetAllowedTextEntityTypes();
            var geometryTypes = SelectionUtils.GetAllowedGeometryEntityTypes();

            // Types are matched exactly via Contains, so entities in neither list are ignored.
            var textEntities = (from p in selObjects
                where textTypes.Contains(p.GetType())
                select p).ToList();

            var geomEntities = (from p in selObjects
                where geometryTypes.Contains(p.GetType())
                select p).ToList();

            // reverse = true applies the inverse UCS matrix, so later tests can compare plain X
            // and Y values in UCS terms.
            var lines = GeometryUtils.BreakGeometryEntitiesIntoLines(geomEntities);
            CoordinateSystemUtils.TransformLinesToUCS(lines, true);
            GeometryUtils.FilterNonUsableLines(lines);

            // Four lines is the least that can bound one cell; the || skips TryCreateTable when
            // there are fewer.
            if (lines.Count < 4 || !TryCreateTable(lines, textEntities, out Table table))
                return false;

            table.GenerateLayout();

            TableUtils.InsertTextEntitiesToTable(table, textEntities);

            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Transaction tr = db.TransactionManager.TopTransaction;
            var currentSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

            // AddNewlyCreatedDBObject lets the transaction commit or abort the new table along
            // with it.
            currentSpace.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);

            if (settings.IsDeleteonOnCreationNeeded)
            {
                DeleteUnusedTextObjects(textEntities);
                // Only geometry matching the lines actually used is erased, so filtered-out lines
                // survive.
                DeleteUnusedGeometryObjects(geomEntities, lines);
            }

            return true;
        }

        private bool TryCreateTable(List<Line> lines, List<Entity> textEntities, out Table table)
        {
            var settings = UserSettings.Settings;

            GeometryUtils.SeparateRowAndColumnLines(lines, out List<Line> restrictionLinesForY,
                out List<Line> restrictionLinesForX);

            if (settings.IsAdvancedTextFormattingNeeded)
            {
                // Runs before the size check, so the text list may change even when no table is
                // then built.
                FractionMerger.FindAndMergeHorizontalFraction(textEntities, restrictionLinesForY);
            }

            // One row and one column need at least two lines in each direction.
            if (restrictionLinesForY.Count < 2 || restrictionLinesForX.Count < 2)
            {
                table = new Table();
                return false;
            }

            // OrderByDescending(...).Last() gives the minimum. For example, vertical lines
            // spanning x 0 to 50 give lowestColX 0 and highestColX 50, which become the table's
            // left edge and right edge.
            double highestRowY = restrictionLinesForY.Select(r => Math.Max(r.StartPoint.Y, r.EndPoint.Y)).OrderByDescending(r => r).First();
            double highestColX = restrictionLinesForX.Select(r => Math.Max(r.StartPoint.X, r.EndPoint.X)).OrderByDescending(r => r).First();
            double lowestColX = restrictionLinesForX.Select(r => Math.Min(r.StartPoint.X, r.EndPoint.X)).OrderByDescending(r => r).Last();

            bool isAutoTitleCreated = false;

            // Adds a full-width horizontal line at the title's Y and moves the top up, so the
            // title gets its own first row.
            if (settings.IsAutoTitleNeeded &&
                GeometryUtils.IsAutoTitleCreatable(textEntities, highestRowY, lowestColX, highestColX, out double titleY))
            {
                isAutoTitleCreated = true;
                highestRowY = titleY;
                var start = new Point3d(lowestColX, titleY, 0);
                var end = new Point3d(highestColX, titleY, 0);
                restrictionLinesForY.Insert(0, new Line(start, end));
            }

            // Horizontal lines run top to bottom and vertical lines left to right, matching the
            // table's row and column order.
            restrictionLinesForY = restrictionLinesForY.OrderByDescending(r => Math.Min(r.StartPoint.Y, r.EndPoint.Y)).ToList();
            restrictionLinesForX = restrictionLinesForX.OrderBy(r => Math.Min(r.StartPoint.X, r.EndPoint.X)).ToList();

            var restrictionsForColumn = CreateRestrictionRange(restrictionLinesForY, false);
            var restrictionsForRow = CreateRestrictionRange(restrictionLinesForX, true);
            table = new Table();
            table.TableStyle = EntityUtils.GetStyleForTable();
            // Horizontal ranges bound rows: 4 distinct Y levels and 3 distinct X positions give 3
            // rows by 2 columns.
            table.SetSize(restrictionsForColumn.Count - 1, restrictionsForRow.Count - 1);
            table.Position = new Point3d(lowestColX, highestRowY, 0);

            TableUtils.AssignHeightAndWidthToTable(table, restrictionsForColumn, restrictionsForRow);

            // Merging and borders reuse the ranges that sized the table, so their indexes match
            // rows and columns.
            TableMerger.MergeTables(table, restrictionsForColumn, restrictionsForRow);

            if (settings.IsBorderStylingNeeded)
            {
                TableUtils.SetBordersFromLines(table, restrictionsForColumn, restrictionsForRow);
            }

            if (isAutoTitleCreated)
            {
                // "_TITLE" is the table style's title cell style.
                table.Rows[0].Style = "_TITLE";
            }

            // The forward UCS matrix undoes the inverse applied to the lines, placing the table
            // over the source geometry.
            CoordinateSystemUtils.TransformByUCS(table);

            return true;
        }

        /// <summary>
        /// Groups lines that RestrictionRange.ContainEqual judges equal into one range. For
        /// example, if A and B match, lines A, B, C give {A,B} and {C}. Matched lines are removed
        /// from the caller's list, so each line joins one range.
        /// </summary>
        private List<RestrictionRange> CreateRestrictionRange(List<Line> restrictionLines, bool isByX)
        {
            var restrictionRanges = new List<RestrictionRange>();

            for (int i = 0; i < restrictionLines.Count; i++)
            {
                var range = new RestrictionRange();
                range.RestrictionLines.Add(restrictionLines[i]);

                for (int j = i + 1; j < restrictionLines.Count; j++)
                {
                    if (range.ContainEqual(restrictionLines[j], isByX))
                    {
                        range.RestrictionLines.Add(restrictionLines[j]);
                        restrictionLines.RemoveAt(j);
                        // Steps back so the element shifted into slot j is not skipped.
                        j--;
                    }
                }

                restrictionRanges.Add(range);
            }

            return restrictionRanges;
        }

        private void DeleteUnusedTextObjects(List<Entity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // Objects without an ObjectId are not stored in the drawing and are skipped.
                if (e.ObjectId.IsNull)
                {
                    continue;
                }

                e.Erase();
            }
        }

        private void DeleteUnusedGeometryObjects(List<Entity> entities, List<Line> linesToDelete)
        {
            // Applies the forward UCS matrix to undo the inverse transform, so the lines are
            // compared in the same coordinates as the source entities.
            CoordinateSystemUtils.TransformLinesToUCS(linesToDelete);

            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                if (GeometryUtils.IsGeometryEntityEqualToLines(e, linesToDelete))
                {
                    e.Erase();
                }
            }
        }
    }
}
