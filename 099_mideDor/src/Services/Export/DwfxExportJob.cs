/*
 * Exports Revit sheets to DWFx, driven by the same DwfExportSettings block that the DWF job reads.
 * The options are filled in the constructor, and their MergedViews value becomes IsPackageExport,
 * so the base Run either calls ExportSheets once for a single combined file or calls ExportSheet
 * for each sheet after FileCreator is initialised. Every export call is wrapped in a transaction
 * that is rolled back once the file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ModPlusAPI;
using Autodesk.Revit.DB;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Services.Impl.Common;

namespace mideDor.Services.Export
{
	/// <summary>
	/// Задание для DWFx
	/// </summary>
	public class DwfxExportJob : AbstractPrintJob
    {
        private readonly DWFXExportOptions _dwfxOptions;

        public DwfxExportJob(PrintTask task)
            : base(task, ".dwfx", false)
        {
            // Заполняем параметры
            _dwfxOptions = new DWFXExportOptions();

            // Must precede the next assignment, since IsPackageExport copies the MergedViews flag
            // that FillSettings sets.
            FillSettings();

            IsPackageExport = _dwfxOptions.MergedViews;
        }

        /// <inheritdoc />
        protected override bool IsPackageExport { get; }

        /// <inheritdoc />
        protected override void ExportSheet(SheetRowItem sheet, CancellationToken token)
        {
            // Index 2 and above are skipped, so for a given entry only Index 1 or lower is
            // exported.
            if (sheet.Index > 1)
                return;

            var viewSet = new ViewSet();
            viewSet.Insert(sheet.RevitView);

            // A false result means FileCreator supplied no file name, and the sheet is passed over
            // without writing.
            var isSaved = FileCreator.TryGetTargetFilename(sheet, this, out var targetFileName);
            if (isSaved)
            {
                var fileName = Path.GetFileNameWithoutExtension(targetFileName);
                var folder = Path.GetDirectoryName(targetFileName);

                // The rollback undoes model changes made while exporting; the DWFx file on disk is
                // not part of the transaction.
                using (var trans = new Transaction(Task.PrintDocument.Document, Language.GetItem("h85")))
                {
                    trans.Start();
                    Task.PrintDocument.Document.Export(folder, fileName, viewSet, _dwfxOptions);
                    trans.RollBack();
                }
            }
        }

        /// <inheritdoc />
        protected override void ExportSheets(IEnumerable<SheetRowItem> sheets, CancellationToken token)
        {
            // A null sheet is passed because one folder holds the single merged file.
            var folder = FileCreator.GetTargetPath(null, this);
            var viewSet = new ViewSet();
            foreach (var sheet in sheets)
            {
                viewSet.Insert(sheet.RevitView);
            }

            using (var trans = new Transaction(Task.PrintDocument.Document, Language.GetItem("h85")))
            {
                trans.Start();
                Task.PrintDocument.Document.Export(
                    folder,
                    new FilenameConstructor().MergedFileNameByConstructor(
                        Task,
                        Task.Sheets.Select(s => s.RevitView).ToList()),
                    viewSet,
                    _dwfxOptions);
                trans.RollBack();
            }
        }

        /// <inheritdoc />
        protected override void ActionAfter()
        {
            // Empty
        }

        private void FillSettings()
        {
            // DWFx options are filled from DwfExportSettings, so both formats follow one settings
            // block.
            var dwfxSettings = Task.GeneralSettings.CurrentConfiguration.DwfExportSettings;
            _dwfxOptions.MergedViews = dwfxSettings.MergedViews;
            _dwfxOptions.ExportObjectData = dwfxSettings.ExportObjectData;
            _dwfxOptions.ExportTexture = dwfxSettings.ExportTexture;
            _dwfxOptions.ExportingAreas = dwfxSettings.ExportingAreas;
            // True selects lossless image compression, false selects lossy.
            _dwfxOptions.ImageFormat = dwfxSettings.UseStandardFormat
                ? DWFImageFormat.Lossless
                : DWFImageFormat.Lossy;
            // Values outside Low, Medium and High throw ArgumentOutOfRangeException out of the
            // constructor.
            _dwfxOptions.ImageQuality = dwfxSettings.ImageQuality switch
            {
                DwfImageQuality.Low => DWFImageQuality.Low,
                DwfImageQuality.High => DWFImageQuality.High,
                DwfImageQuality.Medium => DWFImageQuality.Medium,
                _ => throw new ArgumentOutOfRangeException()
            };

            _dwfxOptions.StopOnError = dwfxSettings.StopOnError;
        }
    }
}
