/*
 * Computes an algorithm group key, and optionally a sort value, from a GroupKey's formula text.
 * The constructor compiles the value text, and the sort text when sorting is on, into Part
 * objects. Each Part is either a bare $[name] or @[name] parameter read or a full Expression. It
 * also builds one Readers set whose source and target delegates forward to two fields. GetKey and
 * GetSortValue go through Evaluate, which stores the caller's delegates in those fields before
 * each evaluation, so the Readers always use the delegates of the current call.
 */
namespace belviRex.Formula
{
    using System;
    using System.Text.RegularExpressions;
    using Autodesk.Revit.DB;
    using global::Expression.Core.Enums;
    using global::Expression.Core.Expression;
    using ModPlusAPI;
    using Models;
    using Models.Wrappers;
    using Services;

    /// <summary>
    /// Formula expression used to calculate an algorithm group key
    /// </summary>
    internal sealed class GroupKeyExpression
    {
        /// <summary>
        /// Prefixed to the formula text so the Expression receives an assignment: Round(@[Width])
        /// becomes $[GROUP_KEY]=Round(@[Width]). The key text itself holds only the right-hand
        /// side.
        /// </summary>
        private const string SyntheticAssignment = "$[GROUP_KEY]=";

        /// <summary>
        /// Matches text that is nothing but one $[name] reference with optional surrounding
        /// whitespace, and group 1 is the name, which cannot contain ]. For "  $[Mark] " it
        /// captures Mark.
        /// </summary>
        private static readonly Regex TargetParameterPattern =
            new Regex(@"^\s*\$\[([^\]]+)\]\s*$");

        private static readonly Regex SourceParameterPattern =
            new Regex(@"^\s*@\[([^\]]+)\]\s*$");

        private readonly GroupKey _groupKey;
        private readonly double _numericTolerance;
        private readonly Part _valuePart;
        private readonly Part _sortPart;
        private readonly Readers _readers;
        /// <summary>
        /// Set by Evaluate before every evaluation and read by the closures in _readers. Before the
        /// first GetKey or GetSortValue call they are null.
        /// </summary>
        private Func<string, bool, string> _sourceValueReader;
        private Func<string, bool, string> _targetValueReader;

        private readonly CurrentViewParameterReader _currentViewParameterReader = new CurrentViewParameterReader();

        /// <summary>
        /// The tolerance is read before the empty check, so expressionOptions must be non-null even
        /// for a null key. A null or empty key leaves both parts, InvalidMessage and _readers null,
        /// and makes IsEmpty true.
        /// </summary>
        public GroupKeyExpression(GroupKey groupKey, ExpressionOptions expressionOptions, bool hasSourceElement,
            RevitProjectData revitProjectData = null)
        {
            _groupKey = groupKey;
            _numericTolerance = expressionOptions.NumericMatchTolerance;

            if (groupKey == null || groupKey.IsEmpty)
                return;

            _valuePart = new Part(groupKey.Value, expressionOptions, hasSourceElement);
            // A blank SortValue falls back to the value text: with Sort on and SortValue " ",
            // sorting uses the same formula as the key.
            var sortValue = string.IsNullOrWhiteSpace(groupKey.SortValue) ? groupKey.Value : groupKey.SortValue;
            _sortPart = groupKey.Sort ? new Part(sortValue, expressionOptions, hasSourceElement) : null;
            // The value part's error takes precedence, so the sort part's error is reported only
            // when the value part compiled.
            InvalidMessage = _valuePart.InvalidMessage ?? _sortPart?.InvalidMessage;

            // Only parameter values, existence checks and the current view parameter are
            // supported. Every other reader (HasValue, mirroring, orientation, Z, axis angle,
            // document title and Excel lookups) throws the err90 message, so a key formula that
            // uses one fails when it is evaluated.
            _readers = new Readers
            {
                SourceParameterValueReader = new ParameterValueReader((identifier, asValueString) =>
                    _sourceValueReader(identifier, asValueString) ?? throw ParameterNotFound(identifier)),
                TargetParameterValueReader = new ParameterValueReader((identifier, asValueString) =>
                    _targetValueReader(identifier, asValueString) ?? throw ParameterNotFound(identifier)),
                ProjectParameterValueReader = new ParameterValueReader((identifier, asValueString) =>
                {
                    // Without project data the lookup yields null, and the err124 message is
                    // thrown with the identifier, just as when the lookup itself returns null.
                    string v = revitProjectData?.GetProjectParameterValue(identifier, asValueString);
                    return v ?? throw new Exception(string.Format(Language.GetItem("err124"), identifier));
                }),
                GlobalParameterValueReader = new ParameterValueReader((identifier, asValueString) =>
                {
                    // Global parameters follow the same rule with the err125 message.
                    string v = revitProjectData?.GetGlobalParameterValue(identifier, asValueString);
                    return v ?? throw new Exception(string.Format(Language.GetItem("err125"), identifier));
                }),
                SourceParameterExistsReader = new ParameterExistsReader(identifier =>
                    _sourceValueReader(identifier, false) != null ? "TRUE_VALUE" : "FALSE_VALUE"),
                TargetParameterExistsReader = new ParameterExistsReader(identifier =>
                    _targetValueReader(identifier, false) != null ? "TRUE_VALUE" : "FALSE_VALUE"),
                ProjectParameterExistsReader = new ParameterExistsReader(identifier =>
                    revitProjectData?.GetProjectParameter(identifier) != null ? "TRUE_VALUE" : "FALSE_VALUE"),
                GlobalParameterExistsReader = new ParameterExistsReader(identifier =>
                    revitProjectData?.GetGlobalParameter(identifier) != null ? "TRUE_VALUE" : "FALSE_VALUE"),
                SourceParameterHasValueReader = new ParameterHasValueReader(identifier =>
                    throw new Exception(Language.GetItem("err90"))),
                TargetParameterHasValueReader = new ParameterHasValueReader(identifier =>
                    throw new Exception(Language.GetItem("err90"))),
                ProjectParameterHasValueReader = new ParameterHasValueReader(identifier =>
                    throw new Exception(Language.GetItem("err90"))),
                GlobalParameterHasValueReader = new ParameterHasValueReader(identifier =>
                    throw new Exception(Language.GetItem("err90"))),
                CurrentViewParameterValueReader =
                    new CurrentViewParameterValueReader(_currentViewParameterReader.GetParameterValue),
                SourceFamilyInstanceMirrored = new FamilyInstanceMirrored(() =>
                    throw new Exception(Language.GetItem("err90"))),
                TargetFamilyInstanceMirrored = new FamilyInstanceMirrored(() =>
                    throw new Exception(Language.GetItem("err90"))),
                SourceFamilyInstanceOrientation = new FamilyInstanceOrientationReader(_ =>
                    throw new Exception(Language.GetItem("err90"))),
                TargetFamilyInstanceOrientation = new FamilyInstanceOrientationReader(_ =>
                    throw new Exception(Language.GetItem("err90"))),
                TargetElementZ = new ElementZ(_ => throw new Exception(Language.GetItem("err90"))),
                SourceElementZ = new ElementZ(_ => throw new Exception(Language.GetItem("err90"))),
                TargetElementAxisAngle = new ElementAxisAngle(() => throw new Exception(Language.GetItem("err90"))),
                DocumentTitleReader = new DocumentTitleReader(() => throw new Exception(Language.GetItem("err90"))),
                ExcelCellValueReader = new ExcelCellValueReader(_ => throw new Exception(Language.GetItem("err90"))),
                ExcelConditionCellValueReader =
                    new ExcelConditionCellValueReader((_, _, _) => throw new Exception(Language.GetItem("err90"))),
                ExcelLineValuesReader = new ExcelLineValuesReader((_, _, _, _) =>
                    throw new Exception(Language.GetItem("err90")))
            };
        }

        /// <summary>
        /// Used by the reader closures and by Part.Evaluate, so a null source or target read always
        /// gives the err127 message formatted with the identifier.
        /// </summary>
        private static Exception ParameterNotFound(string parameterIdentifier) =>
            new Exception(string.Format(Language.GetItem("err127"), parameterIdentifier));

        public bool IsEmpty => _valuePart == null;

        public string InvalidMessage { get; }

        public bool NeedSortValue => _sortPart != null;

        public GroupKey GroupKey => _groupKey;

        public string GetKey(Func<string, bool, string> sourceValueReader, Func<string, bool, string> targetValueReader)
        {
            return GetKey(sourceValueReader, targetValueReader, out _);
        }

        /// <summary>
        /// Evaluates the value part and normalizes it with the numeric tolerance. displayValue is
        /// the trimmed raw value only when the key is non-empty; otherwise it stays empty,
        /// including for an empty GroupKey.
        /// </summary>
        public string GetKey(Func<string, bool, string> sourceValueReader, Func<string, bool, string> targetValueReader,
            out string displayValue)
        {
            displayValue = string.Empty;
            if (_valuePart == null)
                return string.Empty;

            var value = Evaluate(_valuePart, sourceValueReader, targetValueReader);
            var key = _groupKey.Normalize(value, _numericTolerance);
            if (!string.IsNullOrEmpty(key))
                displayValue = value.Trim();
            return key;
        }

        public string GetSortValue(Func<string, bool, string> sourceValueReader,
            Func<string, bool, string> targetValueReader)
        {
            // Returns null rather than an empty string when there is no sort part, so callers can
            // tell "no sorting" apart from an empty sort value.
            return _sortPart == null
                ? null
                : Evaluate(_sortPart, sourceValueReader, targetValueReader);
        }

        private string Evaluate(Part part, Func<string, bool, string> sourceValueReader,
            Func<string, bool, string> targetValueReader)
        {
            // A null delegate is replaced by one that returns an empty string, so GetKey(reader,
            // null) on $[Mark] yields "" instead of a not-found error.
            _sourceValueReader = sourceValueReader ?? ((_, _) => string.Empty);
            _targetValueReader = targetValueReader ?? ((_, _) => string.Empty);
            return part.Evaluate(_readers, _sourceValueReader, _targetValueReader);
        }

        private sealed class Part
        {
            private readonly string _parameterIdentifier;
            private readonly bool _fromSource;
            private readonly Expression _expression;

            public Part(string text, ExpressionOptions expressionOptions, bool hasSourceElement)
            {
                // The target shortcut is tried first, and a source shortcut is taken only when a
                // source element exists. Otherwise @[name] is compiled as a formula.
                var targetMatch = TargetParameterPattern.Match(text);
                if (targetMatch.Success)
                {
                    _parameterIdentifier = targetMatch.Groups[1].Value;
                    return;
                }

                var sourceMatch = SourceParameterPattern.Match(text);
                if (sourceMatch.Success && hasSourceElement)
                {
                    _parameterIdentifier = sourceMatch.Groups[1].Value;
                    _fromSource = true;
                    return;
                }

                _expression = new Expression(
                    SyntheticAssignment + text, expressionOptions, false, false, hasSourceElement, false);
                // Compile errors are recorded in InvalidMessage rather than thrown here.
                if (!_expression.IsValid)
                    InvalidMessage = _expression.InvalidMessage;
            }

            public string InvalidMessage { get; }

            public string Evaluate(Readers readers, Func<string, bool, string> sourceValueReader,
                Func<string, bool, string> targetValueReader)
            {
                if (_parameterIdentifier != null)
                {
                    // Direct reads pass asValueString as false, and a null result is treated as a
                    // missing parameter.
                    var value = _fromSource
                        ? sourceValueReader(_parameterIdentifier, false)
                        : targetValueReader(_parameterIdentifier, false);
                    return value ?? throw ParameterNotFound(_parameterIdentifier);
                }

                // An invalid expression evaluates to an empty string instead of throwing, so
                // callers must check InvalidMessage to detect it.
                return _expression.IsValid ? _expression.GetResult(readers, false, null) : string.Empty;
            }
        }
    }
}
