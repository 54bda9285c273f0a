/*
 * Reads each sheet's print scale percentage straight from the .xlsx package, which is a ZIP
 * archive. Read opens the archive over the caller's stream without closing it, and maps sheet
 * names to relationship ids from xl/workbook.xml. Those ids are then mapped to part paths from
 * xl/_rels/workbook.xml.rels, and the scale attribute of each sheet's first pageSetup element is
 * read. Only positive scales are returned. Any exception ends reading quietly, keeping whatever
 * was collected so far.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace fenlaLor.Utils
{
    /// <summary>
    /// Читатель процентов масштабирования печати (атрибут scale тега pageSetup).
    /// ClosedXML не предоставляет его публичного API, поэтому значение извлекается
    /// напрямую из OpenXML-пакета листа.
    /// </summary>
    public static class PrintScaleReader
    {
        /// <summary>
        /// SpreadsheetML namespace URIs. Elements are matched by local name and namespace, so the
        /// prefixes used in a file do not matter.
        /// </summary>
        private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// Возвращает словарь: имя листа -> масштаб печати в процентах.
        /// При неудаче чтения возвращает пустой словарь (масштаб вычисляется эвристикой).
        /// </summary>
        public static Dictionary<string, int> Read(Stream stream)
        {
            // Case-insensitive keys let ExcelReader look sheets up by ClosedXML names regardless
            // of case.
            var result = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
            try
            {
                // leaveOpen is true, so disposing the archive does not close the stream, which
                // ExcelReader rewinds and reuses.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    var sheets = ReadSheets(archive);
                    var relationships = ReadRelationships(archive);
                    foreach (var sheet in sheets)
                    {
                        // Sheets whose relationship id has no target, or whose part is not in the
                        // archive, are skipped.
                        if (!relationships.TryGetValue(sheet.Value, out var target))
                            continue;
                        var entry = archive.GetEntry(GetEntryName(target));
                        if (entry == null)
                            continue;
                        int scale = ReadSheetScale(entry);
                        // ReadSheetScale returns 0 for a missing or unparsable value, and
                        // negatives are dropped too, so only usable percentages are stored.
                        if (scale > 0)
                            result[sheet.Key] = scale;
                    }
                }
            }
            catch
            {
                // Чтение масштаба не должно мешать импорту
            }
            return result;
        }

        /// <summary>
        /// Имя листа -> идентификатор связи (r:id) в xl/workbook.xml
        /// </summary>
        private static Dictionary<string, string> ReadSheets(ZipArchive archive)
        {
            // A missing workbook.xml gives an empty map, so Read returns an empty result.
            var result = new Dictionary<string, string>();
            var entry = archive.GetEntry("xl/workbook.xml");
            if (entry == null)
                return result;
            using (var reader = XmlReader.Create(entry.Open()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element
                        || reader.LocalName != "sheet"
                        || reader.NamespaceURI != MainNamespace)
                        continue;
                    string name = reader.GetAttribute("name");
                    // The id comes from the r:id attribute, read by namespace rather than prefix.
                    // A repeated sheet name keeps the last id.
                    string id = reader.GetAttribute("id", RelationshipsNamespace);
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(id))
                        result[name] = id;
                }
            }
            return result;
        }

        /// <summary>
        /// Идентификатор связи -> путь к листу в xl/_rels/workbook.xml.rels
        /// </summary>
        private static Dictionary<string, string> ReadRelationships(ZipArchive archive)
        {
            var result = new Dictionary<string, string>();
            var entry = archive.GetEntry("xl/_rels/workbook.xml.rels");
            if (entry == null)
                return result;
            using (var reader = XmlReader.Create(entry.Open()))
            {
                while (reader.Read())
                {
                    // Matched by local name only. Every relationship is stored, not just
                    // worksheets, and Read looks up only the ids of sheets.
                    if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "Relationship")
                        continue;
                    string id = reader.GetAttribute("Id");
                    string target = reader.GetAttribute("Target");
                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(target))
                        result[id] = target;
                }
            }
            return result;
        }

        /// <summary>
        /// Путь к листу в архиве: xl/worksheets/sheet1.xml или /xl/worksheets/sheet1.xml
        /// </summary>
        private static string GetEntryName(string target)
        {
            // Absolute targets are rooted at the package, relative ones at xl/. So
            // "/xl/worksheets/sheet2.xml" becomes "xl/worksheets/sheet2.xml" and
            // "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
            return target.StartsWith("/", System.StringComparison.Ordinal)
                ? target.TrimStart('/')
                : "xl/" + target;
        }

        /// <summary>
        /// Атрибут scale из тега pageSetup листа (0, если атрибута нет или значение некорректно)
        /// </summary>
        private static int ReadSheetScale(ZipArchiveEntry entry)
        {
            using (var reader = XmlReader.Create(entry.Open()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element
                        || reader.LocalName != "pageSetup"
                        || reader.NamespaceURI != MainNamespace)
                        continue;
                    // Only the first pageSetup is used. A missing attribute gives null and a
                    // non-integer such as 85.5 fails to parse, and both yield 0.
                    string scale = reader.GetAttribute("scale");
                    return int.TryParse(scale, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                        ? value
                        : 0;
                }
            }
            // A sheet with no pageSetup element yields 0.
            return 0;
        }
    }
}
