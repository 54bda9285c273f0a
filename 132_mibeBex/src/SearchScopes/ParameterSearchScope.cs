namespace mibeBex.SearchScopes;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;

/// <summary>
/// Поисковая область со странаницей параметров
/// </summary>
public abstract class ParameterSearchScope : SearchScope
{
    /// <summary>
    /// Keyed by type Id, each entry lists parameter Id and value pairs already written, so a type
    /// shared by many instances is set once per value.
    /// </summary>
    private readonly Dictionary<ElementId, List<Tuple<ElementId, string>>> _processedTypeParameters = new();

    /// <summary>
    /// Заменяет значение параметра
    /// </summary>
    /// <param name="parameter">Параметр</param>
    /// <param name="newValue">Новое значение</param>
    /// <param name="isInstanceParameter">Это - параметр экземпляра</param>
    /// <param name="typeId">Id типоразмера</param>
    protected void ReplaceInParameter(Parameter parameter, string newValue, bool isInstanceParameter, ElementId typeId)
    {
        // Instance values belong to one element, so they are always written without any
        // bookkeeping.
        if (isInstanceParameter)
        {
            parameter.Set(newValue);
        }
        else
        {
            // A repeat of the same parameter and value on this type is skipped; writing a
            // different value still goes through.
            if (_processedTypeParameters.TryGetValue(typeId, out var elIdAndValues) &&
                elIdAndValues.Any(t => t.Item1 == parameter.Id && t.Item2 == newValue))
                return;

            if (_processedTypeParameters.TryGetValue(typeId, out var list))
                list.Add(new Tuple<ElementId, string>(parameter.Id, newValue));
            else
                _processedTypeParameters.Add(typeId, new List<Tuple<ElementId, string>>
                {
                    new(parameter.Id, newValue)
                });

            parameter.Set(newValue);
        }
    }

    /// <summary>
    /// Gets writable parameters for element of type "String" with "None" UnitType.
    /// </summary>
    /// <param name="element">Instance of element</param>
    /// <param name="includeSystemParameters">Include system or not system instance parameters</param>
    protected IEnumerable<Parameter> GetAllowableParameters(Element element, bool includeSystemParameters)
    {
        if (element == null)
            yield break;

        foreach (var parameter in element.Parameters
                     .OfType<Parameter>()
                     .Where(p => !p.IsReadOnly && p.StorageType == StorageType.String))
        {
            if (includeSystemParameters)
            {
                yield return parameter;
            }
            else
            {
                // Without system parameters only those with no built-in id pass, that is project
                // and shared parameters.
                if (parameter.Definition is InternalDefinition internalDefinition &&
                    internalDefinition.BuiltInParameter == BuiltInParameter.INVALID)
                {
                    yield return parameter;
                }
            }
        }
    }

    /// <summary>
    /// Match element parameter
    /// </summary>
    /// <param name="parameter">Instance of Revit parameter for check</param>
    /// <param name="parameterIdentifier">Parameter identifier</param>
    /// <returns>True if parameter match</returns>
    protected bool IsMatchParameter(Parameter parameter, string parameterIdentifier)
    {
        // An empty identifier means no parameter filter, so every parameter matches.
        if (string.IsNullOrEmpty(parameterIdentifier))
            return true;

        // A GUID identifier matches only shared parameters with that GUID; a non-shared parameter
        // falls through to the later checks.
        if (Guid.TryParse(parameterIdentifier, out var sharedParameterGuid) && 
            parameter.IsShared && 
            parameter.GUID == sharedParameterGuid)
            return true;

        // Enum parsing also accepts numeric strings, so a plain number can match a built-in
        // parameter by its value.
        if (Enum.TryParse(parameterIdentifier, out BuiltInParameter builtInParameter) && 
            !parameter.IsShared &&
            parameter.Definition is InternalDefinition internalDefinition &&
            internalDefinition.BuiltInParameter == builtInParameter)
            return true;

        // Name matching ignores case, so it can match several parameters with the same name in
        // different case.
        if (parameter.Definition.Name.Equals(parameterIdentifier, StringComparison.OrdinalIgnoreCase))
            return true;
        
        return false;
    }

    /// <summary>
    /// Очищает список обработанных параметров типоразмера
    /// </summary>
    protected void ClearProcessedTypeParameters()
    {
        // Must be cleared between replace runs, otherwise type values written earlier would block
        // identical values later.
        _processedTypeParameters.Clear();
    }
}
