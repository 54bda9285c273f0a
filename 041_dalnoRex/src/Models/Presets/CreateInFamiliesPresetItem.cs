/*
 * Saved, XML-serializable form of one family parameter to create. The constructor captures a
 * CreateFamilyParameter as plain values. TryGetCreateFamilyParameter rebuilds one: it goes through
 * the shared parameter file when a GUID is stored, and otherwise creates a custom parameter. It
 * then resolves the data type and group by display name. Lookups that fail are reported as tips
 * through resultService instead of stopping the restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Create;
using dalnoRex.Services;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace dalnoRex.Models.Presets
{
    public class CreateInFamiliesPresetItem
    {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public CreateInFamiliesPresetItem()
        {
        }

        public CreateInFamiliesPresetItem(CreateFamilyParameter parameter)
        {
            // An unparsable GUID is stored as Guid.Empty, so on restore the item takes the
            // custom-parameter branch.
            Guid = Guid.TryParse(parameter.GuidString, out var g) ? g : Guid.Empty;
            Name = parameter.Name;
            DataType = parameter.DataType?.DisplayName ?? string.Empty;
            Group = parameter.Group?.DisplayName ?? string.Empty;
            IsCreateForInstance = parameter.IsCreateForInstance;
            Value = parameter.Value.Value ?? string.Empty;
            Formula = parameter.Value.Formula ?? string.Empty;
            // A description is saved only when the parameter allows one; otherwise an empty string
            // is kept.
            Description = parameter.CanSetDescription ? parameter.Description : string.Empty;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string DataType { get; set; }

        public string Group { get; set; }

        public bool IsCreateForInstance { get; set; }

        public string Value { get; set; }

        public string Formula { get; set; }

        public string Description { get; set; }

        public bool TryGetCreateFamilyParameter(
            List<ParameterGroupModel> parameterGroups,
            List<ParameterDataTypeModel> parameterDataTypes,
            SpfFile spfFile,
            ResultService resultService,
            ParameterFactory parameterFactory,
            out CreateFamilyParameter parameter)
        {
            parameter = null;
            // A shared item fails only when there is no file or the GUID is not in it. Both cases
            // are reported before returning false with parameter null.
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

                parameter = parameterFactory.CreateFamilySharedParameter(spfFile, def, parameterGroups, parameterDataTypes);
            }
            else
            {
                // Custom branch: the name, data type and description come from the item.
                parameter = parameterFactory.CreateFamilyParameter();
                parameter.Name = Name;
                if (!string.IsNullOrWhiteSpace(DataType))
                {
                    // The data type matches only on DisplayName. A miss leaves the factory's data
                    // type and adds a tip.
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
                // The group also accepts the alternate display name, unlike the data type lookup.
                var tmp = parameterGroups.FirstOrDefault(t => t.DisplayName == Group || t.DisplayNameAlternateVersion == Group);
                if (tmp != null)
                    parameter.Group = tmp;
                else
                    resultService.Add(string.Format(Language.GetItem("err12"), Group), parameter.Name, ResultItemType.Tip);
            }

            parameter.IsCreateForInstance = IsCreateForInstance;
            parameter.Value.Formula = Formula;
            parameter.Value.Value = Value;
            // Validation runs only after all fields, including value and formula, are set.
            parameter.CheckValidFill();
            // True even when the data type or group was not found; those misses appear only as
            // tips.
            return true;
        }
    }
}
