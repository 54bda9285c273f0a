/*
 * Records which defined parameter, found by its key name, maps to which document parameter,
 * keeping only their GUIDs.
 */
using System;
using dorsaNix.DefinedData;
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models
{
    public class MappedParameterData
    {
        public MappedParameterData()
        {
        }

        public MappedParameterData(ParameterMapEntry parameterMapEntry)
        {
            DefinedParameterGuid = DefinedParameters.GetParameter(parameterMapEntry.KeyName).Guid;
            // Without a used parameter, the document GUID is left at its default value.
            if (parameterMapEntry.UsedParameter != null)
                DocumentParameterGuid = parameterMapEntry.UsedParameter.Guid;
        }

        public Guid DefinedParameterGuid { get; set; }

        public Guid DocumentParameterGuid { get; set; }
    }
}
