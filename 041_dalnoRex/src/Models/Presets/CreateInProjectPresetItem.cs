/*
 * Saved, XML-serializable form of one project parameter to create, including its bound categories.
 * The constructor records values from a CreateProjectParameter, with categories kept by built-in
 * category name. TryGetCreateProjectParameter rebuilds a parameter. A stored GUID goes through the
 * shared parameter file and the document's shared parameters; otherwise a custom parameter is
 * made. It then resolves the data type, group and categories, and reports each unresolved value as
 * a tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Create;
using dalnoRex.Services;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace dalnoRex.Models.Presets
{
    public class CreateInProjectPresetItem
    {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public CreateInProjectPresetItem()
        {
        }

        public CreateInProjectPresetItem(CreateProjectParameter parameter)
        {
            // An unparsable GUID becomes Guid.Empty, sending the restore down the custom branch.
            Guid = Guid.TryParse(parameter.GuidString, out var g) ? g : Guid.Empty;
            Name = parameter.Name;
            DataType = parameter.DataType?.DisplayName ?? string.Empty;
            Group = parameter.Group?.DisplayName ?? string.Empty;
            IsCreateForInstance = parameter.IsCreateForInstance;
            AllowVaryBetweenGroups = parameter.AllowVaryBetweenGroups;
            DefaultValue = parameter.DefaultValue ?? string.Empty;

            // Categories are kept as BuiltInCategory names so they can be parsed back with
            // Enum.TryParse.
            Categories = parameter.Categories.Select(c => c.BuiltInCategoryName).ToList();
            Description = parameter.CanSetDescription ? parameter.Description : string.Empty;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string DataType { get; set; }

        public string Group { get; set; }

        public bool IsCreateForInstance { get; set; }

        public bool AllowVaryBetweenGroups { get; set; }

        public string DefaultValue { get; set; }

        public List<string> Categories { get; set; }

        public string Description { get; set; }

        public bool TryGetCreateProjectParameter(
            List<SharedParameterElement> sharedParameters,
            List<ParameterGroupModel> parameterGroups,
            List<ParameterDataTypeModel> parameterDataTypes,
            SpfFile spfFile,
            ResultService resultService,
            ParameterFactory parameterFactory,
            out CreateProjectParameter parameter)
        {
            parameter = null;
            // A shared item returns false only when the file is missing or lacks the GUID, with
            // parameter left null.
            if (Guid != Guid.Empty)
            {
                if (spfFile == null)
                {
                    resultService.Add(string.Format(Language.GetItem("err9"), Guid), ResultItemType.Tip);
                    return false;
                }

                var def = spfFile.GetDefinition(Guid);
                if (def == null)
                {
                    resultService.Add(string.Format(Language.GetItem("err10"), Guid), ResultItemType.Tip);
                    return false;
                }

                parameter = parameterFactory.CreateProjectSharedParameter(def, sharedParameters, parameterGroups, parameterDataTypes);
            }
            else
            {
                // Custom branch: the name, data type and description come from the item.
                parameter = parameterFactory.CreateProjectCustomParameter();
                parameter.Name = Name;
                if (!string.IsNullOrWhiteSpace(DataType))
                {
                    // The data type matches on DisplayName only; a miss keeps the factory's type
                    // and adds a tip naming the parameter.
                    var tmp = parameterDataTypes.FirstOrDefault(t => t.DisplayName == DataType);
                    if (tmp != null)
                        parameter.DataType = tmp;
                    else
                        resultService.Add(string.Format(Language.GetItem("err11"), DataType), parameter.Name, ResultItemType.Tip);
                }

                parameter.Description = Description;
            }

            // Every restored parameter starts checked.
            parameter.IsChecked = true;

            if (!string.IsNullOrWhiteSpace(Group))
            {
                // The group may match either its display name or the alternate one.
                var tmp = parameterGroups.FirstOrDefault(t => t.DisplayName == Group || t.DisplayNameAlternateVersion == Group);
                if (tmp != null)
                    parameter.Group = tmp;
                else
                    resultService.Add(string.Format(Language.GetItem("err12"), Group), parameter.Name, ResultItemType.Tip);
            }

            parameter.IsCreateForInstance = IsCreateForInstance;
            parameter.AllowVaryBetweenGroups = AllowVaryBetweenGroups;
            parameter.DefaultValue = DefaultValue;

            var categories = new List<RevitBuiltInCategory>();
            foreach (var category in Categories)
            {
                // Enum.TryParse is case-sensitive here. A name that fails to parse is reported and
                // skipped, so the rest of the categories are still applied.
                if (Enum.TryParse<BuiltInCategory>(category, out var builtInCategory))
                {
                    categories.Add(new RevitBuiltInCategory(builtInCategory));
                }
                else
                {
                    resultService.Add(string.Format(Language.GetItem("err13"), parameter.Name), category, ResultItemType.Tip);
                }
            }

            // Only the categories that parsed are passed on. Example: ["OST_Walls", "Bad"] binds
            // walls and reports "Bad".
            parameter.SetCategories(categories);
            parameter.CheckValidFill();
            // True even with unresolved data type, group or categories; those surface only as
            // tips.
            return true;
        }
    }
}
