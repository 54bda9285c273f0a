namespace LanleTro.Tests.dorsaNix
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using global::dorsaNix;
    using global::dorsaNix.Contexts;
    using global::dorsaNix.Contexts.Parts;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Models.Excel;
    using ModPlusAPI.Services;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class SourcesImportTests
    {
        private readonly ApiLibraryFixture _fixture;

        public SourcesImportTests(ApiLibraryFixture fixture) => _fixture = fixture;

        /// <summary>
        /// The room matrix import of the sources reads the workbook through the API library's Excel service, whose
        /// file and sheet pickers (WPF) can't open here: the test names the file and the sheet as the user picks
        /// them in a workbook of two sheets, and hands the sheet to the import as its command does after the cell
        /// address dialog (the sources read only the configuration of the window's context, which takes the window).
        /// The matrix gets the chosen sheet's rows and, as the settings ask, its name.
        /// </summary>
        [Fact]
        public void RoomMatrixIsImportedFromTheChosenSheetOfTheWorkbook()
        {
            _ = new FlatModel();
            var file = Path.Combine(_fixture.Directory, "Sources.xlsx");
            ExcelService.SaveData(file, new[] { Sheet("Section 1", "Кухня"), Sheet("Section 2", "Ванная", "Спальня") }, false);
            var sources = new SourcesContext((MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext)));

            var data = ExcelService.GetData(file, "Section 2");
            typeof(SourcesContext).GetMethod("ImportCurrentRoomMatrix", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sources, new object[] { data, true });

            Assert.Equal(new[] { "Ванная", "Спальня" }, App.Configuration.CurrentRoomMatrix.Entries.Select(e => e.Name));
            Assert.Equal("Section 2", App.Configuration.CurrentRoomMatrix.Name);
        }

        /// <summary>
        /// A sheet as the sources export it: a header row, a row of column numbers, then a room name a row.
        /// </summary>
        private static ExcelSheetData Sheet(string name, params string[] rooms)
        {
            var sheet = new ExcelSheetData(name) { new List<string> { "Name" }, new List<string> { "1" } };
            foreach (var room in rooms)
                sheet.Add(new List<string> { room });
            return sheet;
        }
    }
}
