/*
 * Exports link items to an Excel sheet with three columns (path, type workset, instance workset)
 * and reads such a sheet back as import rows. Export writes a bold header row and then one row per
 * link. ReadForImport treats row 0 as that header and checks each data row in turn: the path must
 * be non-blank, end in .rvt or .dwg, be absent from the caller's existing paths, and not repeat an
 * earlier row. Rejected rows are reported through the optional errors collection with 1-based
 * Excel row numbers and then skipped. Both directions share the column index constants, so an
 * exported file can be read back.
 */
using ModPlusAPI;
using ModPlusAPI.Models.Excel;
using ModPlusAPI.Services;
using obmeRio.Helpers;
using obmeRio.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace obmeRio.Services
{
    public class LinkExcelService : ILinkExcelService
    {
        /// <summary>
        /// Extensions are compared after ToLowerInvariant, so ".RVT" is accepted as well.
        /// </summary>
        private static readonly IReadOnlyList<string> SupportedExtensions = new[] { ".rvt", ".dwg" };
        /// <summary>
        /// These positions fix the file layout for both export and import; changing one moves that
        /// column in both directions.
        /// </summary>
        private const int PathColumnIndex = 0;
        private const int TypeWorksetColumnIndex = 1;
        private const int InstanceWorksetColumnIndex = 2;

        public void Export(IEnumerable<LinkItem> links, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path is empty.", nameof(filePath));

            var sheet = new ExcelSheetData(Language.GetItem("excelListName"));
            sheet.Add(new List<ExcelCellData>(3)
            {
                new ExcelCellData(Language.GetCommonItem("path"))
                {
                    SetFontBold = true,
                    AdjustWidthToContents = true
                },
                new ExcelCellData(Language.GetItem("typeWorksetColumnHeader"))
                {
                    SetFontBold = true,
                    AdjustWidthToContents = true
                },
                new ExcelCellData(Language.GetItem("instanceWorksetColumnHeader"))
                {
                    SetFontBold = true,
                    AdjustWidthToContents = true
                }
            });

            // A null sequence produces a file that holds only the header row.
            foreach (var link in links ?? Enumerable.Empty<LinkItem>())
            {
                sheet.Add(new List<ExcelCellData>(3)
                {
                    new ExcelCellData(link.Path ?? string.Empty)
                    {
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(link.WorksetName ?? string.Empty)
                    {
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(link.FirstInstanceWorksetName ?? string.Empty)
                    {
                        AdjustWidthToContents = true
                    }
                });
            }

            ExcelService.SaveData(filePath, sheet, false);
        }

        public IReadOnlyList<LinkExcelRow> ReadForImport(
            ExcelSheetData sheet,
            ISet<string> existingPaths,
            ICollection<string> errors)
        {
            // A null sheet gives an empty list and adds no errors.
            var rows = new List<LinkExcelRow>();
            if (sheet == null)
                return rows;

            var knownPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Starts at 1 to skip the header. excelRowNumber turns the index into the row number
            // the user sees, so rowIndex 1 is reported as row 2.
            for (int rowIndex = 1; rowIndex < sheet.RowCount; rowIndex++)
            {
                var excelRowNumber = rowIndex + 1;
                var row = sheet[rowIndex];
                // Missing or empty rows are skipped silently and produce no error.
                if (row == null || row.Count == 0)
                    continue;

                var rawPath = row[PathColumnIndex]?.Value?.Trim();
                if (string.IsNullOrWhiteSpace(rawPath))
                {
                    errors?.Add(string.Format(Language.GetItem("importFromExcelRowInvalidPathFormat"), excelRowNumber));
                    continue;
                }

                // A path with no extension yields an empty extension, which fails the check below
                // and appears empty in the message.
                var extension = Path.GetExtension(rawPath)?.ToLowerInvariant();
                if (string.IsNullOrEmpty(extension) || !SupportedExtensions.Contains(extension))
                {
                    errors?.Add(string.Format(Language.GetItem("importFromExcelRowUnsupportedExtensionFormat"), excelRowNumber, extension));
                    continue;
                }

                // Duplicates are found on the normalized form, but the row keeps the trimmed raw
                // path.
                var normalizedPath = LinkPathNormalizer.Normalize(rawPath);
                // This set uses whatever comparer the caller built it with. The in-sheet check
                // below always ignores case.
                if (existingPaths != null && existingPaths.Contains(normalizedPath))
                {
                    errors?.Add(string.Format(Language.GetItem("importFromExcelRowDuplicateFormat"), excelRowNumber, rawPath));
                    continue;
                }

                // HashSet.Add returns false for a path already seen, so the first occurrence is
                // kept and every later one is reported. A path rejected above is never added here.
                if (!knownPaths.Add(normalizedPath))
                {
                    errors?.Add(string.Format(Language.GetItem("importFromExcelRowDuplicateFormat"), excelRowNumber, rawPath));
                    continue;
                }

                rows.Add(new LinkExcelRow
                {
                    Path = rawPath,
                    TypeWorksetName = GetCellValue(row, TypeWorksetColumnIndex),
                    InstanceWorksetName = GetCellValue(row, InstanceWorksetColumnIndex)
                });
            }

            return rows;
        }

        /// <summary>
        /// Missing trailing cells give an empty string instead of an index error. A row that holds
        /// only a path therefore imports with both workset names empty.
        /// </summary>
        private static string GetCellValue(IReadOnlyList<ExcelCellData> row, int columnIndex)
        {
            if (row == null || columnIndex >= row.Count)
                return string.Empty;

            return row[columnIndex]?.Value?.Trim() ?? string.Empty;
        }
    }
}
