/*
 * Indexes parameter wrappers for lookup by one identifier string that may be a GUID, a
 * BuiltInParameter name or a parameter name. Fill stores every wrapper in order and builds the
 * GUID and built-in indexes at construction, keeping the first wrapper for each key. The name
 * index is built only on the first lookup that reaches it. The indexer tries GUID, then built-in,
 * then name, and parsed identifiers are cached in a static dictionary shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using belviRex.Models.Wrappers;

namespace belviRex.Models.Collections
{
    internal class ParameterCollection : IEnumerable<IParameter>
    {
        /// <summary>
        /// Cache of all parameter wrappers in the collection.
        /// </summary>
        private readonly List<IParameter> _parameterWrappers;

        /// <summary>
        /// Кэш параметров, доступных по GUID.
        /// </summary>
        private readonly Dictionary<Guid, IParameter> _parametersByGuid;

        /// <summary>
        /// Кэш built-in параметров модели.
        /// </summary>
        private readonly Dictionary<BuiltInParameter, IParameter> _parameterByBuiltIn;

        /// <summary>
        /// Parameters cache available by name.
        /// </summary>
        private Dictionary<string, IParameter> _parameterByName;
        
        /// <summary>
        /// Cache of duplicated parameter names
        /// </summary>
        private HashSet<string> _duplicatedNames;
        
        /// <summary>
        /// Shared by every instance and never cleared, so it grows by one entry per distinct
        /// identifier string seen; keys compare ordinally.
        /// </summary>
        private static readonly Dictionary<string, ParsedIdentifier> ParsedIdentifiers =
            new Dictionary<string, ParsedIdentifier>(StringComparer.Ordinal);

        /// <summary>
        /// Parsed form of one identifier; each part is null when the string did not parse as that
        /// kind.
        /// </summary>
        private readonly struct ParsedIdentifier
        {
            public ParsedIdentifier(Guid? guid, BuiltInParameter? builtInParameter)
            {
                Guid = guid;
                BuiltInParameter = builtInParameter;
            }

            public Guid? Guid { get; }
            
            public BuiltInParameter? BuiltInParameter { get; }
        }
        
        private ParameterCollection()
        {
            _parameterWrappers = new List<IParameter>();
            _parametersByGuid = new Dictionary<Guid, IParameter>();
            _parameterByBuiltIn = new Dictionary<BuiltInParameter, IParameter>();
        }

        public ParameterCollection(IEnumerable<Parameter> parameters)
            : this()
        {
            Fill(parameters.Select(p => new ParameterWrapper(p)));
        }
        
        public ParameterCollection(IEnumerable<IParameter> parameters)
            : this()
        {
            Fill(parameters);
        }

        /// <summary>
        /// Negative ids are wrapped directly as subelement parameters. Any other id must resolve in
        /// the connection's document to a ParameterElement, or ArgumentException is thrown, and
        /// because Fill enumerates at once this happens during construction.
        /// </summary>
        public ParameterCollection(SubelementWrapper subelementWrapper, IEnumerable<ElementId> parameterIds)
            : this()
        {
            var doc = subelementWrapper.Connection.Document;
            Fill(parameterIds
                .Select(id =>
                {
                    if (id.IsNegative())
                        return new SubelementParameterWrapper(id, subelementWrapper);
                    
                    if (doc.GetElement(id) is ParameterElement paramElement)
                        return new SubelementParameterWrapper(paramElement, subelementWrapper);

                    throw new ArgumentException("Failed determinate parameter of Subelement");
                }));
        }

        /// <summary>
        /// Returns the first parameter that match identifier in the collection.
        /// </summary>
        /// <param name="identifier">
        /// Parameter GUID, built-in parameter name or parameter name
        /// </param>
        /// <returns>Null, if has no match</returns>
        public IParameter this[string identifier]
        {
            get
            {
                if (identifier is null)
                    return null;

                // A GUID or built-in value that parses but is not in this collection does not end
                // the search, so the same string is still tried as a name.
                var parsed = GetParsedIdentifier(identifier);
                if (parsed.Guid.HasValue && _parametersByGuid.TryGetValue(parsed.Guid.Value, out var exact))
                    return exact;

                if (parsed.BuiltInParameter.HasValue &&
                    _parameterByBuiltIn.TryGetValue(parsed.BuiltInParameter.Value, out var builtIn))
                    return builtIn;

                // A name shared by conflicting parameters throws with a localized message rather
                // than picking one; names are compared case-sensitively.
                EnsureNameIndex();
                if (_duplicatedNames.Contains(identifier))
                {
                    throw new ArgumentException(string.Format(Language.GetItem("err81"), identifier));
                }

                return _parameterByName.TryGetValue(identifier, out var parameter) ? parameter : null;
            }
        }
        
        private static ParsedIdentifier GetParsedIdentifier(string identifier)
        {
            if (ParsedIdentifiers.TryGetValue(identifier, out var parsedIdentifier))
                return parsedIdentifier;

            // Enum.TryParse here is case-sensitive and also accepts numeric strings, so "123"
            // yields a BuiltInParameter value even if no member has it.
            var guid = Guid.TryParse(identifier, out var parsedGuid) ? parsedGuid : (Guid?)null;
            var builtInParameter = Enum.TryParse(identifier, out BuiltInParameter parsedBuiltInParameter)
                ? parsedBuiltInParameter
                : (BuiltInParameter?)null;

            parsedIdentifier = new ParsedIdentifier(guid, builtInParameter);
            ParsedIdentifiers[identifier] = parsedIdentifier;
            return parsedIdentifier;
        }

        public IEnumerator<IParameter> GetEnumerator() => _parameterWrappers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Every wrapper goes into the list, including repeats. Guid.Empty and
        /// BuiltInParameter.INVALID are not indexed, and when a key was seen before, the earlier
        /// wrapper stays.
        /// </summary>
        private void Fill(IEnumerable<IParameter> parameters)
        {
            foreach (var wrapper in parameters)
            {
                _parameterWrappers.Add(wrapper);
                if (wrapper.Guid != Guid.Empty && !_parametersByGuid.ContainsKey(wrapper.Guid))
                {
                    _parametersByGuid.Add(wrapper.Guid, wrapper);
                }

                if (wrapper.BuiltInParameter != BuiltInParameter.INVALID && !_parameterByBuiltIn.ContainsKey(wrapper.BuiltInParameter))
                {
                    _parameterByBuiltIn.Add(wrapper.BuiltInParameter, wrapper);
                }
            }
        }
        
        /// <summary>
        /// Builds the name index once, walking all wrappers in order; parameters with a null name
        /// are left out of it.
        /// </summary>
        private void EnsureNameIndex()
        {
            if (_parameterByName is not null)
                return;

            _parameterByName = new Dictionary<string, IParameter>(StringComparer.Ordinal);
            _duplicatedNames = new HashSet<string>(StringComparer.Ordinal);

            foreach (var parameter in _parameterWrappers)
            {
                var name = parameter.Name;
                if (name is null || _duplicatedNames.Contains(name))
                    continue;

                if (!_parameterByName.TryGetValue(name, out var existingParameter))
                {
                    _parameterByName.Add(name, parameter);
                    continue;
                }

                // Two built-in parameters with one name keep the first. Any other clash removes
                // the name and records it as duplicated, and later parameters with that name are
                // skipped. For example, built-in Width then shared Width makes Width a duplicate,
                // while two built-in Area parameters keep the first.
                if (IsBuiltIn(existingParameter) && IsBuiltIn(parameter))
                {
                    continue;
                }

                _parameterByName.Remove(name);
                _duplicatedNames.Add(name);
            }
        }
        
        private static bool IsBuiltIn(IParameter parameter) =>
            parameter.BuiltInParameter != BuiltInParameter.INVALID;
    }
}
