namespace mprExportToExcel.Model;

using System.Data;
using Autodesk.Revit.DB;
using LanleTro.BigDataExcelExporter;
using mprExportToExcel.Enum;
using HorizontalAlignment = LanleTro.BigDataExcelExporter.HorizontalAlignment;

/// <summary>
/// Export of schedules to Excel files: each schedule's table (its title and header section when the settings ask for
/// them, then its body) is read into rows of text, with its merged cells and, when the settings keep the format, its
/// column widths and cell styles; the tables go each to its own file or all to one file, a sheet each
/// </summary>
internal class ScheduleExportService
{
    /// <summary>
    /// Pixels per foot of the paper (96 pixels per inch)
    /// </summary>
    private const double PixelsPerFoot = 96 * 12;

    private readonly Document _doc;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScheduleExportService"/> class.
    /// </summary>
    /// <param name="doc">Document of the schedules</param>
    internal ScheduleExportService(Document doc)
    {
        _doc = doc;
    }

    /// <summary>
    /// Export the schedules of the options. When a file is there already, <paramref name="askWhenFileExists"/> says
    /// whether it is rewritten, a file with a free name is added beside it or the export stops
    /// </summary>
    /// <param name="options">Schedules and settings</param>
    /// <param name="askWhenFileExists">The answer for an existing file</param>
    /// <returns>The files written</returns>
    internal List<FileInfo> Export(ExportOptions options, Func<FileInfo, ReturnValue> askWhenFileExists)
    {
        var written = new List<FileInfo>();
        var exporter = new ScheduleExporterUnwrap();
        foreach (var schedule in options.Schedules)
            Read(schedule, options.Settings);

        options.Result = ReturnValue.Success;
        if (options.Settings.IsSeparate)
        {
            foreach (var schedule in options.Schedules)
            {
                schedule.CreatePath(options.Settings, schedule.Name);
                if (!TryGetFile(schedule.ScheduleFileInfo, options, askWhenFileExists, out var fileInfo))
                    return written;
                schedule.ExportInfo.FileInfo = fileInfo;
                exporter.Run(schedule.ExportInfo);
                written.Add(fileInfo);
            }

            return written;
        }

        options.ScheduleFileInfo = new ScheduleFileInfo(options.Settings.ExportPath, options.Settings.FileName, options.Settings.FileNamePrefix ?? string.Empty);
        if (!TryGetFile(options.ScheduleFileInfo, options, askWhenFileExists, out var file))
            return written;
        options.FileInfo = file;
        exporter.Run(options.Schedules.Select(s => s.ExportInfo).ToArray(), file.FullName);
        written.Add(file);
        return written;
    }

    /// <summary>
    /// Read the table of the schedule into its export info
    /// </summary>
    /// <param name="schedule">Schedule</param>
    /// <param name="settings">Settings</param>
    internal void Read(ScheduleWrapper schedule, GeneralSettings settings)
    {
        var tableData = ((ViewSchedule)_doc.GetElement(schedule.Id)).GetTableData();
        var sections = settings.IncludeHeaderAndFooter
            ? new[] { tableData.GetSectionData(SectionType.Header), tableData.GetSectionData(SectionType.Body) }
            : new[] { tableData.GetSectionData(SectionType.Body) };

        var columnCount = sections.Max(s => s.NumberOfColumns);
        var table = new DataTable(schedule.Name);
        for (var c = 0; c < columnCount; c++)
            table.Columns.Add(new DataColumn("C" + c, typeof(string)));

        var cells = new List<CellInfo>();
        var merged = new List<MergeCellInfo>();
        var columns = new List<ColumnInfo>();
        var rowOffset = 0;
        foreach (var section in sections)
        {
            for (var r = 0; r < section.NumberOfRows; r++)
            {
                var row = table.NewRow();
                for (var c = 0; c < section.NumberOfColumns; c++)
                {
                    row[c] = section.GetCellText(r, c);
                    var mergedCell = section.GetMergedCell(r, c);
                    if (mergedCell.Top == r && mergedCell.Left == c && (mergedCell.Bottom > r || mergedCell.Right > c))
                    {
                        // worksheet rows and columns count from 1
                        merged.Add(new MergeCellInfo
                        {
                            Top = rowOffset + mergedCell.Top + 1,
                            Bottom = rowOffset + mergedCell.Bottom + 1,
                            Left = mergedCell.Left + 1,
                            Right = mergedCell.Right + 1,
                        });
                    }

                    if (settings.SaveFormat)
                        cells.Add(CellInfo(section.GetTableCellStyle(r, c), rowOffset + r + 1, c + 1));
                }

                table.Rows.Add(row);
            }

            rowOffset += section.NumberOfRows;
        }

        if (settings.SaveFormat)
        {
            var body = tableData.GetSectionData(SectionType.Body);
            for (var c = 0; c < body.NumberOfColumns; c++)
                columns.Add(new ColumnInfo { Number = c + 1, WidthInPixel = body.GetColumnWidth(c) * PixelsPerFoot });
        }

        schedule.ExportInfo.DataTable = table;
        schedule.ExportInfo.CellInfos = cells.ToArray();
        schedule.ExportInfo.MergeCellInfos = merged.ToArray();
        schedule.ExportInfo.ColumnInfos = columns.ToArray();
    }

    private static CellInfo CellInfo(TableCellStyle style, int row, int column)
    {
        return new CellInfo
        {
            RowNumber = row,
            ColumnNumber = column,
            FontName = style.FontName,
            IsBold = style.IsFontBold,
            IsItalic = style.IsFontItalic,
            IsUnderline = style.IsFontUnderline,
            TextSize = style.TextSize,
            HorizontalAlignment = style.FontHorizontalAlignment switch
            {
                HorizontalAlignmentStyle.Center => HorizontalAlignment.Center,
                HorizontalAlignmentStyle.Right => HorizontalAlignment.Right,
                _ => HorizontalAlignment.Left
            },
            BackgroundColor = new[] { style.BackgroundColor.Red, style.BackgroundColor.Green, style.BackgroundColor.Blue },
            ForegroundColor = new[] { style.TextColor.Red, style.TextColor.Green, style.TextColor.Blue },
        };
    }

    private static bool TryGetFile(
        ScheduleFileInfo scheduleFileInfo, ExportOptions options, Func<FileInfo, ReturnValue> askWhenFileExists, out FileInfo fileInfo)
    {
        if (!scheduleFileInfo.TryGetFileInfo(out fileInfo))
            return false;
        if (!fileInfo.Exists)
            return true;

        // The answer given once holds for the files after it
        if (options.Result == ReturnValue.Success)
            options.Result = askWhenFileExists(fileInfo);
        if (options.Result == ReturnValue.Abort)
            return false;
        return options.Result != ReturnValue.Add || scheduleFileInfo.TryGetFileInfo(out fileInfo, true);
    }
}
