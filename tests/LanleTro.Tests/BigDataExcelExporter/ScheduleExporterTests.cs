/*
 * Exports one table through ScheduleExporter into an .xlsx file and reads it back with ClosedXML
 * to check the rows, column width, merged range, row height and cell style. A second export entry
 * with no table is passed along and must not produce a worksheet of its own.
 */
namespace LanleTro.Tests.BigDataExcelExporter
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using ClosedXML.Excel;
    using LanleTro.BigDataExcelExporter;
    using Xunit;

    public class ScheduleExporterTests
    {
        [Fact]
        public void ExportWritesRowsMergedCellAndCellStyle()
        {
            var table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B");
            table.Rows.Add("Schedule", string.Empty);
            table.Rows.Add("Mark", "Count");
            // The line break inside this value is what makes its cell wrap text.
            table.Rows.Add("W-1", "two\r\nlines");
            var path = Path.Combine(Directory.CreateTempSubdirectory("export").FullName, "schedule.xlsx");

            // The exporter reads the screen DPI through GDI+ when it is made, which only Windows
            // has: the test sets the value that a 96 DPI screen gives.
            var exporter = (ScheduleExporter)RuntimeHelpers.GetUninitializedObject(typeof(ScheduleExporter));
            // The private field is found by name; if it is renamed, GetField returns null and the
            // test fails at SetValue. The constructor never runs, so any other field it would set
            // stays at its default.
            typeof(ScheduleExporter).GetField("_dpiY", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(exporter, 96f);
            exporter.Run(new[]
            {
                new ScheduleExportInfo
                {
                    DataTable = table,
                    SheetName = "Doors",
                    ColumnInfos = new[] { new ColumnInfo { Number = 1, WidthInPixel = 140 } },
                    CellInfos = new[]
                    {
                        new CellInfo
                        {
                            // Row and column numbers are 1-based, as in ClosedXML, so this styles
                            // cell B2.
                            RowNumber = 2, ColumnNumber = 2, FontName = "Arial", IsBold = true, TextSize = 12,
                            HorizontalAlignment = LanleTro.BigDataExcelExporter.HorizontalAlignment.Right,
                            BackgroundColor = new byte[] { 255, 0, 0 }, HeightInPixel = 40,
                            BottomBorderLineType = BorderLineType.Thick, TopBorderLineType = BorderLineType.None,
                        },
                    },
                    MergeCellInfos = new[] { new MergeCellInfo { Top = 1, Left = 1, Bottom = 1, Right = 2 } },
                },
                new ScheduleExportInfo { SheetName = "Empty" },
            }, path);

            using var workbook = new XLWorkbook(path);
            var sheet = Assert.Single(workbook.Worksheets);
            Assert.Equal("Doors", sheet.Name);
            Assert.Equal("W-1", sheet.Cell(3, 1).GetString());
            // The 140 pixels given for column 1 come back as width 20.
            Assert.Equal(20, sheet.Column(1).Width);
            // Top 1, Left 1, Bottom 1, Right 2 covers row 1 from column 1 to column 2, which is
            // A1:B1.
            Assert.Equal("A1:B1", Assert.Single(sheet.MergedRanges).RangeAddress.ToString());
            var styled = sheet.Cell(2, 2).Style;
            Assert.True(styled.Font.Bold);
            Assert.Equal("Arial", styled.Font.FontName);
            Assert.Equal(XLAlignmentHorizontalValues.Right, styled.Alignment.Horizontal);
            // The three background bytes are read as red, green and blue.
            Assert.Equal(XLColor.FromArgb(255, 0, 0), styled.Fill.BackgroundColor);
            Assert.Equal(XLBorderStyleValues.Thick, styled.Border.BottomBorder);
            Assert.Equal(XLBorderStyleValues.None, styled.Border.TopBorder);
            // 40 pixels at 96 DPI gives 40 × 72 / 96 = 30 points.
            Assert.Equal(30, sheet.Row(2).Height);
            // This cell has no CellInfo but still gets a thin border, so data cells are bordered
            // by default.
            Assert.Equal(XLBorderStyleValues.Thin, sheet.Cell(3, 1).Style.Border.LeftBorder);
            Assert.True(sheet.Cell(3, 2).Style.Alignment.WrapText);
        }
    }
}
