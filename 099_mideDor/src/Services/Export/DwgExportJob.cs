/*
 * Exports each sheet to its own DWG file, using DWGExportOptions from a named setup in the
 * document when the configured name matches one, and default options otherwise. Batch export is
 * switched off, so the base Run always goes through ExportSheet per sheet. Every folder written to
 * is remembered, so that ActionAfter can delete .pcp files there when the configuration asks for
 * it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Services.Impl.Common;
using mideDor.UI.ViewModels;

namespace mideDor.Services.Export
{
	/// <summary>
	/// Задание для DWG
	/// </summary>
	public class DwgExportJob : AbstractPrintJob
	{
		/// <summary>
		/// Receives the folder of every written DWG, one entry per exported sheet, so the same
		/// folder can appear several times.
		/// </summary>
		private readonly List<string> _exportPaths;
		private readonly DWGExportOptions _dwgOptions;

		public DwgExportJob(PrintTask task)
			: base(task, ".dwg", false)
		{
			_exportPaths = new List<string>();
			var setupName = task.GeneralSettings.CurrentConfiguration.DwgExportOptionsName;
			var predefined = BaseExportOptions.GetPredefinedSetupNames(Task.PrintDocument.Document);
			// The match ignores case, e.g. "Setup 1" finds "SETUP 1"; any name that matches no
			// predefined setup falls back to default options.
			if (predefined.Any(x => x.Equals(setupName, System.StringComparison.OrdinalIgnoreCase)))
			{
				_dwgOptions = DWGExportOptions.GetPredefinedOptions(Task.PrintDocument.Document, setupName);
			}
			else
			{
				_dwgOptions = new DWGExportOptions();
			}

			// ExportViewsAsExternalReferences true turns MergedViews off, and false turns it on.
			_dwgOptions.MergedViews = !task.GeneralSettings.CurrentConfiguration.DwgDefaultExportSettings.ExportViewsAsExternalReferences;

			// Format values other than the four listed keep the version the chosen setup or the
			// default options already carry.
			_dwgOptions.FileVersion = task.GeneralSettings.CurrentConfiguration.DwgDefaultExportSettings.FileFormat switch
			{
				DwgFileFormat.A2007 => ACADVersion.R2007,
				DwgFileFormat.A2010 => ACADVersion.R2010,
				DwgFileFormat.A2013 => ACADVersion.R2013,
				DwgFileFormat.A2018 => ACADVersion.R2018,

				// Формат, заданный самим набором
				_ => _dwgOptions.FileVersion
			};
		}

        /// <inheritdoc />
        protected override bool IsPackageExport => false;

        /// <inheritdoc />
        protected override void ExportSheet(SheetRowItem sheet, CancellationToken token)
        {
            // As in the DWF jobs, Index 2 and above are skipped.
            if (sheet.Index > 1)
                return;

            ICollection<ElementId> viewIdsToExport = new List<ElementId>() { sheet.Id };

            var isSaved = FileCreator.TryGetTargetFilename(sheet, this, out var targetFileName);

            if (isSaved)
            {
                var fileName = Path.GetFileNameWithoutExtension(targetFileName);
                var folder = Path.GetDirectoryName(targetFileName);
                // The folder is recorded before the export call, so it is scanned later even if
                // that call throws.
                _exportPaths.Add(folder);
                // Unlike the DWF jobs, this export passes the sheet's element id and runs without
                // a transaction.
                Task.PrintDocument.Document.Export(folder, fileName, viewIdsToExport, _dwgOptions);
            }
        }

        /// <inheritdoc />
        protected override void ExportSheets(IEnumerable<SheetRowItem> sheets, CancellationToken token)
        {
            // Не используется, т.к. пакетный экспорт не поддерживается
        }

        /// <inheritdoc />
        protected override void ActionAfter()
        {
            // DWG
            if (Task.GeneralSettings.CurrentConfiguration.DeletePcpFiles)
            {
                //clear temp files
                foreach (var exportPath in _exportPaths)
                {
                    // Only the top level of each folder is searched; a file that cannot be deleted
                    // is left and skipped, but an exception from GetFiles itself is not caught
                    // here.
                    foreach (var file in Directory.GetFiles(exportPath, "*.pcp", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
        }
    }
}
