namespace LanleTro.Tests.fenlaLor
{
    using System;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::fenlaLor.Enums;
    using global::fenlaLor.Model.ExcelToView;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class ExcelTableTests
    {
        /// <summary>
        /// A table drawn on a view is kept in the view's storage as a record; read back, it knows its file, sheet and
        /// range, and says whether the drawing is out of date: the file was written after the import, or is gone.
        /// (Drawing the table itself measures text with the system's fonts and WPF, which can't run here.)
        /// </summary>
        [Theory]
        [InlineData(-1, TableStatus.Ok)]
        [InlineData(1, TableStatus.NeedUpdate)]
        [InlineData(0, TableStatus.SourceFileMissing)]
        public void StoredTableTellsWhetherItsFileChanged(int fileWrittenHoursLater, TableStatus expected)
        {
            var doc = new Document(new Application());
            var viewFamilyType = doc.AddElement(new ViewFamilyType { Name = "Drafting", ViewFamily = ViewFamily.Drafting });
            var view = ViewDrafting.Create(doc, viewFamilyType.Id);
            view.Name = "Table 1";
            var file = Path.Combine(Path.GetTempPath(), $"fenlaLor-{Guid.NewGuid():N}.xlsx");
            File.WriteAllText(file, string.Empty);

            string record;
            using (var table = new ExcelTable(view, "Table 1", file, "Sheet 1", ImportRange.PrintArea, "A1:C5", true))
                record = table.GetStringForExtensibleStorage();
            if (fileWrittenHoursLater == 0)
                File.Delete(file);
            else
                File.SetLastWriteTime(file, DateTime.Now.AddHours(fileWrittenHoursLater));

            using (var read = new ExcelTable(record, view))
            {
                Assert.Equal(("Table 1", "Sheet 1", ImportRange.PrintArea, "A1:C5", true), (read.Name, read.SourceSheet, read.ImportRange, read.ImportRangeAddress, read.ScaleByView));
                Assert.Equal(expected, read.TableStatus);
                if (expected != TableStatus.SourceFileMissing)
                    Assert.Equal(file, read.FileName);
            }

            File.Delete(file);
        }

        /// <summary>
        /// A table read while its file is missing keeps the file in its record (written again, as a change of the
        /// scale option writes it), so once the file is back the table finds it.
        /// </summary>
        [Fact]
        public void StoredTableKeepsItsFileWhileTheFileIsMissing()
        {
            var doc = new Document(new Application());
            var viewFamilyType = doc.AddElement(new ViewFamilyType { Name = "Drafting", ViewFamily = ViewFamily.Drafting });
            var view = ViewDrafting.Create(doc, viewFamilyType.Id);
            var file = Path.Combine(Path.GetTempPath(), $"fenlaLor-{Guid.NewGuid():N}.xlsx");
            File.WriteAllText(file, string.Empty);

            string record;
            using (var table = new ExcelTable(view, "Table 1", file, "Sheet 1", ImportRange.UsedArea, "A1:C5", true))
                record = table.GetStringForExtensibleStorage();
            File.Delete(file);
            using (var missing = new ExcelTable(record, view))
                record = missing.GetStringForExtensibleStorage();
            File.WriteAllText(file, string.Empty);

            using (var read = new ExcelTable(record, view))
                Assert.Equal(file, read.FileName);
            File.Delete(file);
        }
    }
}
