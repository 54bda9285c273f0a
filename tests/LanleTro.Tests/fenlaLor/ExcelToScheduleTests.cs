namespace LanleTro.Tests.fenlaLor
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ClosedXML.Excel;
    using global::fenlaLor.Services;
    using global::fenlaLor.Services.ExcelToSchedule;
    using ModPlusAPI.Services;
    using System.Data;
    using global::fenlaLor.ViewModel.ExcelToSchedule;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class ExcelToScheduleTests
    {
        /// <summary>
        /// The command opens its window over the active schedule (WPF, not here). The window's context takes the
        /// sheet that the reader gives (its "add table" command loads it through a file dialog: here it is handed
        /// over as the dialog would) into its table; its "apply" command (typed by the window, so it can't be built
        /// here) gives the table's rows, from the chosen row on, to the schedule's rows that the collecting service
        /// finds, and each element writes its fields: done here as the command does.
        /// </summary>
        [Fact]
        public void SheetRowsFillTheScheduleRows()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1" });
            var wallType = doc.AddElement(new WallType { Name = "Wall 200", Width = 0.6 });
            var walls = Enumerable.Range(0, 3).Select(i =>
            {
                var wall = Wall.Create(doc, Line.CreateBound(new XYZ(0, i * 5, 0), new XYZ(10, i * 5, 0)), wallType.Id, level.Id, 10, 0, false, false);
                wall.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, $"W{i + 1}");
                wall.AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, string.Empty);
                return wall;
            }).ToList();
            var schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Walls));
            foreach (var parameter in new[] { BuiltInParameter.ALL_MODEL_MARK, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS })
            {
                schedule.Definition.AddField(schedule.Definition.GetSchedulableFields().First(f => f.ParameterId.Value == (long)parameter));
            }

            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = schedule;
            RenbeRia.ModPlus.UiApplication = uiApp;

            // the sheet: a heading, then mark and comment of each wall
            var file = Path.Combine(Path.GetTempPath(), $"fenlaLor-{System.Guid.NewGuid():N}.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Walls");
                sheet.Cell(1, 1).Value = "Mark";
                sheet.Cell(1, 2).Value = "Comments";
                for (var i = 0; i < 3; i++)
                {
                    sheet.Cell(i + 2, 1).Value = $"W{i + 1}";
                    sheet.Cell(i + 2, 2).Value = $"Plaster {i + 1}";
                }

                workbook.SaveAs(file);
            }

            var sheetData = ExcelReader.GetExcelReader(file).GetData("Walls", "A1:B4");
            Assert.Equal(4, sheetData.RowCount);
            var context = new ExcelToScheduleContext(schedule);
            typeof(ExcelToScheduleContext).GetMethod("InitializeDataTable", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(context, new object[] { sheetData });
            context.StartReadRowNumber = 2;
            Assert.Equal(4, context.DataTable.Rows.Count);

            var scheduleRows = new CollectElementsInScheduleService().CollectElementsInSchedule(schedule).GroupBy(e => e.RowNumber).ToList();
            Assert.Equal(3, scheduleRows.Count);
            var cells = context.DataTable.Rows.Cast<DataRow>().Select(row => row.ItemArray.Skip(1).ToArray()).ToList();
            var results = new ResultService();
            using (var transaction = new Transaction(doc, "fill"))
            {
                transaction.Start();
                foreach (var (row, index) in scheduleRows.Select((r, i) => (r, i)))
                {
                    foreach (var fillElement in row)
                    {
                        for (var i = 0; i < fillElement.Fields.Count; i++)
                            fillElement.Fields[i].Value = cells[context.StartReadRowIndex + index][i].ToString();
                        fillElement.FillParameters(context.FillEmptyValues, results);
                    }
                }

                transaction.Commit();
            }

            Assert.True(results.IsEmpty(), results.GetText());

            Assert.Equal(new[] { "Plaster 1", "Plaster 2", "Plaster 3" },
                walls.Select(w => w.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).AsString()));
            File.Delete(file);
        }

        /// <summary>
        /// A sheet holding only a picture is offered for import; choosing it gives an empty used range address.
        /// </summary>
        [Fact]
        public void SheetWithOnlyAPictureIsListedWithAnEmptyUsedRange()
        {
            var file = Path.Combine(Path.GetTempPath(), $"fenlaLor-{System.Guid.NewGuid():N}.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
                workbook.AddWorksheet("Logo").AddPicture(new MemoryStream(png)).MoveTo(workbook.Worksheet("Logo").Cell(2, 2));
                workbook.SaveAs(file);
            }

            var reader = ExcelReader.GetExcelReader(file);

            Assert.Equal(new[] { "Logo" }, reader.GetWorksheetsNames());
            Assert.Equal(string.Empty, reader.GetUsedRangeAddress("Logo"));
            File.Delete(file);
        }
    }
}
