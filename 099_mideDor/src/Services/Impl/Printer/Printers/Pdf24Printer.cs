/*
 * Configures PDF24 through its HKCU branch SOFTWARE\PDF24\Services\PDF. SetInitialSettings
 * requires the install branch and creates the settings branch if it is absent. It snapshots the
 * branch's values on the first call and writes the auto-save values; SetFolder then writes the
 * target folder on each call. RestoreSettings uses the state kept by the first initialization: it
 * deletes a branch the plugin created, or writes the snapshot back and removes values added since.
 * Nothing is restored unless SetInitialSettings has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ModPlusAPI;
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
    public class Pdf24Printer : AbstractPrinter
    {
        private const string BaseRegistryPathAfterInstall = @"SOFTWARE\PDF24";
        private const string BaseRegistryPath = @"SOFTWARE\PDF24\Services\PDF";
        /// <summary>
        /// Set at the end of SetInitialSettings; it limits the snapshot and the creation flag to
        /// the first call and enables RestoreSettings.
        /// </summary>
        private bool _initialized;
        private bool _registryPathCreatedByPlugin;
        private List<RegistryValue> _registryValuesToRestore;

        public Pdf24Printer(WindowsRegistryManager registryManager) => RegistryManager = registryManager;

        private WindowsRegistryManager RegistryManager { get; }

        /// <summary>
        /// Rebuilt on each read and written in this order by SetInitialSettings.
        /// </summary>
        private List<RegistryValue> MainRegistryValues => new List<RegistryValue>
        {
            // Все выходные файлы задания должны получать имя <имя листа>.pdf,
            // чтобы результаты всех листов печати не затирали друг друга
            new RegistryValue(BaseRegistryPath, "AutoSaveOpenDir", 0, RegistryValueKind.DWord),
            new RegistryValue(BaseRegistryPath, "AutoSaveOverwriteFile", 1, RegistryValueKind.DWord),
            new RegistryValue(BaseRegistryPath, "AutoSaveShowProgress", 0, RegistryValueKind.DWord),
            new RegistryValue(BaseRegistryPath, "LoadInCreatorIfOpen", 0, RegistryValueKind.DWord),
            
            new RegistryValue(BaseRegistryPath, "AutoSaveFilename", "$fileName", RegistryValueKind.String),
            new RegistryValue(BaseRegistryPath, "Handler", "autoSave", RegistryValueKind.String)
        };

        public override string Name => "PDF24";
        
        public override void SetInitialSettings()
        {
            if (!RegistryManager.IsPathExists(BaseRegistryPathAfterInstall))
            {
                // A missing install branch stops setup before anything is created or written; the
                // message comes from the localized err3 text with the printer name.
                throw new ApplicationException(string.Format(Language.GetItem("err3"), Name));
            }

            if (!RegistryManager.IsPathExists(BaseRegistryPath))
            {
                // Путь к ветке настроек службы PDF создаётся самой PDF24; если он отсутствует,
                // плагин создаёт его и удалит свой ключ при RestoreSettings
                PrintCommand.Logger?.Info(
                    $"[{Name}] Ветка настроек HKCU\\{BaseRegistryPath} отсутствует и будет создана плагином",
                    nameof(SetInitialSettings));
                RegistryManager.CreateCurrentUserKey(BaseRegistryPath);
                // Only the first call can set this flag, so a branch created on a later call
                // leaves the flag unchanged.
                if (!_initialized)
                    _registryPathCreatedByPlugin = true;
            }
            
            if (!_initialized)
            {
                // Read only after the branch has been ensured to exist.
                _registryValuesToRestore = RegistryManager.GetCurrentUserValues(BaseRegistryPath).ToList();
            }

            foreach (var registryValue in MainRegistryValues)
            {
                WriteRegistryValue(RegistryManager, registryValue, "базовая настройка");
            }

            _initialized = true;
        }
        public override void SetOrientation(OrientationType type)
        {
        }
        /// <summary>
        /// Only folderPath is written; the file name comes from the AutoSaveFilename template set
        /// during initialization.
        /// </summary>
        public override void SetFolder(string folderPath, string filePath)
        {
            var autoSaveDirValue = new RegistryValue(
                BaseRegistryPath,
                "AutoSaveDir",
                folderPath,
                RegistryValueKind.String);
            WriteRegistryValue(RegistryManager, autoSaveDirValue, "папка сохранения");
        }

        public override string GetDiagnosticInfo()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine(RegistryPathState(
                RegistryManager, BaseRegistryPathAfterInstall, "Корневая ветка установки"));
            builder.AppendLine(RegistryPathState(
                RegistryManager, BaseRegistryPath, "Ветка настроек службы PDF"));
            // Reports the creation flag, so the log shows which path RestoreSettings will take.
            builder.AppendLine($"  Ветка настроек создана плагином: {_registryPathCreatedByPlugin}");
            // Все значения ветки, а не только заранее известные: PDF24 могла создать
            // в ветке другие параметры, которыми плагин не управляет
            builder.AppendLine(RegistryValues(RegistryManager, BaseRegistryPath));
            return builder.ToString().TrimEnd();
        }

        public override void RestoreSettings()
        {
            if (!_initialized) return;
            if (_registryPathCreatedByPlugin)
            {
                // Deleting the key removes every value in it, including any values PDF24 wrote in
                // the meantime.
                RegistryManager.RemoveCurrentUserKey(BaseRegistryPath);
            }
            else if (_registryValuesToRestore != null)
            {
                // Writes back the snapshot values; values that were not in the snapshot are
                // removed.
                RegistryManager.SetCurrentUserValues(BaseRegistryPath, _registryValuesToRestore);
                // Opened writable; if the branch is gone, the key is null and nothing is deleted.
                // Names are compared ignoring case: with a snapshot of Handler and AutoSaveDir, a
                // key now holding handler, AutoSaveDir and AutoSaveFilename loses only
                // AutoSaveFilename.
                using (var key = Registry.CurrentUser.OpenSubKey(BaseRegistryPath, true))
                {
                    if (key != null)
                    {
                        foreach (var name in key.GetValueNames()
                                     .Except(_registryValuesToRestore.Select(v => v.Property), StringComparer.OrdinalIgnoreCase))
                            key.DeleteValue(name, false);
                    }
                }
            }
        }

        public override List<Action<PrintTask, SheetRowItem>> PreActions =>
            new List<Action<PrintTask, SheetRowItem>>();

        /// <summary>
        /// Same steps as Bullzip but without the Bullzip watermark removal; a new list is built on
        /// every read.
        /// </summary>
        public override List<Action<PrintTask, SheetRowItem>> PostActions =>
            new List<Action<PrintTask, SheetRowItem>>
            {
                PdfPostActions.DecolourizationWithExcludes,
                PdfPostActions.Rotate90Landscape,
                PdfPostActions.CropByTitleBlock,
                PdfPostActions.AddWatermark
            };
    }
}
