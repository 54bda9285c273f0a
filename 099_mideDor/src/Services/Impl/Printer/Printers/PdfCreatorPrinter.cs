/*
 * Configures PDFCreator through its default conversion profile under HKCU
 * Software\pdfforge\PDFCreator\Settings\ConversionProfiles\0. Each SetInitialSettings call first
 * checks that the program is installed. When the profile branch is missing, it prints a sample
 * document to PDFCreator and closes the matching PDFCreator window. On the first call it snapshots
 * whichever of the five main settings already exist, and every call writes all five.
 * SetOrientation and SetFolder overwrite single values, and RestoreSettings writes the snapshot
 * back.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Model.Printer;
using mideDor.Services.Export;
using mideDor.Services.Impl.Common;
using mideDor.Services.Impl.Windows;
using mideDor.Services.Logging;

using static mideDor.Services.Logging.PrinterDiagnostics;

namespace mideDor.Services.Impl.Printer.Printers
{
    public class PdfCreatorPrinter : AbstractPrinter
    {
        private const string BaseRegistryPathAfterInstall = @"Software\pdfforge";
        private const string BaseRegistryPath = @"Software\pdfforge\PDFCreator\Settings\ConversionProfiles\0";
        /// <summary>
        /// Upper bound for polling the PDFCreator window; at 100 ms per step, this allows up to 600
        /// checks.
        /// </summary>
        private const int WindowTimeOutMs = 60000;
        private bool _initialized;
        /// <summary>
        /// Keeps only the values that existed at the first initialization, so RestoreSettings
        /// rewrites those and leaves previously absent values as the plugin wrote them.
        /// </summary>
        private List<RegistryValue> _registryValuesToRestore;

        public PdfCreatorPrinter(WindowsRegistryManager registryManager) => RegistryManager = registryManager;

        private WindowsRegistryManager RegistryManager { get; }

        /// <summary>
        /// Five values spread over the profile key and its AutoSave and OpenViewer subkeys;
        /// SetFolder later overwrites the TargetDirectory value set here with an actual folder.
        /// </summary>
        private List<RegistryValue> MainRegistryValues => new List<RegistryValue>
        {
            new RegistryValue(
                $@"{BaseRegistryPath}\AutoSave",
                "Enabled",
                "True",
                RegistryValueKind.String),

            new RegistryValue(
                BaseRegistryPath,
                "FileNameTemplate",
                "<InputFilename>",
                RegistryValueKind.String),

            new RegistryValue(
                $@"{BaseRegistryPath}\OpenViewer",
                "Enabled",
                "False",
                RegistryValueKind.String),

            new RegistryValue(
                $@"{BaseRegistryPath}\OpenViewer",
                "OpenWithPdfArchitect",
                "False",
                RegistryValueKind.String),

            new RegistryValue(
                BaseRegistryPath,
                "TargetDirectory",
                "<InputFilePath>",
                RegistryValueKind.String)
        };

        public override string Name => "PDFCreator";
        public override void SetInitialSettings()
        {
            // Runs on every call, so a missing install throws UserException even after a
            // successful first initialization.
            CreateDefaultSettings();

            if (!_initialized)
            {
                _registryValuesToRestore = new List<RegistryValue>();
                foreach (var registryValue in MainRegistryValues)
                {
                    var currentValue = RegistryManager.GetCurrentUserValue(registryValue.Address, registryValue.Property);
                    // A null result means the value did not exist, so it is not recorded.
                    if (currentValue != null)
                        _registryValuesToRestore.Add(currentValue);
                }
            }

            foreach (var registryValue in MainRegistryValues)
            {
                WriteRegistryValue(RegistryManager, registryValue, "базовая настройка");
            }

            _initialized = true;
        }
        public override void SetOrientation(OrientationType type)
        {
            // An undefined OrientationType throws in GetOrientationRegistryValue before anything
            // is written.
            var orientationValue = GetOrientationRegistryValue(type);
            WriteRegistryValue(RegistryManager, orientationValue, "ориентация листа");
        }
        public override void SetFolder(string folderPath, string filePath)
        {
            var folderValue = GetFolderRegistryValue(folderPath);
            WriteRegistryValue(RegistryManager, folderValue , "папка сохранения");
        }
        public override string GetDiagnosticInfo()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine(RegistryPathState(
                RegistryManager, BaseRegistryPathAfterInstall, "Корневая ветка установки"));
            builder.AppendLine(RegistryPathState(
                RegistryManager, BaseRegistryPath, "Ветка профиля конвертации"));
            // Dumps the profile key and the three subkeys that the plugin writes to.
            foreach (var path in new[]
                     {
                         BaseRegistryPath,
                         $@"{BaseRegistryPath}\AutoSave",
                         $@"{BaseRegistryPath}\OpenViewer",
                         $@"{BaseRegistryPath}\PdfSettings"
                     })
            {
                builder.AppendLine(RegistryValues(RegistryManager, path));
            }

            return builder.ToString().TrimEnd();
        }

        public override void RestoreSettings()
        {
            // Without a first initialization there is no snapshot, so nothing is written.
            if (!_initialized) return;

            // PageOrientation under PdfSettings is not part of the snapshot, so it keeps the last
            // orientation written.
            foreach (var registryValue in _registryValuesToRestore)
            {
                RegistryManager.SetCurrentUserValue(registryValue);
            }
        }

        public override List<Action<PrintTask, SheetRowItem>> PreActions =>
            new List<Action<PrintTask, SheetRowItem>>();

        public override List<Action<PrintTask, SheetRowItem>> PostActions =>
            new List<Action<PrintTask, SheetRowItem>>
            {
                PdfPostActions.DecolourizationWithExcludes,
                PdfPostActions.CropByTitleBlock,
                PdfPostActions.AddWatermark
            };

        private void CreateDefaultSettings()
        {
            if (!RegistryManager.IsPathExists(BaseRegistryPathAfterInstall))
            {
                throw new UserException(string.Format(Language.GetItem("err3"), Name), true, false);
            }

            // An existing profile branch means no sample print and no window handling.
            if (RegistryManager.IsPathExists(BaseRegistryPath))
                return;
            // Seconds since the Unix epoch as invariant text; for example, 1700000000.25 gives My
            // Documents\1700000000.25.pdf, a name that changes between calls.
            var seconds =
                DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds.ToString(CultureInfo.InvariantCulture);
            var myDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var fileName = Path.Combine(myDocumentsFolder, seconds + ".pdf");
            var sampleDocument = new System.Drawing.Printing.PrintDocument
            {
                PrinterSettings = new PrinterSettings { PrinterName = Name, PrintFileName = fileName }
            };
            
            // Sends the document to the printer named PDFCreator, with the file name set in
            // PrintFileName.
            sampleDocument.Print();

            // Polls every 100 ms; if no matching window shows up within WindowTimeOutMs, the wait
            // ends without closing anything.
            for (var waitedMs = 0; waitedMs < WindowTimeOutMs; waitedMs += 100)
            {
                // Matches a top-level window whose title contains PDFCreator in any case but not
                // the text Microsoft (checked case-sensitively); for example, "PDFCreator"
                // matches, while a title containing "Microsoft" is skipped.
                var windowHandle = TopLevelWindowUtils.FindWindow(wh =>
                    wh.GetWindowText().IndexOf(Name, StringComparison.OrdinalIgnoreCase) >= 0 &&
                    !wh.GetWindowText().Contains("Microsoft"));
                if (!windowHandle.IsValid)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    const uint wmClose = 0x10;
                    // 0x10 is WM_CLOSE; SendMessage waits until the window has handled it, and the
                    // loop ends after the first match.
                    NativeMethods.SendMessage(windowHandle.RawPtr, wmClose, IntPtr.Zero, IntPtr.Zero);
                    break;
                }
            }
        }
        
        private RegistryValue GetOrientationRegistryValue(OrientationType type)
        {
            switch (type)
            {
                case OrientationType.Portrait:
                    return new RegistryValue(
                        $"{BaseRegistryPath}\\PdfSettings",
                        "PageOrientation",
                        "Portrait",
                        RegistryValueKind.String);
                case OrientationType.Landscape:
                    return new RegistryValue(
                        $"{BaseRegistryPath}\\PdfSettings",
                        "PageOrientation", 
                        "Landscape",
                        RegistryValueKind.String);
                default:
                    // Any value other than Portrait or Landscape is rejected.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        
        /// <summary>
        /// Every backslash is doubled before writing; for example, C:\Out\Sheets becomes
        /// C:\\Out\\Sheets.
        /// </summary>
        private RegistryValue GetFolderRegistryValue(string path)
        {
            // https://github.com/pdfforge/PDFCreator/issues/4079
            return new RegistryValue(
                $@"{BaseRegistryPath}",
                "TargetDirectory",
                path.Replace(@"\", @"\\"),
                RegistryValueKind.String);
        }
    }
}
