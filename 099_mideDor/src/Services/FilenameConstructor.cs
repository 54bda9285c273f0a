/*
 * Builds output file names by expanding placeholder masks with Revit data. Text in angle brackets
 * reads a sheet parameter, text between hashes reads a title block parameter, and text between
 * asterisks reads a project parameter. Text between percent signs reads a system variable or an
 * environment variable. The passes run in sequence on the growing string. So a value inserted by
 * an earlier pass that holds later delimiters gets expanded again. The merged-file variant has no
 * hash pass and no parent-group variable.
 */
using Autodesk.Revit.DB;
using mideDor.Enum;
using mideDor.Model;
using mideDor.Services.Export;
using mideDor.Services.Impl.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace mideDor.Services
{
    /// <summary>
    /// Класс, который предназначен для построения имен файлов
    /// </summary>
    public class FilenameConstructor
    {
        /// <summary>
        /// Построения имени файла для отдельного листа
        /// </summary>
        /// <param name="view"></param>
        /// <param name="settings"></param>
        /// <param name="organizationConfiguration"></param>
        /// <returns></returns>
        public string NameByConstructor(SheetRowItem view, SettingsConfiguration settings, OrganizationConfiguration organizationConfiguration)
        {
            // An organization mask, when present, overrides the user's settings mask.
            var name = organizationConfiguration.HasFileNameMask
                ? organizationConfiguration.FileNameMask
                : settings.NameMask;
            var sheet = view.RevitView;
            // The lazy "(.*?)" takes the shortest span, so "<Number>_<Name>" yields two lookups,
            // "Number" and "Name", not one spanning both. Each whole match, brackets included, is
            // replaced by the returned value.
            name = Regex.Replace(name, "<(.*?)>",
                match => RevitReadService.GetSheetParameterValue(sheet, match.Groups[1].Value));
            name = Regex.Replace(name, "#(.*?)#",
                match => view.TitleBlock.GetParameterValue(match.Groups[1].Value));
            // The asterisks are escaped because a bare "*" is a regex quantifier. The project
            // parameter is looked up through the sheet.
            name = Regex.Replace(name, @"\*(.*?)\*",
                match => RevitReadService.GetProjectParameterValue(sheet, match.Groups[1].Value));
            // This runs last, so a percent-sign variable inside any parameter value inserted above
            // is also expanded. For example, "%DocName%" becomes the title of the sheet's
            // document.
            name = Regex.Replace(name, "%(.*?)%",
                match => ProcessVariable(match.Groups[1].Value, view.ParentGroup.Title, sheet.Document.Title));

            return name;
        }

        /// <summary>
        /// Построения имени для объединенного файла
        /// </summary>
        /// <param name="printTask"></param>
        /// <param name="sheets"></param>
        /// <returns></returns>
        public string MergedFileNameByConstructor(PrintTask printTask, List<ViewSheet> sheets)
        {
            var doc = printTask.PrintDocument.Document;
            // Same priority as for single sheets: the organization mask first, then the current
            // general configuration.
            string name = printTask.OrganizationConfiguration.HasMergedFileNameMask
                ? printTask.OrganizationConfiguration.MergedFileNameMask
                : printTask.GeneralSettings.CurrentConfiguration.MergeFileNameMask;

            // A null or empty mask gives null rather than an empty file name.
            if (string.IsNullOrEmpty(name))
                return null;
            // Sheet parameters come from the first sheet only. First() throws on an empty list,
            // but only when the mask holds an angle-bracket placeholder, because the lambda runs
            // once per match.
            name = Regex.Replace(name, "<(.*?)>",
                match => RevitReadService.GetSheetParameterValue(sheets.First(), match.Groups[1].Value));
            // The project parameter is read through the document, not through a sheet.
            name = Regex.Replace(name, @"\*(.*?)\*",
                match => RevitReadService.GetProjectParameterValue(doc, match.Groups[1].Value));
            // With no hash pass here, hash-delimited title block placeholders stay as literal text
            // in merged names.
            name = Regex.Replace(name, "%(.*?)%"
                , match => MergedFileProcessVariable(match.Groups[1].Value, doc.Title));

            return name;
        }

        /// <summary>
        /// Обработка системных переменных.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="group"></param>
        /// <param name="docName"></param>
        /// <returns></returns>
        private string ProcessVariable(string key, string group, string docName)
        {
            // TryParse is case-sensitive here, so "MM" gives the month and "mm" gives the minutes.
            // A numeric key such as "3" also parses; if it is not a defined member, it reaches the
            // default arm and throws. A name that is not recognised falls back to an environment
            // variable of that name, then to the key itself without its percent signs. For
            // example, "%Foo%" becomes "Foo" when no such variable exists.
            return System.Enum.TryParse<SystemVairable>(key, out var constructorKey)
                    ? constructorKey switch
                    {
                        SystemVairable.UserName => Environment.UserName,
                        SystemVairable.HH => DateTime.Now.ToString("HH"),
                        SystemVairable.MM => DateTime.Now.ToString("MM"),
                        SystemVairable.dd => DateTime.Now.ToString("dd"),
                        SystemVairable.mm => DateTime.Now.ToString("mm"),
                        SystemVairable.ss => DateTime.Now.ToString("ss"),
                        SystemVairable.yyyy => DateTime.Now.ToString("yyyy"),
                        SystemVairable.ParentGroup => group,
                        SystemVairable.DocName => docName,
                        _ => throw new ArgumentOutOfRangeException()
                    }
                    : Environment.GetEnvironmentVariable(key)
                      ?? key;
        }

        /// <summary>
        /// Обработка системных переменных у объединенного файла.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="docName"></param>
        /// <returns></returns>
        private string MergedFileProcessVariable(string key, string docName)
        {
            // Mirrors ProcessVariable, but takes no group argument and parses against
            // MergedFileSystemVairable.
            return System.Enum.TryParse<MergedFileSystemVairable>(key, out var constructorKey)
                ? constructorKey switch
                {
                    MergedFileSystemVairable.UserName => Environment.UserName,
                    MergedFileSystemVairable.HH => DateTime.Now.ToString("HH"),
                    MergedFileSystemVairable.MM => DateTime.Now.ToString("MM"),
                    MergedFileSystemVairable.dd => DateTime.Now.ToString("dd"),
                    MergedFileSystemVairable.mm => DateTime.Now.ToString("mm"),
                    MergedFileSystemVairable.ss => DateTime.Now.ToString("ss"),
                    MergedFileSystemVairable.yyyy => DateTime.Now.ToString("yyyy"),
                    MergedFileSystemVairable.DocName => docName,
                    _ => throw new ArgumentOutOfRangeException()
                }
                : Environment.GetEnvironmentVariable(key)
                  ?? key;
        }
    }


}
