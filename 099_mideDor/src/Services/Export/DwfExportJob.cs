/*
 * Exports Revit sheets to DWF using options copied from the current configuration's DWF settings.
 * The constructor fills the options and derives IsPackageExport from MergedViews, which decides
 * the path the base Run takes: when it is true, ExportSheets is called once with every sheet to
 * build one file; otherwise FileCreator is initialised and ExportSheet is called per sheet. Each
 * Revit export runs inside a transaction that is rolled back afterwards.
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
	/// Задание для DWF
	/// </summary>
	public class DwfExportJob : AbstractPrintJob
    {
        private readonly DWFExportOptions _dwfOptions;

        public DwfExportJob(PrintTask task)
            : base(task, ".dwf", false)
        {
            // Заполняем параметры
            _dwfOptions = new DWFExportOptions();

            // FillSettings has to run before the next line, because IsPackageExport is read from
            // the MergedViews value it sets.
            FillSettings();

            IsPackageExport = _dwfOptions.MergedViews;
        }

        /// <inheritdoc />
        protected override bool IsPackageExport { get; }

        /// <inheritdoc />
        protected override void ExportSheet(SheetRowItem sheet, CancellationToken token)
        {
            // Entries with Index 2 or higher return without writing anything, so only Index 1 or
            // lower reaches the export.
            if (sheet.Index > 1)
                return;

            var viewSet = new ViewSet();
            viewSet.Insert(sheet.RevitView);
            
            // When FileCreator gives no target name, isSaved is false and this sheet produces no
            // file.
            var isSaved = FileCreator.TryGetTargetFilename(sheet, this, out var targetFileName);

            if (isSaved)
            {
                // The target path is split because Document.Export takes the folder and the bare
                // file name as separate arguments.
                var fileName = Path.GetFileNameWithoutExtension(targetFileName);
                var folder = Path.GetDirectoryName(targetFileName);

                // Rolling back after the export discards any model changes made during it; the
                // written file itself is outside the transaction.
                using (var trans = new Transaction(Task.PrintDocument.Document, Language.GetItem("h84")))
                {
                    trans.Start();
                    Task.PrintDocument.Document.Export(folder, fileName, viewSet, _dwfOptions);
                    trans.RollBack();
                }
            }
        }

        /// <inheritdoc />
        protected override void ExportSheets(IEnumerable<SheetRowItem> sheets, CancellationToken token)
        {
            var folder = FileCreator.GetTargetPath(null, this);
            var viewSet = new ViewSet();
            foreach (var sheet in sheets)
            {
                viewSet.Insert(sheet.RevitView);
            }

            using (var trans = new Transaction(Task.PrintDocument.Document, Language.GetItem("h84")))
            {
                trans.Start();
                // The merged name is built from the views of all Task.Sheets, which is the same
                // list Run passes in as sheets.
                Task.PrintDocument.Document.Export(
                    folder,
                    new FilenameConstructor().MergedFileNameByConstructor(
                        Task,
                        Task.Sheets.Select(s => s.RevitView).ToList()),
                    viewSet,
                    _dwfOptions);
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
            var dwfSettings = Task.GeneralSettings.CurrentConfiguration.DwfExportSettings;
            _dwfOptions.MergedViews = dwfSettings.MergedViews;
            _dwfOptions.ExportObjectData = dwfSettings.ExportObjectData;
            _dwfOptions.ExportTexture = dwfSettings.ExportTexture;
            _dwfOptions.ExportingAreas = dwfSettings.ExportingAreas;
            // UseStandardFormat true maps to lossless images and false to lossy.
            _dwfOptions.ImageFormat = dwfSettings.UseStandardFormat
                ? DWFImageFormat.Lossless
                : DWFImageFormat.Lossy;
            // Any quality value other than Low, Medium or High throws ArgumentOutOfRangeException,
            // which escapes the constructor.
            _dwfOptions.ImageQuality = dwfSettings.ImageQuality switch
            {
                DwfImageQuality.Low => DWFImageQuality.Low,
                DwfImageQuality.High => DWFImageQuality.High,
                DwfImageQuality.Medium => DWFImageQuality.Medium,
                _ => throw new ArgumentOutOfRangeException()
            };

            _dwfOptions.StopOnError = dwfSettings.StopOnError;
        }
    }
}
