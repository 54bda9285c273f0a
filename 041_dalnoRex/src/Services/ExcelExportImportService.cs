/*
 * Moves parameter lists between the plugin's parameter models and xlsx sheets in both directions.
 * Each export asks for a save path, builds a sheet whose first row is a header and whose following
 * rows hold one parameter each in a fixed column order, saves it, then may open the file or its
 * folder depending on common settings. Each import reads a sheet, skips its first row, and
 * rebuilds models from those same column indices, logging row problems to the ResultService
 * instead of stopping. The edit-actions import creates nothing: it finds each given parameter's
 * row and passes each line of its actions cell to the EditActionsContext. Export and import share
 * column positions, so a change on one side needs the same change on the other.
 */
namespace dalnoRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Abstractions;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Models;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.Models.Excel;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using Models;
    using Models.EditActions;
    using Models.ParameterModels;
    using Models.ParameterModels.Create;
    using Models.ParameterModels.Edit;
    using PartContexts;

    /// <summary>
    /// Import/Export from/to Excel
    /// </summary>
    public class ExcelExportImportService
    {
        /// <summary>
        /// Разделитель категорий при использовании сервиса
        /// </summary>
        private const char CategoryDelimiter = ',';

        /// <summary>
        /// Sheet name for every export, read once in the constructor.
        /// </summary>
        private readonly string _exportSheetName;
        /// <summary>
        /// Builds shared and custom parameter models during the create imports.
        /// </summary>
        private readonly ParameterFactory _parameterFactory;
        /// <summary>
        /// Interprets action text during the edit import; when null, ImportEditParameterActions
        /// returns without doing anything.
        /// </summary>
        private readonly EditActionsContext _editActionsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelExportImportService"/> class.
        /// </summary>
        /// <param name="parameterFactory">Фабрика параметров</param>
        /// <param name="editActionsContext">EditActionsContext</param>
        public ExcelExportImportService(
            ParameterFactory parameterFactory,
            EditActionsContext editActionsContext)
        {
            _exportSheetName = Language.GetPluginLocalName(ModPlusConnector.Instance);
            _parameterFactory = parameterFactory;
            _editActionsContext = editActionsContext;
        }

        #region Project parameters

        /// <summary>
        /// Export list of <see cref="CreateProjectParameter"/>
        /// </summary>
        /// <param name="parameters">Collection of <see cref="CreateProjectParameter"/></param>
        public void ExportCreateProjectParameters(IEnumerable<CreateProjectParameter> parameters)
        {
            // Each export stops silently when the dialog is cancelled, because GetSavePath returns
            // an empty string in that case.
            var path = GetSavePath(Language.GetItem("t56"));
            if (string.IsNullOrEmpty(path))
                return;

            // Row 0 is the header row. The import loops start at index 1 to step over it, and each
            // data row below must keep the same 11-column order.
            var excelSheetData = new ExcelSheetData(_exportSheetName)
            {
                {
                    new List<string>
                    {
                        // Column indices 0 to 10: type, GUID, name, shared group, data type,
                        // parameter group, instance or type, vary between groups, default value,
                        // categories, description. ImportCreateProjectParameters reads cells by
                        // these indices.
                        Language.GetCommonItem("type"), "GUID", Language.GetItem("t51"), Language.GetItem("t30"),
                        Language.GetItem("t31"), Language.GetItem("t32"), Language.GetItem("t52"),
                        Language.GetItem("t53"), Language.GetItem("t54"), Language.GetItem("t55"),
                        Language.GetItem("t171")
                    }
                }
            };

            foreach (var parameter in parameters)
            {
                // The shared-file group name is written only for shared parameters, and the data
                // type only for custom ones. On import, shared parameters take their data from the
                // file definition.
                excelSheetData.Add(
                    ToAdjustCellDatas(
                        new List<string>(11)
                        {
                            parameter.CreationType,
                            parameter.IsShared ? parameter.ExternalDefinition.GUID.ToString() : string.Empty,
                            parameter.Name,
                            parameter.IsShared ? parameter.SpfGroupName : string.Empty,
                            parameter.IsShared ? string.Empty : parameter.DataType?.DisplayName ?? string.Empty,
                            parameter.Group?.DisplayName ?? string.Empty,
                            parameter.IsCreateForInstanceIndex == 1
                                ? Language.GetCommonItem("instance")
                                : Language.GetCommonItem("type"),
                            parameter.AllowVaryBetweenGroupsIndex.ToString(),
                            parameter.DefaultValue,
                            string.Join(", ", parameter.Categories.Select(i => i.DisplayName)),
                            parameter.Description
                        }));
            }

            // Export order matters: the value for every open-after-save choice is settled before
            // the file is written.
            Export(path, excelSheetData);
        }

        /// <summary>
        /// Import <see cref="CreateProjectParameter"/>
        /// </summary>
        /// <param name="sharedParameters">List of shared parameters</param>
        /// <param name="parameterGroups">Parameter groups</param>
        /// <param name="parameterDataTypes">Parameter data types</param>
        /// <param name="spfFile">Shared parameters file</param>
        /// <param name="resultService"><see cref="ResultService"/></param>
        /// <returns>List of <see cref="CreateProjectParameter"/></returns>
        public List<CreateProjectParameter> ImportCreateProjectParameters(
            List<SharedParameterElement> sharedParameters,
            List<ParameterGroupModel> parameterGroups,
            List<ParameterDataTypeModel> parameterDataTypes,
            SpfFile spfFile,
            ResultService resultService)
        {
            // Rows that fail are not added, so the returned list can be shorter than the sheet and
            // can be empty.
            var result = new List<CreateProjectParameter>();

            // Без заголовков
            var excelSheetData = ExcelService.GetDataSafe();

            // A null sheet returns the empty list without adding any result message.
            if (excelSheetData == null)
                return result;

            // Starts at 1 so the header row written by export is not read as a parameter.
            for (var rowIndex = 1; rowIndex < excelSheetData.RowCount; rowIndex++)
            {
                try
                {
                    // Column 0 (creation type) is never read. Whether a row is shared or custom
                    // depends only on whether column 1 parses as a GUID.
                    var row = excelSheetData[rowIndex];

                    CreateProjectParameter parameter;

                    // Index - Type;GUID;Name;Shared parameter's group name;Data type;Parameter group;
                    // Is instance;Allow variation between groups;Default value;Category;Description
                    if (Guid.TryParse(row[1].Value, out var guid))
                    {
                        // A GUID with no shared parameters file can't be resolved. The row is
                        // reported and skipped and the loop goes on to the next row.
                        if (spfFile == null)
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("err9"),
                                    guid),
                                ResultItemType.Error);
                            continue;
                        }

                        // A GUID that is absent from the file is reported and skipped the same
                        // way.
                        var definition = spfFile.GetDefinition(guid);
                        if (definition == null)
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("err10"),
                                    guid),
                                ResultItemType.Error);
                            continue;
                        }

                        // For a shared parameter, the name, data type and description columns are
                        // not read. Those values come from the definition.
                        parameter = _parameterFactory
                            .CreateProjectSharedParameter(
                                definition,
                                sharedParameters,
                                parameterGroups,
                                parameterDataTypes);
                    }
                    else
                    {
                        // Any non-GUID cell, including an empty one, makes a custom parameter
                        // whose name is taken from column 2.
                        parameter = _parameterFactory.CreateProjectCustomParameter();
                        parameter.Name = row[2].Value ?? string.Empty;

                        // The data type is matched by exact display name. An unknown name is
                        // reported, but the parameter is kept without that data type.
                        var dataTypeStr = row[4].Value;
                        if (!string.IsNullOrWhiteSpace(dataTypeStr))
                        {
                            var dataType = parameterDataTypes.FirstOrDefault(t => t.DisplayName == dataTypeStr);
                            if (dataType != null)
                            {
                                parameter.DataType = dataType;
                            }
                            else
                            {
                                resultService.Add(
                                    string.Format(
                                        Language.GetItem("err11"),
                                        dataTypeStr),
                                    parameter.Name,
                                    ResultItemType.Error);
                            }
                        }

                        // The description cell is read only when the row has more than 10 cells,
                        // so a row that ends before column 10 keeps the description the factory
                        // gave it.
                        if (row.Count > 10)
                        {
                            if (!string.IsNullOrEmpty(row[10].Value))
                                parameter.Description = row[10].Value;
                        }
                    }

                    // Each imported parameter starts checked.
                    parameter.IsChecked = true;

                    // Index - Type;GUID;Name;Shared parameter's group name;Data type;Parameter group;
                    // Is instance;Allow variation between groups;Default value;Category;Description
                    var groupName = row[5].Value;
                    // The group is matched against both display names. A miss is reported and the
                    // parameter keeps the group it already had.
                    if (!string.IsNullOrWhiteSpace(groupName))
                    {
                        var @group = parameterGroups.FirstOrDefault(
                            t => t.DisplayName == groupName || t.DisplayNameAlternateVersion == groupName);
                        if (@group != null)
                        {
                            parameter.Group = @group;
                        }
                        else
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("err12"),
                                    groupName),
                                parameter.Name,
                                ResultItemType.Error);
                        }
                    }

                    // Export writes the localized instance word, and "1" is also accepted. Any
                    // other value, blank included, means a type parameter.
                    parameter.IsCreateForInstance = row[6].Value == "1" ||
                                                    row[6].Value == Language.GetCommonItem("instance");

                    // An empty cell or "0" gives false. Any other text, for example the "1" that
                    // export writes from index 1, gives true.
                    parameter.AllowVaryBetweenGroups = !string.IsNullOrEmpty(row[7].Value) && row[7].Value != "0";

                    // A null cell becomes an empty default value, not null.
                    parameter.DefaultValue = row[8].Value ?? string.Empty;

                    // Export joins categories with ", ". Splitting on CategoryDelimiter and
                    // trimming undoes that: "Walls, Doors" gives "Walls" and "Doors". Empty pieces
                    // from ",," are dropped.
                    var categoryString = row[9].Value;
                    if (!string.IsNullOrWhiteSpace(categoryString))
                    {
                        var categories = new List<RevitBuiltInCategory>();
                        foreach (var cat in categoryString.Split(CategoryDelimiter)
                            .Select(c => c.Trim())
                            .Where(c => !string.IsNullOrWhiteSpace(c)))
                        {
                            // A category is kept only if its display name matches exactly and it
                            // accepts bound parameters. Each rejected name gets its own error, and
                            // the valid names are still kept.
                            var categoryModel = Interop.AllCategories.FirstOrDefault(c => c.DisplayName == cat);
                            if (categoryModel != null && categoryModel.AllowsBoundParameters)
                            {
                                categories.Add(categoryModel);
                            }
                            else
                            {
                                resultService.Add(
                                    string.Format(
                                        Language.GetItem("err13"),
                                        parameter.Name),
                                    cat,
                                    ResultItemType.Error);
                            }
                        }

                        // The categories are replaced even when every name was rejected and the
                        // list is empty. A blank cell leaves the categories untouched.
                        parameter.SetCategories(categories);
                    }

                    // Validation runs last so it sees the final values of every field set above.
                    parameter.CheckValidFill();
                    result.Add(parameter);
                }
                catch (Exception exception)
                {
                    // Any exception in a row is caught here and reported with the row index, so
                    // one bad row does not stop the rows after it.
                    resultService.Add(
                        Language.GetItem("err14") + ". " + Language.GetCommonItem("error") + ": " +
                        exception.Message,
                        rowIndex.ToString(),
                        ResultItemType.Error);
                }
            }

            return result;
        }

        #endregion

        #region Family parameters

        /// <summary>
        /// Export list of <see cref="CreateFamilyParameter"/>
        /// </summary>
        /// <param name="parameters">Collection of <see cref="CreateFamilyParameter"/></param>
        public void ExportCreateFamilyParameters(IEnumerable<CreateFamilyParameter> parameters)
        {
            // Same flow as the project export, with the family file name as the default.
            var path = GetSavePath(Language.GetItem("t57"));
            if (string.IsNullOrEmpty(path))
                return;

            // Ten columns, indices 0 to 9. Formula and value take the place of the project columns
            // for vary-between-groups, default value and categories, and the description moves to
            // index 9.
            var excelSheetData = new ExcelSheetData(_exportSheetName)
            {
                {
                    new List<string>
                    {
                        Language.GetCommonItem("type"), "GUID", Language.GetItem("t51"), Language.GetItem("t30"),
                        Language.GetItem("t31"), Language.GetItem("t32"), Language.GetItem("t52"),
                        Language.GetCommonItem("formula"), Language.GetCommonItem("value"),
                        Language.GetItem("t171")
                    }
                }
            };

            foreach (var parameter in parameters)
            {
                // The shared and custom rules for the GUID, shared group and data type cells match
                // the project export.
                excelSheetData.Add(
                    ToAdjustCellDatas(
                        new List<string>(10)
                        {
                            parameter.CreationType,
                            parameter.IsShared ? parameter.ExternalDefinition.GUID.ToString() : string.Empty,
                            parameter.Name,
                            parameter.IsShared ? parameter.SpfGroupName : string.Empty,
                            parameter.IsShared ? string.Empty : parameter.DataType?.DisplayName ?? string.Empty,
                            parameter.Group?.DisplayName ?? string.Empty,
                            parameter.IsCreateForInstanceIndex == 1
                                ? Language.GetCommonItem("instance")
                                : Language.GetCommonItem("type"),
                            parameter.Value.Formula,
                            parameter.Value.Value,
                            parameter.Description
                        }));
            }

            // Same save, error and open-file steps as Export, written inline here.
            try
            {
                // NeedOpenFolder runs before SaveData as an argument, so a yes/no question is
                // asked before the file is written.
                ExcelService.SaveData(path, excelSheetData, NeedOpenFolder());
            }
            catch (IOException e)
            {
                throw new UserException(e.Message, true, false);
            }

            // Opening the file happens only after a save that did not throw.
            if (Interop.CommonSettings.ExportPostAction == ExportPostAction.OpenFile)
                Process.Start(path);
        }

        /// <summary>
        /// Import <see cref="CreateFamilyParameter"/>
        /// </summary>
        /// <param name="parameterGroups">Parameter groups</param>
        /// <param name="parameterDataTypes">Parameter data types</param>
        /// <param name="spfFile">Shared parameters file</param>
        /// <param name="resultService"><see cref="ResultService"/></param>
        /// <returns>List of <see cref="CreateFamilyParameter"/></returns>
        public List<CreateFamilyParameter> ImportCreateFamilyParameters(
            List<ParameterGroupModel> parameterGroups,
            List<ParameterDataTypeModel> parameterDataTypes,
            SpfFile spfFile,
            ResultService resultService)
        {
            // Same row rules as the project import; only the column meaning after index 6 differs.
            var result = new List<CreateFamilyParameter>();

            // Без заголовков
            var excelSheetData = ExcelService.GetDataSafe();

            if (excelSheetData == null)
                return result;

            // Index 1 skips the header row.
            for (var rowIndex = 1; rowIndex < excelSheetData.RowCount; rowIndex++)
            {
                try
                {
                    var row = excelSheetData[rowIndex];

                    CreateFamilyParameter parameter;

                    // Index - Type;GUID;Name;Shared parameter's group name;Data type;Parameter group;
                    // Is instance;Formula;Value;Description
                    if (Guid.TryParse(row[1].Value, out var guid))
                    {
                        // Without a shared parameters file, a GUID row is reported and skipped.
                        if (spfFile == null)
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("err9"),
                                    guid),
                                ResultItemType.Error);
                            continue;
                        }

                        var definition = spfFile.GetDefinition(guid);
                        if (definition == null)
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("err10"),
                                    guid),
                                ResultItemType.Error);
                            continue;
                        }

                        // Unlike the project factory call, the family one takes the file itself
                        // and not the list of existing shared parameters.
                        parameter = _parameterFactory
                            .CreateFamilySharedParameter(
                                spfFile,
                                definition,
                                parameterGroups,
                                parameterDataTypes);
                    }
                    else
                    {
                        // Custom family parameter: the name, data type and description are read
                        // from the row.
                        parameter = _parameterFactory.CreateFamilyParameter();
                        parameter.Name = row[2].Value ?? string.Empty;

                        var dataTypeStr = row[4].Value;
                        if (!string.IsNullOrWhiteSpace(dataTypeStr))
                        {
                            var dataType = parameterDataTypes.FirstOrDefault(t => t.DisplayName == dataTypeStr);
                            if (dataType != null)
                            {
                                parameter.DataType = dataType;
                            }
                            else
                            {
                                resultService.Add(
                                    string.Format(
                                        Language.GetItem("err11"),
                                        dataTypeStr),
                                    parameter.Name,
                                    ResultItemType.Error);
                            }
                        }

                        // The description is at index 9 here, so it is read only when the row has
                        // more than 9 cells.
                        if (row.Count > 9)
                        {
                            if (!string.IsNullOrEmpty(row[9].Value))
                                parameter.Description = row[9].Value;
                        }
                    }

                    parameter.IsChecked = true;

                    // Index - Type;GUID;Name;Shared parameter's group name;Data type;Parameter group;
                    // Is instance;Formula;Value;Description
                    var groupName = row[5].Value;
                    if (!string.IsNullOrWhiteSpace(groupName))
                    {
                        var @group = parameterGroups.FirstOrDefault(
                            t => t.DisplayName == groupName || t.DisplayNameAlternateVersion == groupName);
                        if (@group != null)
                        {
                            parameter.Group = @group;
                        }
                        else
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("err12"),
                                    groupName),
                                parameter.Name,
                                ResultItemType.Error);
                        }
                    }

                    // The instance rule is the same as in the project import: "1" or the localized
                    // instance word.
                    parameter.IsCreateForInstance = row[6].Value == "1" ||
                                                    row[6].Value == Language.GetCommonItem("instance");

                    // Formula and value are always overwritten, and a null cell becomes an empty
                    // string.
                    parameter.Value.Formula = row[7].Value ?? string.Empty;

                    parameter.Value.Value = row[8].Value ?? string.Empty;

                    // Validation runs after all fields are assigned.
                    parameter.CheckValidFill();
                    result.Add(parameter);
                }
                catch (Exception exception)
                {
                    // The error is reported with the row index and the loop continues.
                    resultService.Add(
                        Language.GetItem("err14") + " " + Language.GetCommonItem("error") + ": " +
                        exception.Message,
                        rowIndex.ToString(),
                        ResultItemType.Error);
                }
            }

            return result;
        }

        #endregion

        #region Edit parameters

        /// <summary>
        /// Export project parameters
        /// </summary>
        /// <param name="parameters">Collection of <see cref="EditProjectParameter"/></param>
        public void ExportEditProjectParameters(IEnumerable<EditProjectParameter> parameters)
        {
            // Uses the same default file name as the project create export.
            var path = GetSavePath(Language.GetItem("t56"));
            if (string.IsNullOrEmpty(path))
                return;

            var excelSheetData = new ExcelSheetData(_exportSheetName)
            {
                {
                    new List<string>
                    {
                        // Eight columns, indices 0 to 7. GetActions matches a row by columns 1 to
                        // 3 and reads the actions from column 7, so those positions must stay
                        // fixed.
                        Language.GetCommonItem("type"), "GUID", Language.GetItem("t51"),
                        Language.GetItem("t31"), Language.GetItem("t32"), Language.GetItem("t52"),
                        Language.GetItem("t53"), Language.GetItem("t117")
                    }
                }
            };

            foreach (var parameter in parameters)
            {
                // Guid.Empty is written as an empty cell. The actions are joined one per line with
                // Environment.NewLine into a single cell.
                excelSheetData.Add(
                    ToAdjustCellDatas(
                        new List<string>(8)
                        {
                            parameter.CreationType,
                            parameter.Guid == Guid.Empty ? string.Empty : parameter.Guid.ToString(),
                            parameter.Name,
                            parameter.DataTypeLabel,
                            parameter.Group,
                            parameter.InstanceOrTypeString,
                            parameter.VariesAcrossGroupsDisplayValue,
                            string.Join(Environment.NewLine, parameter.Actions.Select(a => a.FullTitle))
                        }));
            }

            // Export shares the save and post-action steps with the other exports.
            Export(path, excelSheetData);
        }

        /// <summary>
        /// Import parameters edit actions
        /// </summary>
        /// <param name="parameters">List of parameters</param>
        /// <param name="resultService"><see cref="ResultService"/></param>
        public void ImportEditParameterActions(
            IEnumerable<EditBaseParameter> parameters,
            ResultService resultService)
        {
            // Без заголовков
            var excelSheetData = ExcelService.GetDataSafe();

            // With no sheet, it returns without any message.
            if (excelSheetData == null)
                return;

            // Without an actions context, nothing can be added, so it returns silently.
            if (_editActionsContext == null)
                return;

            // The group models are built once, before the loop, and reused for every action.
            var parameterGroupModels = new ParameterFactory().GetParameterGroupModels(false).ToList();

            foreach (var parameter in parameters)
            {
                // Each parameter scans the whole sheet; rowNumber is the matched row's 1-based
                // position and is used in messages.
                var actions = GetActions(parameter, excelSheetData, out var rowNumber);
                // Null means no row matched, which is a warning for that parameter.
                if (actions == null)
                {
                    resultService.Add(Language.GetItem("t144"), parameter.Name, ResultItemType.Warning);
                    continue;
                }

                // A matched row with an empty actions cell is skipped without a message.
                if (string.IsNullOrEmpty(actions))
                {
                    continue;
                }

                // At a "\r" the first alternative fails and "\r\n" matches, so "A\r\nB" and "A\nB"
                // both give "A" and "B".
                foreach (var actionStr in Regex.Split(actions, "\n|\r\n"))
                {
                    // Each line is tried on its own, so one bad line does not block the others.
                    var result = _editActionsContext.TryAddAction(parameter, actionStr, parameterGroupModels);
                    // Three failure kinds are reported as errors with the row number. Any other
                    // result adds no message.
                    if (result == TryAddActionResult.NotRecognized)
                    {
                        resultService.Add(
                            string.Format(
                                Language.GetItem("t145"),
                                actionStr),
                            rowNumber.ToString(),
                            ResultItemType.Error);
                    }
                    else if (result == TryAddActionResult.RecognizedNotAdded)
                    {
                        resultService.Add(
                            string.Format(
                                Language.GetItem("t146"),
                                 actionStr,
                                 parameter.Name),
                            rowNumber.ToString(),
                            ResultItemType.Error);
                    }
                    else if (result == TryAddActionResult.GroupNotRecognized)
                    {
                        resultService.Add(
                            string.Format(
                                Language.GetItem("t147"),
                                 actionStr),
                            rowNumber.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }

        #endregion

        #region Edit Family

        /// <summary>
        /// Export family parameters
        /// </summary>
        /// <param name="parameters">Collection of <see cref="EditFamilyParameter"/></param>
        public void ExportEditFamilyParameters(IEnumerable<EditFamilyParameter> parameters)
        {
            // Uses the same default file name as the family create export.
            var path = GetSavePath(Language.GetItem("t57"));
            if (string.IsNullOrEmpty(path))
                return;

            var excelSheetData = new ExcelSheetData(_exportSheetName)
            {
                {
                    new List<string>
                    {
                        // Same layout as the edit project export except that column 6 holds the
                        // formula. Column 7 is still the actions column, so GetActions reads both
                        // sheet kinds.
                        Language.GetCommonItem("type"), "GUID", Language.GetItem("t51"),
                        Language.GetItem("t31"), Language.GetItem("t32"), Language.GetItem("t52"),
                        Language.GetCommonItem("formula"), Language.GetItem("t117")
                    }
                }
            };

            foreach (var parameter in parameters)
            {
                // Guid.Empty is written as blank and the actions are joined one per line, the same
                // as the project edit export.
                excelSheetData.Add(
                    ToAdjustCellDatas(
                        new List<string>(8)
                        {
                            parameter.CreationType,
                            parameter.Guid == Guid.Empty ? string.Empty : parameter.Guid.ToString(),
                            parameter.Name,
                            parameter.DataTypeLabel,
                            parameter.Group,
                            parameter.InstanceOrTypeString,
                            parameter.DisplayFormula,
                            string.Join(Environment.NewLine, parameter.Actions.Select(a => a.FullTitle))
                        }));
            }

            Export(path, excelSheetData);
        }

        #endregion

        /// <summary>
        /// Returns the chosen path, or an empty string, which every caller treats as cancel.
        /// </summary>
        private string GetSavePath(string defaultFileName)
        {
            var openFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = Language.GetItem("t58"),
                Filter = "xlsx files (*.xlsx)|*.xlsx",
                OverwritePrompt = true,
                FileName = defaultFileName,
                AddExtension = true
            };

            // ShowDialog returns a nullable bool. Null or false both count as cancel through
            // GetValueOrDefault.
            return openFileDialog.ShowDialog().GetValueOrDefault() ? openFileDialog.FileName : string.Empty;
        }

        /// <summary>
        /// Shared tail of the exports: it saves, turns an IOException into a UserException, then
        /// may open the file.
        /// </summary>
        private void Export(string path, ExcelSheetData excelSheetData)
        {
            try
            {
                // NeedOpenFolder is evaluated before SaveData, so any yes/no prompt comes before
                // the write.
                ExcelService.SaveData(path, excelSheetData, NeedOpenFolder());
            }
            catch (IOException e)
            {
                // Only an IOException is converted, and it carries the original message. Other
                // exceptions pass through unchanged.
                throw new UserException(e.Message, true, false);
            }

            // The OpenFile setting starts the saved file after a save that did not throw.
            if (Interop.CommonSettings.ExportPostAction == ExportPostAction.OpenFile)
                Process.Start(path);
        }

        /// <summary>
        /// Decides the folder flag passed to SaveData from the post-export setting.
        /// </summary>
        private bool NeedOpenFolder()
        {
            if (Interop.CommonSettings.ExportPostAction == ExportPostAction.OpenFolder)
                return true;

            // Asking uses a yes/no box, and the answer becomes the flag.
            if (Interop.CommonSettings.ExportPostAction == ExportPostAction.AskToOpenFolder)
                return MessageBox.ShowYesNo(Language.GetItem("msg26"));

            // Every other setting, OpenFile included, means the folder is not opened.
            return false;
        }

        /// <summary>
        /// Wraps each string in a cell with width fitted to its contents. Export uses it for data
        /// rows only, not for the header list.
        /// </summary>
        private static List<ExcelCellData> ToAdjustCellDatas(List<string> cells)
        {
            return cells.Select(h => new ExcelCellData(h) { AdjustWidthToContents = true }).ToList();
        }

        /// <summary>
        /// Finds the first row whose GUID, name and data-type cells match the parameter, and
        /// returns that row's actions cell. The fourth Match argument is always empty here.
        /// </summary>
        private static string GetActions(EditBaseParameter parameter, ExcelSheetData sheet, out int rowNumber)
        {
            // Set first because an out parameter must be assigned on every path, the not-found
            // path included.
            rowNumber = 0;
            foreach (var row in sheet)
            {
                // Counts every row from the sheet start, header included, so a match on the third
                // row gives 3.
                rowNumber = rowNumber + 1;
                // The header row takes part in matching too; only the first match counts.
                if (!parameter.Match(row[1].Value, row[2].Value, row[3].Value, string.Empty))
                    continue;

                // Null or empty here is not the same as not found. ImportEditParameterActions
                // skips an empty cell quietly but warns when null is returned below.
                return row[7].Value;
            }

            // Null signals that no row matched this parameter.
            return null;
        }
    }
}
