namespace LanleTro.Tests.mprExportToExcel
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::mprExportToExcel.Model;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here), whose export button hands the checked schedules
    /// and the chosen settings to the export service; the exporter library then measures the screen through GDI+,
    /// which only Windows has (its own tests write a workbook past that): the test runs the service up to the
    /// exporter, reading the schedules into the sheets it would write.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ExportToExcelTests
    {
        [Fact]
        public void SchedulesAreReadWithTitleAndHeadingsIntoSheetsOfFreeNames()
        {
            var doc = new Document(new Application());
            var doors = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors);
            foreach (var mark in new[] { "D-1", "D-2" })
            {
                var door = doc.AddElement(new FamilyInstance { Category = doors });
                door.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, mark);
            }

            var first = ViewSchedule.CreateSchedule(doc, doors.Id);
            first.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ALL_MODEL_MARK)).ColumnHeading = "Mark";
            first.Name = "Doors: level 1/2";
            var second = ViewSchedule.CreateSchedule(doc, doors.Id);
            second.Name = "Doors: level 1\\2";
            var body = first.GetTableData().GetSectionData(SectionType.Body);
            body.SetColumnWidth(0, 1.0 / 6);
            body.SetCellStyle(0, 0, new TableCellStyle { IsFontBold = true });

            var schedules = new[] { first, second }.Select(s => new ScheduleWrapper(s)).ToList();
            var settings = new GeneralSettings { IncludeHeaderAndFooter = true, SaveFormat = true };
            var options = new ExportOptions(schedules, settings);
            var service = new ScheduleExportService(doc);
            service.Read(schedules[0], settings);

            // sheet names: the characters Excel refuses become spaces, a taken name gets a number
            Assert.Equal(new[] { "Doors  level 1 2", "Doors  level 1 2 (1)" }, options.Schedules.Select(s => s.ExportInfo.SheetName));

            // the title, the headings, then a row a door
            var info = schedules[0].ExportInfo;
            Assert.Equal(
                new[] { "Doors: level 1/2", "Mark", "D-1", "D-2" },
                info.DataTable.Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            Assert.Equal(192, info.ColumnInfos.Single().WidthInPixel, 6);
            Assert.True(info.CellInfos.Single(c => c.RowNumber == 2 && c.ColumnNumber == 1).IsBold);
            Assert.False(info.CellInfos.Single(c => c.RowNumber == 3 && c.ColumnNumber == 1).IsBold);

            // without title and format: the body alone
            service.Read(schedules[0], new GeneralSettings());
            Assert.Equal(3, schedules[0].ExportInfo.DataTable.Rows.Count);
            Assert.Empty(schedules[0].ExportInfo.CellInfos);
        }
    }
}
