namespace mideDor.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Model of pdf file
    /// </summary>
    public class PdfFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFile"/> class.
        /// </summary>
        /// <param name="sheet">Source revit sheet</param>
        /// <param name="file">PDF file with full typh</param>
        /// <param name="documentTitle">Source document title</param>
        /// <param name="pathGroups">Browser levels</param>
        public PdfFile(SheetRowItem sheet, string file, string documentTitle, List<string> pathGroups)
        {
            // Sheet-based files carry the source sheet and bookmark title; the path-only
            // constructor leaves them null.
            SourceViewSheet = sheet.RevitView;
            BookmarkTitle = sheet.Title;
            File = file;
            DocumentTitle = documentTitle;
            PathGroups = pathGroups;
            Path = System.IO.Path.GetDirectoryName(file);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFile"/> class.
        /// </summary>
        /// <param name="file">PDF file path</param>
        public PdfFile(string file)
        {
            File = file;
            PathGroups = new List<string>();
            Path = System.IO.Path.GetDirectoryName(file);
        }

        /// <summary>
        /// Source revit sheet
        /// </summary>
        public ViewSheet SourceViewSheet { get; }

        /// <summary>
        /// PDF bookmark node title
        /// </summary>
        public string BookmarkTitle { get; }

        /// <summary>
        /// PDF file with full typh
        /// </summary>
        public string File { get; }

        /// <summary>
        /// Path (folder of the <see cref="File"/>)
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Source document title
        /// </summary>
        public string DocumentTitle { get; }

        /// <summary>
        /// List of groups
        /// </summary>
        public List<string> PathGroups { get; }

        /// <summary>
        /// Get tree of the path
        /// </summary>
        /// <param name="exportPath">Export path</param>
        /// <returns>
        /// Sequence of the path string
        /// </returns>
        public IEnumerable<string> GetPathTree(string exportPath)
        {
            // A single trailing backslash is removed so the loop end test can compare equal
            // directory strings.
            if (exportPath.EndsWith("\\"))
                exportPath = exportPath.Substring(0, exportPath.Length - 1);
            // Comparison is a case-sensitive string prefix test, so a differently cased or
            // unnormalized export path throws.
            if (!Path.StartsWith(exportPath))
            {
                throw new ArgumentOutOfRangeException("Path", $@"Path ""{Path}"" must starts with ""{exportPath}""");
            }

            // Yields from the file's folder upward, excluding exportPath itself: folder C:\Out\A\B
            // with export C:\Out yields C:\Out\A\B then C:\Out\A. An equal folder yields nothing.
            var dir = Path;
            while (dir != exportPath)
            {
                yield return dir;
                dir = Directory
                    .GetParent(dir)
                    .FullName;
            }
        }
    }
}
