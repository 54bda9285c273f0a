/*
 * Builds a drawing table from lines and texts the user selects. Start shows the settings dialog
 * and saves the choices. CreateTableFromEntities then splits the picked objects into text and
 * geometry, breaks the geometry into lines in UCS coordinates and drops lines it cannot use.
 * TryCreateTable groups those lines into row and column boundaries, then sizes, positions, merges
 * and styles the table and moves it back to world coordinates. The table is added to the current
 * space inside the caller's transaction, and the source objects may then be erased.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using solnoriaTableFromEntities.Model;
using solnoriaTableFromEntities.Utils;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.DatabaseServices.Filters;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;

// ReSharper disable InconsistentNaming
// ReSharper disable PossibleMultipleEnumeration
namespace solnoriaTableFromEntities
{
    public class TableMaker
    {
        /// <summary>
        /// Returns false when the dialog closes any way other than Continue, so the caller aborts;
        /// settings are saved only after confirmation.
        /// </summary>
        public bool Start()
        {
            var wpfWindow = new SettingsWindow();
            var settings = UserSettings.Settings;
            settings.SetNonLoadableData();
            wpfWindow.DataContext = settings;
            
            if (HostMgd.ApplicationServices.Application.ShowModalWindow(wpfWindow) != true)
                return false;
            settings.Save();
            return CreateTableFromEntities();
        }

        private bool CreateTableFromEntities()
        {
            var settings = UserSettings.Settings;
            if (!SelectionUtils.GetAllowedObjectsFromUser(out var entityIds))
                return false;
            var entities = EntityUtils.GetObjectsFromIds(entityIds);

            var textTypes = SelectionUtils.GetAllowedTextEntityTypes();
            var textEntities = (from p in entities
                    where textTypes.Contains(p.GetType())
                    select p)
                .ToList();
            var geometryTypes = SelectionUtils.GetAllowedGeometryEntityTypes();
            var geometryEntities = (from p in entities
                    where geometryTypes.Contains(p.GetType())
                    select p)
                .ToList();
            var lines = GeometryUtils.BreakGeometryEntitiesIntoLines(geometryEntities);
            // With reverse true the inverse UCS matrix is applied, so the lines are in UCS
            // coordinates and the later X/Y comparisons use the user's axes.
            CoordinateSystemUtils.TransformLinesToUCS(lines, true);
            GeometryUtils.FilterNonUsableLines(lines);
            // Two row and two column boundaries need at least four lines; TryCreateTable checks
            // the split itself.
            if (lines.Count < 4 || !TryCreateTable(lines, textEntities, out var table))
                return false;
            table.GenerateLayout();
            TableUtils.InsertTextEntitiesToTable(table, textEntities);
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // Uses the command's open transaction, so adding the table is committed or aborted
            // together with any erasing below.
            var transaction = db.TransactionManager.TopTransaction;
            var cspace = (BlockTableRecord)transaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            cspace.AppendEntity(table);
            transaction.AddNewlyCreatedDBObject(table, true);
            if (settings.IsDeleteonOnCreationNeeded)
            {
                DeleteUnusedTextObjects(textEntities);
                DeleteUnusedGeometryObjects(geometryEntities, lines);
            }

            return true;
        }

        private bool TryCreateTable(List<Line> lines, List<Entity> textEntities, out Table table)
        {
            var settings = UserSettings.Settings;
            GeometryUtils.SeparateRowAndColumnLines(lines, out var rowRestrictionLines, out var columnRestrictionLines);
            if (settings.IsAdvancedTextFormattingNeeded)
                FractionMerger.FindAndMergeHorizontalFraction(textEntities, rowRestrictionLines);
            if (rowRestrictionLines.Count < 2 || columnRestrictionLines.Count < 2)
            {
                table = new Table();
                return false;
            }

            // The table's top Y is the highest end point among the row lines; with row lines at Y
            // 10, 5 and 0 it is 10.
            var topYPointByRows = rowRestrictionLines
                .Select(r => Math.Max(r.StartPoint.Y, r.EndPoint.Y)).OrderByDescending(r => r).First();
            var topXPointByRows = columnRestrictionLines
                .Select(r => Math.Max(r.StartPoint.X, r.EndPoint.X)).OrderByDescending(r => r).First();
            // Sorting in descending order and taking Last gives the smallest X among the column
            // line ends, the left edge; the statement above gives the right edge.
            var bottomXPointByRows = columnRestrictionLines
                .Select(r => Math.Min(r.StartPoint.X, r.EndPoint.X)).OrderByDescending(r => r).Last();

            var hasAutoTitle = false;
            if (settings.IsAutoTitleNeeded &&
                GeometryUtils.IsAutoTitleCreatable(textEntities, topYPointByRows, bottomXPointByRows, topXPointByRows,
                    out var titleRowTopYPoint))
            {
                // A title row adds a horizontal line at the title's top Y that spans the table
                // width, and the table's top moves up to that line.
                hasAutoTitle = true;
                topYPointByRows = titleRowTopYPoint;
                var startPoint = new Point3d(bottomXPointByRows, titleRowTopYPoint, 0);
                var endPoint = new Point3d(topXPointByRows, titleRowTopYPoint, 0);
                rowRestrictionLines.Insert(0, new Line(startPoint, endPoint));
            }

            // Rows are ordered top to bottom by lower Y and columns left to right by lower X, so
            // the order of the ranges matches the order of the cells.
            rowRestrictionLines = rowRestrictionLines
                .OrderByDescending(r => Math.Min(r.StartPoint.Y, r.EndPoint.Y)).ToList();
            columnRestrictionLines = columnRestrictionLines
                .OrderBy(r => Math.Min(r.StartPoint.X, r.EndPoint.X)).ToList();
            var rowRestrictionRange = CreateRestrictionRange(rowRestrictionLines, false);
            var columnRestrictionRange = CreateRestrictionRange(columnRestrictionLines, true);

            table = new Table
            {
                TableStyle = EntityUtils.GetStyleForTable()
            };
            // N boundary ranges enclose N-1 cells: three row ranges and four column ranges give a
            // 2 by 3 table.
            table.SetSize(rowRestrictionRange.Count - 1, columnRestrictionRange.Count - 1);
            table.Position = new Point3d(bottomXPointByRows, topYPointByRows, 0);
            TableUtils.AssignHeightAndWidthToTable(table, rowRestrictionRange, columnRestrictionRange);
            TableMerger.MergeTables(table, rowRestrictionRange, columnRestrictionRange);
            if (settings.IsBorderStylingNeeded)
                TableUtils.SetBordersFromLines(table, rowRestrictionRange, columnRestrictionRange);

            if (hasAutoTitle)
                table.Rows[0].Style = "_TITLE";
            CoordinateSystemUtils.TransformByUCS(table);
            return true;
        }

        /// <summary>
        /// Groups lines that ContainEqual treats as the same boundary into one RestrictionRange and
        /// removes the grouped lines from the passed list. Each line left over starts a new range,
        /// so the result has one range per distinct boundary.
        /// </summary>
        private List<RestrictionRange> CreateRestrictionRange(List<Line> restrictionLines, bool isByX)
        {
            var data = new List<RestrictionRange>();
            for (var index = 0; index < restrictionLines.Count; index++)
            {
                var restrictionRange = new RestrictionRange();
                restrictionRange.RestrictionLines.Add(restrictionLines[index]);
                for (var j = index + 1; j < restrictionLines.Count; j++)
                {
                    if (!restrictionRange.ContainEqual(restrictionLines[j], isByX))
                        continue;
                    restrictionRange.RestrictionLines.Add(restrictionLines[j]);
                    restrictionLines.RemoveAt(j);
                    // Step back after RemoveAt so the element that shifted into slot j is not
                    // skipped.
                    j--;
                }

                data.Add(restrictionRange);
            }

            return data;
        }

        private void DeleteUnusedTextObjects(List<Entity> entities)
        {
            for (var index = 0; index < entities.Count; index++)
            {
                var entity = entities[index];
                // Objects with a null ObjectId have no database entry to erase, so they are
                // skipped.
                if (entity.ObjectId.IsNull)
                    continue;
                entity.Erase();
            }
        }

        private void DeleteUnusedGeometryObjects(List<Entity> entities, List<Line> linesToDelete)
        {
            for (var index = 0; index < entities.Count; index++)
            {
                var entity = entities[index];
                // Only geometry that GeometryUtils matches to the lines used for the table is
                // erased; other picked geometry stays.
                if (!GeometryUtils.IsGeometryEntityEqualToLines(entity, linesToDelete))
                    continue;
                entity.Erase();
            }
        }
    }
}
