/*
 * Describes how one wall parameter is to be filled: which parameter, and whether its value is
 * copied from a wall or taken from a custom text, number or yes/no value. ParameterDefinition and
 * IsToGetValueFromElement are what XML serialization stores; the live Revit Parameter and the
 * custom values carry XmlIgnore and StorageType has no setter, so they are not saved. After
 * loading, FindParameter re-links the stored definition to a Parameter of a wall, and the type
 * flags that drive the dialog follow from that Parameter's storage type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace mprEqualCurtainWalls.Model
{
    /// <summary>
    /// Информация об обработке элемента <see cref="Parameter"/> у стены
    /// </summary>
    public class ParameterPreparing : ObservableObject
    {
        /// <summary>
        /// Revit parameter
        /// </summary>
        public ParameterDefinition ParameterDefinition { get; set; }
        
        private Parameter _selectedParameter;

        /// <summary>
        /// Revit parameter ref
        /// </summary>
        [XmlIgnore]
        public Parameter SelectedParameter
        {
            get => _selectedParameter;
            set
            {
                if (_selectedParameter == value)
                    return;
                _selectedParameter = value;
                if (value != null)
                {
                    // Choosing a parameter rewrites the stored definition: a shared parameter
                    // keeps its GUID, any other gets Guid.Empty, and the built-in id comes from
                    // its internal definition. Setting null leaves the previous definition in
                    // place, so the stored identity survives when a parameter is not found.
                    ParameterDefinition = new ParameterDefinition(
                        value.Definition.Name,
                        value.IsShared ? value.GUID : Guid.Empty,
                        ((InternalDefinition)value.Definition)?.BuiltInParameter ?? BuiltInParameter.INVALID);
                }
                // The type flags and IsParameterSelected are computed from SelectedParameter, so
                // the view is told to re-read them on every change.
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsTextParameter));
                OnPropertyChanged(nameof(IsNumericParameter));
                OnPropertyChanged(nameof(IsBooleanParameter));
                OnPropertyChanged(nameof(IsParameterSelected));
            }
        }

        private string _lostParameterMessage;

        /// <summary>
        /// Lost parameter message
        /// </summary>
        [XmlIgnore]
        public string LostParameterMessage
        {
            get => _lostParameterMessage;
            set
            {
                if (_lostParameterMessage == value)
                    return;
                _lostParameterMessage = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Flag is selected parameter have value
        /// </summary>
        [XmlIgnore]
        public bool IsParameterSelected => SelectedParameter != null;
        
        /// <summary>
        /// Тип возвращаемого параметра
        /// </summary>
        public StorageType StorageType => SelectedParameter?.StorageType ?? StorageType.None;

        /// <summary>
        /// _customValue backs IsToGetValueFromElement; true means the value is copied from a wall,
        /// false means the Custom*Value matching the parameter's type is used.
        /// </summary>
        private bool _customValue;

        /// <summary>
        /// Получать ли значение из существующей стены
        /// </summary>
        public bool IsToGetValueFromElement
        {
            get => _customValue;
            set
            {
                if (_customValue == value)
                    return;
                _customValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Is selected parameter text parameter
        /// </summary>
        [XmlIgnore]
        public bool IsTextParameter => StorageType == StorageType.String;

        /// <summary>
        /// Is selected parameter numeric parameter
        /// </summary>
        [XmlIgnore]
        public bool IsNumericParameter => 
            StorageType == StorageType.Double || (StorageType == StorageType.Integer && !IsBooleanParameter);

        /// <summary>
        /// Is selected parameter boolean parameter
        /// </summary>
        [XmlIgnore]
        public bool IsBooleanParameter => 
            StorageType == StorageType.Integer && 
            SelectedParameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo;
        
        /// <summary>
        /// Value for text parameter
        /// </summary>
        [XmlIgnore]
        public string CustomTextValue { get; set; }
        
        /// <summary>
        /// Value for numeric parameter
        /// </summary>
        [XmlIgnore]
        public double CustomNumericValue { get; set; }
        
        /// <summary>
        /// Value for bool parameter
        /// </summary>
        [XmlIgnore]
        public bool CustomBoolValue { get; set; }

        /// <summary>
        /// Find existing parameter
        /// </summary>
        /// <param name="availableParameters"></param>
        public void FindParameter(List<Parameter> availableParameters)
        {
            Parameter parameter;
            // Lookup goes from most to least specific identity: GUID among shared parameters, then
            // built-in id, then name. E.g. a definition with Guid.Empty and ELEM_TYPE_PARAM is
            // matched by built-in id only.
            if (!ParameterDefinition.Guid.Equals(Guid.Empty))
            {
                parameter = availableParameters.FirstOrDefault(p =>
                {
                    if (!p.IsShared)
                        return false;
                    return p.GUID.Equals(ParameterDefinition.Guid);
                });
            }
            else if (ParameterDefinition.BuiltInParameter != BuiltInParameter.INVALID)
            {
                parameter = availableParameters.FirstOrDefault(p =>
                    p.Definition is InternalDefinition id &&
                    id.BuiltInParameter == ParameterDefinition.BuiltInParameter);
            }
            else
            {
                // The name fallback considers only parameters with an internal definition and
                // takes the first exact match.
                parameter = availableParameters.FirstOrDefault(p =>
                    p.Definition is InternalDefinition id && id.Name == ParameterDefinition.Name);
            }

            // When nothing matches, SelectedParameter becomes null; if it was already null the
            // setter returns early and raises no notifications.
            SelectedParameter = parameter;
            // The message joins the h1 text, h2 for a GUID-based definition or h3 otherwise, and
            // the stored parameter name.
            if (!IsParameterSelected)
                LostParameterMessage = Language.GetItem("h1") +
                                       (!ParameterDefinition.Guid.Equals(Guid.Empty) ? Language.GetItem("h2") : Language.GetItem("h3")) +
                                       ParameterDefinition.Name;
        }
    }
}
