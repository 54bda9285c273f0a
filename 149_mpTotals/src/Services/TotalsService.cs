/*
 * Reads sheet, specification and reference-document data out of AutoCAD drawings, writes edited
 * values back, and builds new summary tables. Collect opens one read transaction per drawing and
 * groups tables into sheets, either by the frame they sit in on model space or by layout. It hands
 * each group to AddSheetData, which matches table styles against Stamps and the two named styles.
 * ApplyChanges later reopens the tables by ObjectId in the drawing they came from. CreateTable
 * returns a table that is not yet in any drawing, and InsertTable places such a table and adds it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using mpTotals.Contexts;
using mpTotals.Models;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpTotals.Services
{
    /// <summary>
    /// Сбор листов, спецификаций и ссылочных документов из чертежей, запись изменений обратно в штампы
    /// и вставка таблиц с собранными данными
    /// </summary>
    public static class TotalsService
    {
        /// <summary>
        /// Имя зарегистрированного приложения, чьи расширенные данные отмечают форматки ModPlus
        /// </summary>
        public const string MpFormatsApplicationName = "mpFormats";

        /// <summary>
        /// Стиль таблиц спецификаций; наименование спецификации - в первой ячейке (заголовке)
        /// </summary>
        public const string SpecificationTableStyleName = "Спецификация";

        /// <summary>
        /// Стиль таблиц ссылочных документов: строки после заголовка и шапки - обозначение,
        /// наименование, примечание
        /// </summary>
        public const string RefDocsTableStyleName = "Ссылочные документы";

        /// <summary>
        /// Штампы (основные надписи), из которых берутся обозначение и наименование листа: таблицы этих
        /// стилей и адреса их ячеек
        /// </summary>
        public static List<SheetCells> Stamps { get; } = new List<SheetCells>
        {
            new SheetCells("Основная надпись", new CellAddress(0, 0), new CellAddress(1, 0)),
        };

        /// <summary>
        /// Собирает данные по настройкам сбора: по форматкам в пространстве модели (вариант 0) текущего
        /// или выбранных открытых чертежей, иначе - по выбранным листам текущего чертежа. Каждая форматка
        /// или лист - один лист проекта
        /// </summary>
        /// <param name="settings">Настройки сбора</param>
        public static TotalEntry Collect(CollectSettings settings)
        {
            // One result collects the sheets, specifications and document references from all
            // searched drawings.
            var result = new TotalEntry();
            var current = Application.DocumentManager.MdiActiveDocument;
            // Variant 0 searches model space by frames. Any other value searches only the selected
            // layouts of the active drawing.
            if (settings.SearchInVariant == 0)
            {
                var documents = settings.SearchInCurrentDrawing
                    ? new List<Document> { current }
                    : settings.OpenedDocs.Where(d => d.Selected).Select(d => d.Document).ToList();
                // With block frames off, the name list is empty, so only entities carrying
                // mpFormats data can count as frames.
                var blockNames = settings.UseBlocksAsFormats
                    ? settings.FormatBlocks.Where(b => b.Selected).Select(b => b.Name).ToList()
                    : new List<string>();
                foreach (var document in documents)
                {
                    Read(document, (tr, db) =>
                    {
                        var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                        // Every model-space entity is opened once, and the tables are reused for
                        // each frame below.
                        var entities = modelSpace.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
                        var tables = entities.OfType<Table>().ToList();
                        foreach (var format in entities.Where(e => IsFormat(e, settings.UseMpFormats, blockNames)))
                        {
                            // A table belongs to a frame when its insertion point lies within the
                            // frame's extents in X and Y. With extents from 0,0 to 420,297, a
                            // table at 400,10 belongs and one at 430,10 does not. Overlapping
                            // frames can both claim the same table.
                            var extents = format.GeometricExtents;
                            AddSheetData(result, settings, document, tables.Where(t => IsInside(t.Position, extents)).ToList());
                        }
                    });
                }
            }
            else
            {
                Read(current, (tr, db) =>
                {
                    // Each selected layout becomes one group built from all the tables in its
                    // block.
                    foreach (var layoutToSearch in settings.Layouts.Where(l => l.Selected))
                    {
                        var space = (BlockTableRecord)tr.GetObject(layoutToSearch.Layout.BlockTableRecordId, OpenMode.ForRead);
                        var tables = space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToList();
                        AddSheetData(result, settings, current, tables);
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Записывает изменённые обозначения и наименования листов и наименования спецификаций в их
        /// таблицы; записанные значения становятся начальными
        /// </summary>
        /// <param name="entry">Данные проекта</param>
        /// <returns>Число изменённых таблиц</returns>
        public static int ApplyChanges(TotalEntry entry)
        {
            var count = 0;
            // Only sheets flagged by IsAnyChange are written, each in its own locked write
            // transaction.
            foreach (var sheet in entry.Sheets.Where(s => s.IsAnyChange))
            {
                // The stamp is found again from the table's current style, and if no entry in
                // Stamps matches, First throws.
                var stamp = Stamps.First(s => s.TableStyleName == TableStyleName(sheet.ObjectId.Value));
                Write(sheet.Document, sheet.ObjectId.Value, table =>
                {
                    table.Cells[stamp.NumberCell.Row, stamp.NumberCell.Column].TextString = sheet.SheetNumber;
                    table.Cells[stamp.NameCell.Row, stamp.NameCell.Column].TextString = sheet.SheetName;
                });
                sheet.OriginalSheetNumber = sheet.SheetNumber;
                sheet.OriginalSheetName = sheet.SheetName;
                count++;
            }

            foreach (var specification in entry.Specifications.Where(s => s.IsNameChanged))
            {
                // The specification name goes back into cell 0,0, where AddSheetData read it.
                Write(specification.Document, specification.ObjectId.Value,
                    table => table.Cells[0, 0].TextString = specification.SpecificationName);
                specification.OriginalSpecificationName = specification.SpecificationName;
                count++;
            }

            return count;
        }

        /// <summary>
        /// Создаёт таблицу: заголовок, шапку и строки значений
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="headers">Шапка</param>
        /// <param name="widths">Ширины столбцов</param>
        /// <param name="rows">Строки значений</param>
        public static Table CreateTable(string title, string[] headers, double[] widths, List<string[]> rows)
        {
            var table = new Table();
            table.SetDatabaseDefaults();
            // Two rows are reserved, row 0 for the title and row 1 for the headers, so 3 value
            // rows and 4 headers give a 5 by 4 table.
            table.SetSize(rows.Count + 2, headers.Length);
            table.SetRowHeight(8);
            for (var column = 0; column < headers.Length; column++)
            {
                // widths and each row need at least headers.Length entries, or indexing throws
                // IndexOutOfRangeException. Null values are written as empty text.
                table.Columns[column].Width = widths[column];
                table.Cells[1, column].TextString = headers[column];
                for (var row = 0; row < rows.Count; row++)
                    table.Cells[row + 2, column].TextString = rows[row][column] ?? string.Empty;
            }

            // Row 0 is merged across all columns so the title spans the table. The title is
            // written after merging, into the merged cell.
            table.MergeCells(CellRange.Create(table, 0, 0, 0, headers.Length - 1));
            table.Cells[0, 0].TextString = title;
            // Recomputes the table's layout once all sizes and texts are set.
            table.GenerateLayout();
            return table;
        }

        /// <summary>
        /// Вставляет таблицу в текущее пространство активного чертежа в точку, указанную пользователем
        /// </summary>
        /// <param name="table">Новая таблица</param>
        /// <returns>True - таблица вставлена</returns>
        public static bool InsertTable(Table table)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            // The document is locked and the transaction is open before the drag, so once the
            // table is placed it is appended in that same transaction.
            using (document.LockDocument())
            using (var tr = document.TransactionManager.StartTransaction())
            {
                var jigResult = document.Editor.Drag(new TableJig(table));
                // On cancel the transaction is disposed without Commit, and the table is not added
                // to the drawing.
                if (jigResult.Status != PromptStatus.OK)
                    return false;

                // The table goes into the current space, model or layout, opened for write.
                var space = (BlockTableRecord)tr.GetObject(document.Database.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(table);
                tr.AddNewlyCreatedDBObject(table, true);
                tr.Commit();
                return true;
            }
        }

        private static void AddSheetData(TotalEntry result, CollectSettings settings, Document document, List<Table> tables)
        {
            // Holds the number from the last stamp table seen. Specifications in this group are
            // tagged with it, or with null when the group has no stamp.
            string sheetNumber = null;
            foreach (var table in tables)
            {
                // Tables whose style is not listed in Stamps are not sheets.
                var stamp = Stamps.FirstOrDefault(s => s.TableStyleName == table.TableStyleName);
                if (stamp == null)
                    continue;
                sheetNumber = Text(table, stamp.NumberCell);
                // The number is read even when sheets are not collected, because specifications
                // still need it.
                if (settings.CollectSheets)
                {
                    var sheetName = Text(table, stamp.NameCell);
                    result.Sheets.Add(new Sheet
                    {
                        SheetNumber = sheetNumber,
                        OriginalSheetNumber = sheetNumber,
                        SheetName = sheetName,
                        OriginalSheetName = sheetName,
                        ObjectId = table.ObjectId,
                        Document = document,
                    });
                }
            }

            // This second pass runs after all stamps are read, so every specification gets the
            // group's sheet number whatever the table order.
            foreach (var table in tables)
            {
                if (settings.CollectSpecifications && table.TableStyleName == SpecificationTableStyleName)
                {
                    var name = table.Cells[0, 0].GetTextString(FormatOption.IgnoreMtextFormat);
                    result.Specifications.Add(new Specification
                    {
                        SheetNumber = sheetNumber,
                        SpecificationName = name,
                        OriginalSpecificationName = name,
                        ObjectId = table.ObjectId,
                        Document = document,
                    });
                }
                else if (settings.CollectRefDoc && table.TableStyleName == RefDocsTableStyleName)
                {
                    // Reference rows start at 2, after the title and header rows, so a table of 5
                    // rows yields 3 references.
                    for (var row = 2; row < table.Rows.Count; row++)
                    {
                        result.RefDocs.Add(new RefDoc
                        {
                            DocNumber = Text(table, new CellAddress(row, 0)),
                            DocName = Text(table, new CellAddress(row, 1)),
                            DocNote = table.Columns.Count > 2 ? Text(table, new CellAddress(row, 2)) : string.Empty,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Форматка: блок с именем из выбранных или, если разрешено, объект с данными форматок ModPlus
        /// </summary>
        private static bool IsFormat(Entity entity, bool useMpFormats, List<string> blockNames)
        {
            // Tables are block references in AutoCAD too, so they are excluded before block names
            // are matched.
            if (entity is BlockReference reference && !(entity is Table) && blockNames.Contains(reference.Name))
                return true;
            // When that option is on, any entity with extended data under mpFormats counts as a
            // frame.
            return useMpFormats && entity.GetXDataForApplication(MpFormatsApplicationName) != null;
        }

        private static bool IsInside(Point3d point, Extents3d extents) =>
            point.X >= extents.MinPoint.X && point.X <= extents.MaxPoint.X &&
            point.Y >= extents.MinPoint.Y && point.Y <= extents.MaxPoint.Y;

        /// <summary>
        /// An address outside the table gives empty text, so a stamp cell beyond a small table
        /// yields an empty string rather than an error.
        /// </summary>
        private static string Text(Table table, CellAddress address) =>
            address.Row < table.Rows.Count && address.Column < table.Columns.Count
                ? table.Cells[address.Row, address.Column].GetTextString(FormatOption.IgnoreMtextFormat)
                : string.Empty;

        /// <summary>
        /// Uses its own short transaction on the table's database, separate from the write that
        /// follows.
        /// </summary>
        private static string TableStyleName(ObjectId tableId)
        {
            using (var tr = tableId.Database.TransactionManager.StartTransaction())
                return ((Table)tr.GetObject(tableId, OpenMode.ForRead)).TableStyleName;
        }

        private static void Read(Document document, System.Action<Transaction, Database> read)
        {
            using (var tr = document.Database.TransactionManager.StartTransaction())
            {
                read(tr, document.Database);
                // Commit ends the read transaction; nothing was opened for write.
                tr.Commit();
            }
        }

        /// <summary>
        /// Each write locks the table's own document and commits one transaction for that single
        /// table.
        /// </summary>
        private static void Write(Document document, ObjectId tableId, System.Action<Table> write)
        {
            using (document.LockDocument())
            using (var tr = document.Database.TransactionManager.StartTransaction())
            {
                write((Table)tr.GetObject(tableId, OpenMode.ForWrite));
                tr.Commit();
            }
        }
    }
}
