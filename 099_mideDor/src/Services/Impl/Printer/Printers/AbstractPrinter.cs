/*
 * Base for the virtual PDF printers. Each subclass supplies its name, its setup steps (initial
 * settings, orientation, output folder, restore) and its lists of actions that take a print task
 * and a sheet row. The base holds one PdfPostActions instance for those lists and a helper that
 * writes a registry value and logs the outcome.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using mideDor.Abstractions;
using mideDor.Commands;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Model.Printer;
using mideDor.Services.Export;
using mideDor.Services.Impl.Common;

namespace mideDor.Services.Impl.Printer.Printers
{
    public abstract class AbstractPrinter : IVirtualPrinter
    {
        /// <summary>
        /// Created once per printer object and used by the subclasses' PostActions lists.
        /// </summary>
        protected readonly PdfPostActions PdfPostActions = new PdfPostActions();
        
        public abstract string Name { get; }
        public abstract void SetInitialSettings();
        public abstract void SetOrientation(OrientationType type);
        public abstract void SetFolder(string folderPath, string filePath);
        
        /// <summary>
        /// Диагностическая информация об утилите перед печатью (файлы, настройки, состояние реестра).
        /// Возвращает <c>null</c>, если утилита не хранит настроек для чтения.
        /// </summary>
        public virtual string GetDiagnosticInfo() => null;
        public abstract void RestoreSettings();
        public abstract List<Action<PrintTask, SheetRowItem>> PreActions { get; }
        public abstract List<Action<PrintTask, SheetRowItem>> PostActions { get; }
        
        /// <summary>
        /// Writes one value under HKCU and logs the address, property, value and outcome: Info when
        /// SetCurrentUserValue returns true, Warn when it returns false; a false result raises no
        /// exception.
        /// </summary>
        protected void WriteRegistryValue(
            WindowsRegistryManager registryManager,
            RegistryValue registryValue,
            string description)
        {
            var result = registryManager.SetCurrentUserValue(registryValue);
            var message = $"[{Name}] Запись в реестр ({description}): "
                          + $"HKCU\\{registryValue.Address} -> {registryValue.Property} = \"{registryValue.Value}\". "
                          + $"Результат: {result}";
            if (result)
                PrintCommand.Logger?.Info(message, nameof(WriteRegistryValue));
            else
                PrintCommand.Logger?.Warn(message, nameof(WriteRegistryValue));
        }
    }
}
