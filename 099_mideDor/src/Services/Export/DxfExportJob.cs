/*
 * Exports each sheet to its own DXF file through Revit's Document.Export and, after the run, can
 * delete .pcp files from the output folders. The constructor picks the export options once: a
 * predefined setup of the document whose name matches the configured name, or new options whose
 * file version follows the configured default format. ExportSheet records each target folder, and
 * ActionAfter later scans those folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using mideDor.Enum;
using mideDor.Model;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Windows;

namespace mideDor.Services.Export
{
    /// <summary>
    /// Экспорт dxf файлов по листам
    /// <para>https://help.autodesk.com/view/RVT/2020/ENU/?guid=Revit_API_Revit_API_Developers_Guide_Application_Level_Classes_and_Functions_app_dwg_Exporting_html</para>
    /// </summary>
    public class DxfExportJob : AbstractPrintJob
    {
        /// <summary>
        /// Output folders in sheet order; a folder is added once per sheet exported to it, so
        /// ActionAfter may scan the same folder more than once.
        /// </summary>
        private readonly List<string> _exportPaths;
        private readonly DXFExportOptions _dxfOptions;

        protected override bool IsPackageExport => false;

        public DxfExportJob(PrintTask task)
            : base(task, ".dxf", false)
        {
            _exportPaths = new List<string>();

            string setupName = task.GeneralSettings.CurrentConfiguration.DwgExportOptionsName;
            var predefined = BaseExportOptions.GetPredefinedSetupNames(Task.PrintDocument.Document);
            // The name match ignores case, so a configured "setup 1" selects a predefined setup
            // saved as "Setup 1".
            if (predefined.Any(x => x.Equals(setupName, StringComparison.OrdinalIgnoreCase)))
            {
                _dxfOptions = DXFExportOptions.GetPredefinedOptions(Task.PrintDocument.Document, setupName);
            }
            else
            {
                // options when setting not found
                _dxfOptions = new DXFExportOptions();
                // Formats other than the four listed keep the FileVersion that a new
                // DXFExportOptions starts with.
                _dxfOptions.FileVersion = task.GeneralSettings.CurrentConfiguration.DwgDefaultExportSettings.FileFormat switch
                {
                    DwgFileFormat.A2007 => ACADVersion.R2007,
                    DwgFileFormat.A2010 => ACADVersion.R2010,
                    DwgFileFormat.A2013 => ACADVersion.R2013,
                    DwgFileFormat.A2018 => ACADVersion.R2018,
                    _ => _dxfOptions.FileVersion
                };
            }
        }

        /// <inheritdoc />
        protected override void ExportSheet(SheetRowItem sheet, CancellationToken token)
        {
            // skip duplicates
            if (sheet.Index > 1)
                return;

            // The export call takes a list of view ids; it holds only this sheet, so one call
            // writes one file.
            var views = new List<ElementId>
            {
                sheet.Id
            };

            if (!FileCreator.TryGetTargetFilename(sheet, this, out var resultDxfFilename))
                return;

            // Export takes the folder and the file name separately, so the target path is split
            // and the name passed without its extension.
            string singleName = Path.GetFileNameWithoutExtension(resultDxfFilename);
            string folder = Path.GetDirectoryName(resultDxfFilename);
            _exportPaths.Add(folder);
            Task.PrintDocument.Document.Export(folder, singleName, views, _dxfOptions);
        }

        /// <inheritdoc />
        protected override void ExportSheets(IEnumerable<SheetRowItem> sheets, CancellationToken token)
        {
            // Only the per-sheet ExportSheet is implemented; a batch call on this job throws.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        protected override void ActionAfter()
        {
            // delete PCP files
            if (Task.GeneralSettings.CurrentConfiguration.DeletePcpFiles)
            {
                foreach (var exportPath in _exportPaths)
                {
                    // Only the top level of each folder is searched, and every .pcp file found
                    // there is deleted, including ones this run did not write.
                    foreach (string file in Directory.GetFiles(exportPath, "*.pcp", SearchOption.TopDirectoryOnly))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
