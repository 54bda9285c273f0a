/*
 * Collects the editable parameters of one curtain wall and writes a ParameterPreparing's value
 * into other elements. The constructor snapshots the wall's parameters once, keeping writable ones
 * with text, integer or double storage that are either non-built-in or one of three family/type
 * built-ins, sorted by name. SetValue then resolves the matching parameter on the target element
 * and fills it either from the same parameter of the constructor's wall or from the custom value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprEqualCurtainWalls.Model;

namespace mprEqualCurtainWalls.Service
{
    /// <summary>
    /// Представляет службу для поиска доступных параметров
    /// </summary>
    public class ParameterService
    {
        private readonly Wall _curtainWall;
        
        private static readonly IEnumerable<StorageType> AvailableStorageTypes = new List<StorageType>
        {
            StorageType.String,
            StorageType.Integer,
            StorageType.Double
        };

        /// <summary>
        /// INVALID is the built-in id of non-built-in parameters such as shared or project ones, so
        /// listing it admits all of those alongside the family and type built-ins.
        /// </summary>
        private static readonly IEnumerable<BuiltInParameter> AvailableBuiltInParameters = new List<BuiltInParameter>
        {
            BuiltInParameter.INVALID,
            BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM,
            BuiltInParameter.ELEM_FAMILY_PARAM,
            BuiltInParameter.ELEM_TYPE_PARAM
        };
        
        /// <summary>
        /// Create new instance of <see cref="ParameterService"/>
        /// </summary>
        /// <param name="curtainWall"></param>
        public ParameterService(Wall curtainWall)
        {
            _curtainWall = curtainWall;
            // AvailableParameters is fixed at construction and does not follow later changes to
            // the wall.
            AvailableParameters = GetParameters();
        }
        
        /// <summary>
        /// Доступные параметры
        /// </summary>
        public List<Parameter> AvailableParameters { get; }

        /// <summary>
        /// Получение доступных параметров
        /// </summary>
        /// <returns></returns>
        private List<Parameter> GetParameters() =>
            _curtainWall.Parameters
                .OfType<Parameter>()
                .Where(p => !p.IsReadOnly &&
                            AvailableStorageTypes.Contains(p.StorageType) &&
                            AvailableBuiltInParameters.Contains(((InternalDefinition)p.Definition).BuiltInParameter))
                .OrderBy(p => p.Definition.Name)
                .ToList();

        /// <summary>
        /// Задать значение параметра у указанного <see cref="Element"/>
        /// </summary>
        /// <param name="e"></param>
        /// <param name="targetParameterPreparing"></param>
        public void SetValue(Element e, ParameterPreparing targetParameterPreparing)
        {
            var sourceParameter = targetParameterPreparing.SelectedParameter;
            // If the selected parameter already belongs to e it is written directly; otherwise e's
            // parameter with the same definition is used. SelectedParameter must be set before
            // calling.
            var targetParameter = sourceParameter.Element == e ? sourceParameter : e.get_Parameter(sourceParameter.Definition);
            if (targetParameterPreparing.IsToGetValueFromElement)
            {
                // The copied value is read from the wall passed to the constructor, not from the
                // selected parameter's own element.
                var sourceParameterInitial = _curtainWall.get_Parameter(sourceParameter.Definition);
                if (targetParameterPreparing.IsBooleanParameter)
                {
                    targetParameter.Set(sourceParameterInitial.AsInteger());
                }
                else if (targetParameterPreparing.IsTextParameter)
                {
                    targetParameter.Set(sourceParameterInitial.AsString());
                }
                else
                {
                    // Integer storage reaching this branch is a non-boolean number and is copied
                    // as an integer.
                    if (targetParameterPreparing.StorageType == StorageType.Double)
                        targetParameter.Set(sourceParameterInitial.AsDouble());
                    else
                        targetParameter.Set(sourceParameterInitial.AsInteger());
                }
            }
            else
            {
                if (targetParameterPreparing.IsBooleanParameter)
                {
                    targetParameter.Set(targetParameterPreparing.CustomBoolValue ? 1 : 0);
                }
                else if (targetParameterPreparing.IsTextParameter)
                {
                    targetParameter.Set(targetParameterPreparing.CustomTextValue);
                }
                else
                {
                    // An integer parameter receives the custom number truncated toward zero, e.g.
                    // 2.7 becomes 2 and -2.7 becomes -2; yes/no values above are written as 1 or
                    // 0.
                    if (sourceParameter.StorageType == StorageType.Double)
                        targetParameter.Set(targetParameterPreparing.CustomNumericValue);
                    else
                        targetParameter.Set((int)targetParameterPreparing.CustomNumericValue);
                }
            }
        }
    }
}
