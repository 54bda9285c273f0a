using System;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using ModPlusAPI.Abstractions;

namespace mprSheetCopy.Models
{
    /// <summary>
    /// View parameter to select
    /// </summary>
    public class ViewParameter : ICloneable<ViewParameter>
    {
        /// <summary> Empty constructor </summary>
        public ViewParameter()
        {
        }

        /// <summary>
        /// Shared parameters are identified by GUID, others by built-in parameter; the latter
        /// assumes an internal definition.
        /// </summary>
        public ViewParameter(Parameter parameter)
        {
            Name = parameter.Definition.Name;
            if (parameter.IsShared)
                Guid = parameter.GUID;
            else
                BuiltInParameter = ((InternalDefinition)parameter.Definition).BuiltInParameter;
        }

        /// <summary> Parameter name </summary>
        public string Name { get; set; }

        /// <summary> For shared parameters </summary>
        public Guid Guid { get; set; } = Guid.Empty;

        /// <summary> For project parameters </summary>
        public BuiltInParameter BuiltInParameter { get; set; }

        /// <summary> Parameter key for comparison </summary>
        public string Key => $"{Name}-{Guid}-{BuiltInParameter}";

        /// <summary> Exists or not </summary>
        [XmlIgnore]
        public bool Exists { get; set; }
        
        /// <inheritdoc />
        public ViewParameter Clone()
        {
            // Exists is copied too, though it is not serialized.
            return new ViewParameter()
            {
                Name = Name,
                Guid = Guid,
                BuiltInParameter = BuiltInParameter,
                Exists = Exists
            };
        }
    }
}
