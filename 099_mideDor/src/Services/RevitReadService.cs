/*
 * Builds the tree of sheet rows for a Revit document, grouped as the project browser organizes
 * sheets, and reads parameter names and values from sheets, title blocks and project information.
 * GetSheets takes every sheet and walks its browser folder chain to find or create nested
 * GroupRowItem nodes. ProcessSheet turns each sheet into one row per title block that is not
 * excluded by name. When assembly grouping is on, assembly sheets instead go under one group per
 * assembly instance. One BrowserOrganizationSorting instance collects every group and row as it is
 * created and then orders the root items and each root group. The parameter helpers match
 * parameters either by display name or by built-in enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI.IO;
using mideDor.Commands;
using mideDor.Model;

namespace mideDor.Services
{
    public static class RevitReadService
    {
        /// <summary>
        /// Shared comparer used by GetParameterNames to order the collected names.
        /// </summary>
        private static readonly ModPlusAPI.IO.OrdinalStringComparer OrdinalStringComparer = new ModPlusAPI.IO.OrdinalStringComparer();

        /// <summary>
        /// Returns the top-level items; root is only the parent reference given to first-level
        /// groups and rows, and items are not added to root.Nodes here. oneSheetId equal to
        /// InvalidElementId keeps every sheet; any other id keeps only rows with that Id.
        /// </summary>
        public static List<AbstractRowItem> GetSheets(PrintDocument document, GeneralSettings generalSettings, GroupRowItem root, ElementId oneSheetId)
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(document.Document);
            var sorting = new BrowserOrganizationSorting<AbstractRowItem>(browserOrganization);

            // Groups are keyed by folder depth. One depth can hold several groups with different
            // parents or titles, and IsMatchGroup picks the right one.
            var folderGroups = new Dictionary<int, List<GroupRowItem>>();
            var assemblyGroups = new List<GroupRowItem>();

            var itemsInGroup = new List<AbstractRowItem>();
            var sheetIds = new FilteredElementCollector(document.Document)
                .OfClass(typeof(ViewSheet))
                .WhereElementIsNotElementType()
                .ToElementIds()
                .ToList();

            var titleBlocks = GetTitleBlocks(document);
            // Sheets that belong to an assembly are set aside here and handled after all folder
            // groups exist.
            var updateAssemblyTitleBlocks = new List<ElementId>();

            foreach (var sheetId in sheetIds)
            {
                var sheet = (ViewSheet)document.Document.GetElement(sheetId);

                // These sheets skip folder grouping entirely when assembly grouping is enabled.
                if (IsInAssembly(sheet, generalSettings))
                {
                    updateAssemblyTitleBlocks.Add(sheetId);
                    continue;
                }

                var folderItems = GetFolderItems(browserOrganization, sheetId);
                var parentGroup = root;

                // Each folder item's group becomes the parent of the next, so the list is treated
                // as outermost folder first; index is the depth.
                for (var index = 0; index < folderItems.Count; index++)
                {
                    var folderItem = folderItems[index];
                    GroupRowItem group = null;
                    if (folderGroups.TryGetValue(index, out var existedGroups))
                    {
                        // An existing group is reused only when parent, title and sheet collection
                        // all match, so equal folder names under different parents stay separate.
                        group = existedGroups.FirstOrDefault(g => IsMatchGroup(g, folderItem, parentGroup));
                    }

                    if (group == null)
                    {
                        group = new GroupRowItem(folderItem.Name, parentGroup, index) { SheetCollectionId = folderItem.SheetCollectionId };

                        // Groups with a grouping path are registered together with the sheet and
                        // that path; the others are registered by name only.
                        if (folderItem.GroupingPath != null)
                            sorting.RegisterGroup(group, sheet, folderItem.GroupingPath, folderItem.Name);
                        else
                            sorting.RegisterGroup(group, folderItem.Name);

                        if (folderGroups.TryGetValue(index, out existedGroups))
                        {
                            existedGroups.Add(group);
                        }
                        else
                            folderGroups.Add(index, new List<GroupRowItem> { group });

                        // First-level groups go into the returned list, while deeper groups are
                        // attached to their parent's Nodes.
                        if (parentGroup == root)
                            itemsInGroup.Add(group);
                        else
                            parentGroup.Nodes.Add(group);
                    }

                    parentGroup = group;
                }

                // Rows land in the deepest folder group, or directly in the returned list when the
                // sheet has no folders.
                var sheetRowItems = ProcessSheet(sheet, parentGroup, document, titleBlocks, generalSettings, oneSheetId, sorting);
                if (parentGroup == root)
                    itemsInGroup.AddRange(sheetRowItems);
                else
                    parentGroup.Nodes.AddRange(sheetRowItems);
            }

            // Обработка сборок
            if (updateAssemblyTitleBlocks.Any())
            {
                // 1. Необходимо создать группы для таких сборок
                var assemblies = new FilteredElementCollector(document.Document)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(AssemblyInstance))
                    .OfType<AssemblyInstance>()
                    .ToList();

                // A group is created for every assembly instance in the document; those that
                // receive no sheets are dropped when the root list is built.
                foreach (var assemblyInstance in assemblies)
                {
                    var group = new GroupRowItem(assemblyInstance.Name, root, 0) { AssemblyId = assemblyInstance.Id };
                    sorting.RegisterGroup(group, group.Title);
                    assemblyGroups.Add(group);
                }

                // 2. Добавить листы сборок в соответствующие группы
                foreach (var sheetId in updateAssemblyTitleBlocks)
                {
                    var sheet = (ViewSheet)document.Document.GetElement(sheetId);
                    // A sheet whose assembly instance has no matching group is silently left out.
                    var group = assemblyGroups.FirstOrDefault(g => g.AssemblyId == sheet.AssociatedAssemblyInstanceId);
                    if (group != null)
                        group.Nodes.AddRange(ProcessSheet(sheet, group, document, titleBlocks, generalSettings, oneSheetId, sorting));
                }
            }

            // OrderBy on !IsSheetCollection puts sheet-collection items (false) before all others,
            // and the sorting comparer orders within each part.
            var rootItems = itemsInGroup
                .OrderBy(i => !i.IsSheetCollection)
                .ThenBy(i => i, sorting)
                .ToList();

            var assembliesInGroup = assemblyGroups
                .Where(g => g.Nodes.Any())
                .OrderBy(g => g, sorting)
                .ToList();

            // Assembly groups always come after all folder groups and rows, sorted only among
            // themselves.
            rootItems.AddRange(assembliesInGroup);

            // Only root-level groups get Sort called here; their nested nodes are left to
            // GroupRowItem.Sort.
            foreach (var group in rootItems.OfType<GroupRowItem>())
                group.Sort(sorting);

            return rootItems;
        }

        /// <summary>
        /// Each native folder item is disposed right after its wrapper is built, so only wrappers
        /// leave this method.
        /// </summary>
        private static List<FolderItemWrapper> GetFolderItems(BrowserOrganization browserOrganization, ElementId sheetId)
        {
            var list = new List<FolderItemWrapper>();
            foreach (var item in browserOrganization.GetFolderItems(sheetId))
            {
                using (item)
                {
                    list.Add(new FolderItemWrapper(item));
                }
            }

            return list;
        }

        /// <summary>
        /// Two folders named "A" under the same parent, one in a sheet collection and one in none,
        /// do not match and become separate groups. If both are in collections, the collection ids
        /// must be equal.
        /// </summary>
        private static bool IsMatchGroup(GroupRowItem group, FolderItemWrapper folderItem, GroupRowItem parentGroup)
        {
            if (group.ParentGroup != parentGroup || group.Title != folderItem.Name)
                return false;

            var groupHasCollection = IsValidId(group.SheetCollectionId);
            var itemHasCollection = IsValidId(folderItem.SheetCollectionId);

            if (groupHasCollection != itemHasCollection)
                return false;

            if (!groupHasCollection)
                return true;

            return group.SheetCollectionId.Equals(folderItem.SheetCollectionId);
        }

        /// <summary>
        /// Both null and InvalidElementId count as "no sheet collection".
        /// </summary>
        private static bool IsValidId(ElementId id) => id != null && id != ElementId.InvalidElementId;

        private static bool IsInAssembly(ViewSheet sheet, GeneralSettings generalSettings)
        {
            return generalSettings.GroupAssemblySheets && sheet.AssociatedAssemblyInstanceId != ElementId.InvalidElementId;
        }

        /// <summary>
        /// Title blocks on the sheet are ordered top to bottom (descending Y), then left to right,
        /// with positions compared in whole millimetres so tiny offsets do not reorder them.
        /// </summary>
        private static List<SheetRowItem> ProcessSheet(ViewSheet sheet, GroupRowItem targetGroup,
            PrintDocument parentDocument, List<TitleBlock> allTitleBlocks, GeneralSettings generalSettings,
            ElementId oneSheetId, BrowserOrganizationSorting<AbstractRowItem> sorting)
        {
            var sheets = new List<SheetRowItem>();
            var sheetTitle = sheet.SheetNumber + " - " + sheet.Name;
            var titleBlocks = allTitleBlocks
                .Where(t => t.OwnerViewId == sheet.Id)
                .OrderByDescending(t => t.LocationPoint.Y.GetRoundedMm())
                .ThenBy(t => t.LocationPoint.X.GetRoundedMm())
                .ToList();

            // Exclusions are comma-separated substrings. Empty entries are dropped, but spaces are
            // not trimmed, and the string.Contains test below is case-sensitive.
            var excludes = string.IsNullOrEmpty(generalSettings.CurrentConfiguration.TitleBlockExcludes)
                ? new List<string>()
                : generalSettings.CurrentConfiguration.TitleBlockExcludes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

            // Numbering starts at 1 when the sheet has several title blocks and at 0 for a single
            // one. Excluded blocks do not use up a number, so with three blocks and the second
            // excluded the rows get 1 and 2.
            var indexTitleBlock = titleBlocks.Count > 1 ? 1 : 0;
            foreach (var titleBlock in titleBlocks)
            {
                var isExclude = false;

                foreach (var exclude in excludes)
                {
                    if (titleBlock.Name.Contains(exclude))
                    {
                        isExclude = true;
                        break;
                    }
                }

                if (isExclude)
                    continue;

                var sheetRowItem = new SheetRowItem(targetGroup, parentDocument);
                // SheetOutline receives the full sorted title block list of the sheet, including
                // excluded ones.
                sheetRowItem.Init(sheet, indexTitleBlock, titleBlock, new SheetOutline(sheetRowItem, titleBlocks));

                // Rows filtered out by oneSheetId still advance indexTitleBlock, so the numbering
                // does not depend on the filter.
                if (oneSheetId == ElementId.InvalidElementId || oneSheetId == sheetRowItem.Id)
                {
                    sorting.RegisterView(sheetRowItem, sheet, sheetTitle);
                    sheets.Add(sheetRowItem);
                }

                indexTitleBlock++;
            }

            return sheets;
        }

        /// <summary>
        /// Получение основных надписей документа
        /// </summary>
        /// <param name="doc">Документ Revit</param>
        private static List<TitleBlock> GetTitleBlocks(PrintDocument doc)
        {
            var titleBlocks = new List<TitleBlock>();

            foreach (var titleBlockInstance in new FilteredElementCollector(doc.Document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfClass(typeof(FamilyInstance))
                .OfType<FamilyInstance>())
            {
                // An instance that TitleBlock cannot be built from is logged and skipped, so one
                // bad title block does not stop the whole read.
                try
                {
                    titleBlocks.Add(new TitleBlock(titleBlockInstance, doc));
                }
                catch (Exception exception)
                {
                    PrintCommand.Logger?.Error($"Не удалось обработать основную надпись. Id: {titleBlockInstance.Id}", exception);
                }
            }

            return titleBlocks;
        }

        /// <summary>
        /// Получить параметры листов
        /// </summary>
        /// <param name="document">Документ Revit</param>
        public static List<string> GetSheetParameters(Document document)
        {
            var sheets = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_Sheets)
                .OfType<ViewSheet>();

            return GetParameterNames(sheets, "лист");
        }

        /// <summary>
        /// Получить параметры основной надписи
        /// </summary>
        /// <param name="document">Документ Revit</param>
        public static List<string> GetTitleBlockParameters(Document document)
        {
            var titleBlockInstances = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfType<FamilyInstance>();

            return GetParameterNames(titleBlockInstances, "основная надпись");
        }

        /// <summary>
        /// Получить параметры сведений о проекте
        /// </summary>
        /// <param name="document">Документ Revit</param>
        public static List<string> GetProjectParameters(Document document)
        {
            var projectInfos = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_ProjectInformation)
                .OfType<ProjectInfo>();

            return GetParameterNames(projectInfos, "сведения о проекте");
        }

        /// <summary>
        /// Collects the distinct non-empty parameter names over all elements. If an element fails
        /// partway, it is logged and the names read from it before the failure stay in the set.
        /// </summary>
        private static List<string> GetParameterNames(IEnumerable<Element> elements, string elementKind)
        {
            var names = new HashSet<string>();

            foreach (var element in elements)
            {
                try
                {
                    foreach (var parameter in element.Parameters.OfType<Parameter>())
                    {
                        var name = parameter.Definition?.Name;
                        if (!string.IsNullOrEmpty(name))
                            names.Add(name);
                    }
                }
                catch (Exception exception)
                {
                    PrintCommand.Logger?.Error($"Не удалось прочитать параметры элемента ({elementKind}). Id: {element.Id}", exception);
                }
            }

            return names.OrderBy(x => x, OrdinalStringComparer).ToList();
        }

        /// <summary>
        /// Takes the first parameter that has a value, an InternalDefinition, a BuiltInParameter
        /// different from the listed one, and a name matching through IsMatch; returns an empty
        /// string when there is none.
        /// </summary>
        public static string GetSheetParameterValue(View sheet, string parameterName)
        {
            var parameter = sheet.Parameters.OfType<Parameter>().FirstOrDefault(x => x.HasValue &&
                                                                                     x.Definition is InternalDefinition definition &&
                                                                                     definition.BuiltInParameter != (BuiltInParameter)(-1006601) && IsMatch(x, parameterName));

            var value = string.Empty;

            if (parameter != null)
            {
                // ?? binds tighter than ?:, so only a null from AsString becomes an empty string;
                // non-string values come from AsValueString, formatted in display units.
                value = parameter.StorageType != StorageType.String ? parameter.AsValueString() : parameter.AsString() ?? string.Empty;
            }

            return value;
        }

        public static string GetProjectParameterValue(View sheet, string parameterName)
        {
            return GetProjectParameterValue(sheet.Document, parameterName);
        }

        /// <summary>
        /// Returns the first matching parameter across all project information elements. Unlike the
        /// sheet lookup it does not check HasValue, and it returns an empty string when nothing
        /// matches.
        /// </summary>
        public static string GetProjectParameterValue(Document doc, string parameterName)
        {
            foreach (var projectInfo in new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_ProjectInformation)
                .OfType<ProjectInfo>())
            {
                foreach (var parameter in projectInfo.Parameters.OfType<Parameter>())
                {
                    if (IsMatch(parameter, parameterName))
                        return parameter.StorageType != StorageType.String ? parameter.AsValueString() : parameter.AsString() ?? string.Empty;
                }
            }

            return string.Empty;
        }

        private static bool IsMatch(Parameter parameter, string parameterName)
        {
            if (parameter.Definition.Name == parameterName)
                return true;

            // Необходимо для определения параметра проекта по BuiltInName 
            if (parameter.Id.IsNegative() && parameter.Definition is InternalDefinition definition)
            {
                // Parameters with a negative id can also be requested by their BuiltInParameter
                // enum name, for example "PROJECT_NAME", independent of the display language.
                if (definition.BuiltInParameter.ToString() == parameterName)
                    return true;
            }

            return false;
        }

        public static List<string> GetDwgExportOptionsNames(Document document)
        {
            // Returns the names of the predefined export setups stored in the document.
            return BaseExportOptions.GetPredefinedSetupNames(document).ToList();
        }

        /// <summary>
        /// Sort key for title block positions: feet are converted to millimetres and Math.Round
        /// rounds to the nearest whole number, with halves going to the even value.
        /// </summary>
        private static double GetRoundedMm(this double ft)
        {
            return Math.Round(NumericExtensions.FtToMm(ft));
        }
    }
}
