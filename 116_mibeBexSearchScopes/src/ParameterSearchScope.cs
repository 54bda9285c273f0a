using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace mibeBex.SearchScopes
{
	/// <summary>
	/// Keeps a per-scope record of type parameter writes, keyed by type id, with parameter id and
	/// new value pairs.
	/// </summary>
	public abstract class ParameterSearchScope : SearchScope
	{
		private readonly Dictionary<ElementId, List<Tuple<ElementId, string>>> _processedTypeParameters =
			new Dictionary<ElementId, List<Tuple<ElementId, string>>>();

		/// <summary> Установка значения параметра </summary>
		/// <param name="parameter">Параметр</param>
		/// <param name="newValue">Новое значение</param>
		/// <param name="isInstanceParameter">Признак экземплярного параметра</param>
		/// <param name="typeId">ID типа, если это параметр типа</param>
		protected void ReplaceInParameter(Parameter parameter, string newValue, bool isInstanceParameter, ElementId typeId)
		{
			// Instance parameters are written every time with no bookkeeping.
			if (isInstanceParameter)
			{
				parameter.Set(newValue);
				return;
			}

			// Типовые параметры в Revit следует менять лишь один раз
			if (_processedTypeParameters.TryGetValue(typeId, out var processedList))
			{
				// Many instances can share one type, so the same parameter and value pair on a
				// type is written only once.
				if (processedList.Any(t => t.Item1 == parameter.Id && t.Item2 == newValue))
					return;
			}

			// The pair is recorded before the write, so a failing Set still counts as processed
			// until the record is cleared.
			if (_processedTypeParameters.TryGetValue(typeId, out var list))
				list.Add(new Tuple<ElementId, string>(parameter.Id, newValue));
			else
				_processedTypeParameters.Add(typeId, new List<Tuple<ElementId, string>> { new Tuple<ElementId, string>(parameter.Id, newValue) });
			parameter.Set(newValue);
		}

		/// <summary> Все возможные параметры для замены </summary>
		protected IEnumerable<Parameter> GetAllowableParameters(Element element, bool includeSystemParameters)
		{
			// A null element yields no parameters.
			if (element == null)
				yield break;
			// Первое - все нередактируемые и нестроковые параметры не обрабатываются
			foreach (Parameter parameter in element.Parameters.OfType<Parameter>()
				.Where(p => !p.IsReadOnly && p.StorageType == StorageType.String))
			{
				// Далее если включены системные параметры, то проверка не нужна и возвращаем параметр
				// А если нет, то возвращаем только параметр, не являющийся Built-In параметром

				if (includeSystemParameters)
					yield return parameter;
				else
				{
					// When system parameters are excluded, only parameters whose definition
					// reports INVALID as the built-in parameter are returned.
					if (parameter.Definition is InternalDefinition definition &&
						definition.BuiltInParameter == BuiltInParameter.INVALID)
						yield return parameter;
				}
			}
		}

		/// <summary> Поиск параметра по введённой в настройках строке </summary>
		/// <param name="parameter"></param>
		/// <param name="parameterIdentifier"></param>
		/// <returns></returns>
		protected bool IsMatchParameter(Parameter parameter, string parameterIdentifier)
		{
			// An empty identifier matches every parameter.
			if (string.IsNullOrEmpty(parameterIdentifier))
				return true;
			// A GUID identifier matches only shared parameters with that GUID.
			if (Guid.TryParse(parameterIdentifier, out var parameterGuid)
				&& parameter.IsShared
				&& parameter.GUID == parameterGuid)
				return true;
			// A built-in enum name matches only non-shared parameters with that built-in
			// parameter.
			if (Enum.TryParse<BuiltInParameter>(parameterIdentifier, out var builtInParameter)
				&& !parameter.IsShared
				&& parameter.Definition is InternalDefinition definition
				&& definition.BuiltInParameter == builtInParameter)
				return true;
			// As a fallback the identifier is compared to the parameter name, ignoring case.
			return parameter.Definition.Name.Equals(parameterIdentifier, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Clears the record of written type parameters, so later writes of the same pair happen
		/// again.
		/// </summary>
		protected void ClearProcessedTypeParameters()
		{
			_processedTypeParameters.Clear();
		}
	}
}
