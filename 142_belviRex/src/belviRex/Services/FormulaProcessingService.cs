/*
 * Runs every expression of one formula against a pair of elements, either a source/target element
 * pair or a connection/subelement pair, and either writes each result to a parameter or collects
 * it for a later write-back. Both public Process overloads feed a shared loop that builds one
 * ExpressionProcessResult per expression and turns any thrown exception into an Exception result.
 * Each ProcessExpression call stores the pair in fields, clears the per-pass read caches and
 * evaluates the expression through a lazily built Readers set whose delegates read those fields.
 * As an IGroupScope, Evaluate lets an expression evaluate a body once for each donor of the
 * current group, swapping the pair fields for each donor and then restoring them. Invoke counters,
 * the memory of direct source writes and the read caches live on the instance and carry over
 * between Process calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Expression.Core;
using Expression.Core.Enums;
using Expression.Core.Expression;
using ModPlusAPI;
using belviRex.Enums;
using belviRex.Formula;
using belviRex.Models;
using belviRex.Models.Wrappers;

namespace belviRex.Services
{
    /// <summary>
    /// One instance keeps its invoke counters and its memory of direct source writes across all
    /// Process calls made on it, so the results for later pairs can depend on earlier ones.
    /// </summary>
    internal class FormulaProcessingService : IGroupScope
    {
        private readonly SetParameterService _setParameterService;
        private readonly RevitProjectData _revitProjectData;
        /// <summary>
        /// Passed to GetExpressions, and makes ResolveRole reject GroupDonorRole.Auto, because with
        /// a source element the Auto role does not name a single donor.
        /// </summary>
        private readonly bool _hasSourceElement;
        /// <summary>
        /// When true, each result receives the expression's PlayResults lines, plus a check summary
        /// and the exception text where they apply.
        /// </summary>
        private readonly bool _usePlayResults;
        /// <summary>
        /// When true, elements from links are not rejected with the UnableSetTo… results, and
        /// processing continues toward the parameter write.
        /// </summary>
        private readonly bool _checkState;
        private readonly bool _skipCheckOnlyExpressions;
        /// <summary>
        /// Maps an expression's PositionInFormula to how many times it has produced a Set result,
        /// starting from 1; the count is copied into Options.InvokeIndex before each evaluation.
        /// </summary>
        private readonly Dictionary<int, int> _expressionsInvokeIndexes;
        /// <summary>
        /// Maps (source SpecialId, expression) to the last value written by direct source
        /// assignment; IsRepeatedSourceAssignment reads and updates it.
        /// </summary>
        private readonly Dictionary<(string, Formula.Expression), string> _directSourceAssignments;
        /// <summary>
        /// Built once with ToList, so every pair reuses the same Expression instances; their
        /// Options are changed for each call, and AccumulateWriteBackValue matches them by
        /// reference.
        /// </summary>
        private readonly List<Formula.Expression> _expressions;

        /// <summary>
        /// These four fields make up the current pair. ProcessExpression and ApplyPair set them,
        /// and the reader lambdas read them when they run, not when they are built.
        /// </summary>
        private ElementWrapper? _sourceElement;
        private ElementWrapper? _targetElement;
        private ConnectionWrapper? _connection;
        private SubelementWrapper? _subelement;
        /// <summary>
        /// Supplies the position for the group cache key in Evaluate and the Options for Excel
        /// condition lookups.
        /// </summary>
        private Formula.Expression? _currentExpression;
        /// <summary>
        /// Built on first use by ElementReaders or SubelementReaders and then reused for every
        /// later pair.
        /// </summary>
        private Readers? _elementReaders;
        private Readers? _subelementReaders;
        /// <summary>
        /// One instance is shared by both reader sets.
        /// </summary>
        private readonly CurrentViewParameterReader _currentViewParameterReader;

        public FormulaProcessingService(
            IXLWorksheet? worksheet,
            string? dataSourceProblem,
            Formula.Formula formula,
            SetParameterService setParameterService,
            RevitProjectData revitProjectData,
            bool hasSourceElement,
            bool usePlayResults,
            bool checkState,
            bool writePlayResults,
            bool skipCheckOnlyExpressions)
        {
            _worksheet = worksheet;
            _dataSourceProblem = dataSourceProblem;
            _setParameterService = setParameterService;
            _revitProjectData = revitProjectData;
            _hasSourceElement = hasSourceElement;
            _usePlayResults = usePlayResults;
            _checkState = checkState;
            _skipCheckOnlyExpressions = skipCheckOnlyExpressions;
            _expressionsInvokeIndexes = new Dictionary<int, int>();
            _directSourceAssignments = new Dictionary<(string, Formula.Expression), string>();
            // The expression list depends on hasSourceElement and writePlayResults, so it is fixed
            // for the whole life of the instance.
            _expressions = formula.GetExpressions(hasSourceElement, writePlayResults).ToList();
            _currentViewParameterReader = new CurrentViewParameterReader();
        }

        // Сведения о проходах по группе (null вне группы)
        public GroupContext? CurrentGroup { get; set; }
        /// <summary>
        /// Set by ApplyPair while Evaluate walks the donors, and restored afterwards; CurrentIndex
        /// uses its TargetId.
        /// </summary>
        public GroupPair? CurrentPair { get; set; }

        /// <summary>
        /// Вне группы — одно значение для текущего донора, иначе список значений
        /// по одному на каждого донора выбранной роли. Результаты кешируются в группе
        /// </summary>
        public List<string> Evaluate(GroupDonorRole role, string body, Func<string> evaluateForCurrentDonor)
        {
            // The role is resolved before the group check, so Auto with a source element throws
            // even when no group is active.
            var resolvedRole = ResolveRole(role);
            if (CurrentGroup == null)
            {
                return new List<string> { evaluateForCurrentDonor() };
            }

            // The key joins the expression position, the numeric role and the body text; for
            // example, position 3 gives "3~<role number>~<body>". The same body in another
            // expression or for another role is therefore cached separately.
            var key = $"{_currentExpression!.PositionInFormula}~{(int)resolvedRole}~{body}";
            // A cache hit returns the same list instance that was stored, without evaluating
            // anything for the donors again.
            if (CurrentGroup.TryGetValues(key, out var cached))
                return cached;

            // Выражение исполняется синхронно и проход возвращается к текущей паре —
            // состояние ставим обратно, чтобы запись текущей привязки не сбилась
            var previousSource = _sourceElement;
            // All four pair fields and CurrentPair are saved, because ApplyPair overwrites either
            // the element fields or the connection fields, depending on the donor.
            var previousTarget = _targetElement;
            var previousConnection = _connection;
            var previousSubelement = _subelement;
            var previousPair = CurrentPair;
            var values = new List<string>();
            try
            {
                foreach (var donor in CurrentGroup.GetDonors(resolvedRole))
                {
                    // ApplyPair also clears the read caches, so each donor's parameters are read
                    // fresh and are not served from the previous donor's values.
                    ApplyPair(donor);
                    values.Add(evaluateForCurrentDonor());
                }
            }
            finally
            {
                // Restoring in finally means the outer pair comes back even when a donor throws;
                // PrepareCurrentPair then clears the caches that the donors filled, so later reads
                // return the outer pair's values.
                _sourceElement = previousSource;
                _targetElement = previousTarget;
                _connection = previousConnection;
                _subelement = previousSubelement;
                CurrentPair = previousPair;
                PrepareCurrentPair();
            }

            // Values are stored only after every donor has been evaluated; if one donor throws,
            // nothing is cached and the next call evaluates all donors again.
            CurrentGroup.StoreValues(key, values);
            return values;
        }

        /// <summary>
        /// Outside a group the count is 1, matching the single value that Evaluate returns in that
        /// case.
        /// </summary>
        public int GetCount(GroupDonorRole role) => CurrentGroup?.GetCount(ResolveRole(role)) ?? 1;

        /// <summary>
        /// Номер текущего ряда группы (1 у пары без группы)
        /// </summary>
        public int CurrentIndex => CurrentGroup?.GetTargetIndex(CurrentPair?.TargetId) ?? 1;

        /// <summary>
        /// An explicit role is returned unchanged; Auto maps to Target only when there is no source
        /// element, and otherwise throws err89.
        /// </summary>
        private GroupDonorRole ResolveRole(GroupDonorRole role)
        {
            if (role != GroupDonorRole.Auto)
                return role;
            if (_hasSourceElement)
                throw new Exception(Language.GetItem("err89"));

            // Для выделенной пары Target — единственная запись
            return GroupDonorRole.Target;
        }

        /// <summary>
        /// A subelement pair replaces only the connection and subelement fields, and an element
        /// pair replaces only the source and target fields; the other two fields keep their old
        /// values.
        /// </summary>
        private void ApplyPair(GroupPair pair)
        {
            CurrentPair = pair;
            if (pair.IsSubelementPair)
            {
                _connection = pair.Connection;
                _subelement = pair.Subelement;
            }
            else
            {
                _sourceElement = pair.SourceElement!;
                _targetElement = pair.TargetElement!;
            }

            PrepareCurrentPair();
        }

        private readonly IXLWorksheet? _worksheet;
        private readonly string? _dataSourceProblem;
        /// <summary>
        /// The missing-worksheet error is raised only when an Excel reader actually runs. Its
        /// message is _dataSourceProblem if that was given, otherwise err62.
        /// </summary>
        private IXLWorksheet DataSourceWorksheet => _worksheet ?? throw new Exception(_dataSourceProblem ?? Language.GetItem("err62"));

        /// <summary>
        /// Reader set for element pairs. The four value readers go through Cached, so each pass
        /// reads a parameter once. HasValue readers throw when the parameter is missing, while
        /// Exists readers return FALSE_VALUE for it; boolean answers are the TRUE_VALUE and
        /// FALSE_VALUE strings.
        /// </summary>
        private Readers ElementReaders => _elementReaders ??= new Readers
        {
            SourceParameterValueReader = Cached((identifier, asValueString) =>
                _sourceElement!.GetParameterValue(identifier, asValueString) ?? throw ElementParameterNotFound(_sourceElement!, identifier)),
            TargetParameterValueReader = Cached((identifier, asValueString) =>
                _targetElement!.GetParameterValue(identifier, asValueString) ?? throw ElementParameterNotFound(_targetElement!, identifier)),
            ProjectParameterValueReader = Cached((identifier, asValueString) =>
                _revitProjectData.GetProjectParameterValue(identifier, asValueString) ?? throw ProjectParameterNotFound(identifier)),
            GlobalParameterValueReader = Cached((identifier, asValueString) =>
                _revitProjectData.GetGlobalParameterValue(identifier, asValueString) ?? throw GlobalParameterNotFound(identifier)),
            SourceParameterHasValueReader =
                identifier => GetHasValue(_sourceElement!.GetParameter(identifier) ?? throw ElementParameterNotFound(_sourceElement!, identifier)),
            TargetParameterHasValueReader =
                identifier => GetHasValue(_targetElement!.GetParameter(identifier) ?? throw ElementParameterNotFound(_targetElement!, identifier)),
            ProjectParameterHasValueReader =
                identifier => GetHasValue(_revitProjectData.GetProjectParameter(identifier) ?? throw ProjectParameterNotFound(identifier)),
            GlobalParameterHasValueReader =
                identifier => GetHasValue(_revitProjectData.GetGlobalParameter(identifier) ?? throw GlobalParameterNotFound(identifier)),
            SourceParameterExistsReader = identifier => GetExists(_sourceElement!.GetParameter(identifier)),
            TargetParameterExistsReader = identifier => GetExists(_targetElement!.GetParameter(identifier)),
            ProjectParameterExistsReader = identifier => GetExists(_revitProjectData.GetProjectParameter(identifier)),
            GlobalParameterExistsReader = identifier => GetExists(_revitProjectData.GetGlobalParameter(identifier)),
            SourceFamilyInstanceMirrored = () => _sourceElement!.IsMirrored() ? "TRUE_VALUE" : "FALSE_VALUE",
            TargetFamilyInstanceMirrored = () => _targetElement!.IsMirrored() ? "TRUE_VALUE" : "FALSE_VALUE",
            SourceFamilyInstanceOrientation = orientation => ToComponents(_sourceElement!.GetFamilyInstanceOrientation(orientation)),
            TargetFamilyInstanceOrientation = orientation => ToComponents(_targetElement!.GetFamilyInstanceOrientation(orientation)),
            TargetElementZ = top => top ? _targetElement!.TopZ : _targetElement!.BottomZ,
            SourceElementZ = top => top ? _sourceElement!.TopZ : _sourceElement!.BottomZ,
            TargetElementAxisAngle = () => _targetElement!.AxisAngleToHorizon,
            DocumentTitleReader = () => _targetElement!.Document.Title,
            CurrentViewParameterValueReader = _currentViewParameterReader.GetParameterValue,
            ExcelCellValueReader = address => ExcelDataService.GetCellValue(DataSourceWorksheet, address),
            ExcelConditionCellValueReader = (conditions, column, conditionMatch) =>
                ExcelDataService.GetCellValue(DataSourceWorksheet, conditions, column, conditionMatch, _currentExpression!.Options),
            ExcelLineValuesReader = (lineKind, line, from, to) => ExcelDataService.GetLineValues(DataSourceWorksheet, lineKind, line, from, to)
        };

        /// <summary>
        /// Reader set for connection/subelement pairs. "Source" reads from the connection and
        /// "target" from the subelement. Mirroring always reports FALSE_VALUE, while orientation
        /// and axis angle throw with the connection id, because these pairs do not support them.
        /// </summary>
        private Readers SubelementReaders => _subelementReaders ??= new Readers
        {
            SourceParameterValueReader = Cached((identifier, asValueString) =>
                _connection!.GetParameterValue(identifier, asValueString) ?? throw ElementParameterNotFound(_connection!, identifier)),
            TargetParameterValueReader = Cached((identifier, asValueString) =>
                _subelement!.GetParameterValue(identifier, asValueString) ?? throw SubelementParameterNotFound(_subelement!, identifier)),
            ProjectParameterValueReader = Cached((identifier, asValueString) =>
                _revitProjectData.GetProjectParameterValue(identifier, asValueString) ?? throw ProjectParameterNotFound(identifier)),
            GlobalParameterValueReader = Cached((identifier, asValueString) =>
                _revitProjectData.GetGlobalParameterValue(identifier, asValueString) ?? throw GlobalParameterNotFound(identifier)),
            SourceParameterHasValueReader =
                identifier => GetHasValue(_connection!.GetParameter(identifier) ?? throw ElementParameterNotFound(_connection!, identifier)),
            TargetParameterHasValueReader =
                identifier => GetHasValue(_subelement!.GetParameter(identifier) ?? throw SubelementParameterNotFound(_subelement!, identifier)),
            ProjectParameterHasValueReader =
                identifier => GetHasValue(_revitProjectData.GetProjectParameter(identifier) ?? throw ProjectParameterNotFound(identifier)),
            GlobalParameterHasValueReader =
                identifier => GetHasValue(_revitProjectData.GetGlobalParameter(identifier) ?? throw GlobalParameterNotFound(identifier)),
            SourceParameterExistsReader = identifier => GetExists(_connection!.GetParameter(identifier)),
            TargetParameterExistsReader = identifier => GetExists(_subelement!.GetParameter(identifier)),
            ProjectParameterExistsReader = identifier => GetExists(_revitProjectData.GetProjectParameter(identifier)),
            GlobalParameterExistsReader = identifier => GetExists(_revitProjectData.GetGlobalParameter(identifier)),
            SourceFamilyInstanceMirrored = () => "FALSE_VALUE",
            TargetFamilyInstanceMirrored = () => "FALSE_VALUE",
            SourceFamilyInstanceOrientation = _ =>
                throw new Exception(string.Format(Language.GetItem("err133"), _connection!.IdString)),
            TargetFamilyInstanceOrientation = _ =>
                throw new Exception(string.Format(Language.GetItem("err133"), $"{_connection!.IdString} ({_subelement!.CategoryName})")),
            TargetElementZ = top => top ? _subelement!.TopZ : _subelement!.BottomZ,
            SourceElementZ = top => top ? _connection!.TopZ : _connection!.BottomZ,
            TargetElementAxisAngle = () =>
                throw new Exception(string.Format(Language.GetItem("err108"), _connection!.IdString)),
            DocumentTitleReader = () => _connection!.Document.Title,
            CurrentViewParameterValueReader = _currentViewParameterReader.GetParameterValue,
            ExcelCellValueReader = address => ExcelDataService.GetCellValue(DataSourceWorksheet, address),
            ExcelConditionCellValueReader = (conditions, column, conditionMatch) =>
                ExcelDataService.GetCellValue(DataSourceWorksheet, conditions, column, conditionMatch, _currentExpression!.Options),
            ExcelLineValuesReader = (lineKind, line, from, to) => ExcelDataService.GetLineValues(DataSourceWorksheet, lineKind, line, from, to)
        };

        /// <summary>
        /// Буфер на проход: переобращения одного параметра дают одинаковое значение,
        /// сбрасывается при подготовке текущей пары. Исключения тоже запоминаются
        /// </summary>
        private sealed class CachedParameterValueReader
        {
            /// <summary>
            /// The uncached reader that is called on a miss; it throws when the parameter cannot be
            /// found.
            /// </summary>
            private readonly ParameterValueReader _read;
            private readonly Dictionary<(string Identifier, bool AsValueString), string> _values =
                new Dictionary<(string Identifier, bool AsValueString), string>();
            /// <summary>
            /// Failed reads are remembered as well, so asking again for a missing parameter in the
            /// same pass rethrows the stored exception without calling _read.
            /// </summary>
            private readonly Dictionary<(string Identifier, bool AsValueString), Exception> _misses =
                new Dictionary<(string Identifier, bool AsValueString), Exception>();

            public CachedParameterValueReader(ParameterValueReader read) => _read = read;

            /// <summary>
            /// Reads check the stored values first, then the stored failures, and only then call
            /// the underlying reader. The key includes asValueString, so the raw and the display
            /// form of one parameter are cached separately.
            /// </summary>
            public string Read(string identifier, bool asValueString)
            {
                var key = (identifier, asValueString);
                if (_values.TryGetValue(key, out var value))
                    return value;
                if (_misses.TryGetValue(key, out var exception))
                    throw exception;

                try
                {
                    value = _read(identifier, asValueString);
                }
                catch (Exception e)
                {
                    _misses[key] = e;
                    // A bare throw keeps the original stack trace after the exception has been
                    // recorded.
                    throw;
                }

                _values[key] = value;
                return value;
            }

            public void Reset()
            {
                _values.Clear();
                _misses.Clear();
            }
        }

        /// <summary>
        /// Every reader created through Cached is registered here, up to eight once both reader
        /// sets exist, so one reset clears all of them.
        /// </summary>
        private readonly List<CachedParameterValueReader> _parameterValueCaches = new List<CachedParameterValueReader>();

        /// <summary>
        /// Wraps the reader and registers its cache, and returns the cache's Read method as the
        /// delegate that the Readers set stores.
        /// </summary>
        private ParameterValueReader Cached(ParameterValueReader read)
        {
            var cache = new CachedParameterValueReader(read);
            _parameterValueCaches.Add(cache);
            return cache.Read;
        }

        /// <summary>
        /// Called before each expression is evaluated, so a parameter written by an earlier
        /// expression is read again by the next one instead of coming from the cache. The
        /// subelement is not refreshed here.
        /// </summary>
        private void PrepareCurrentPair()
        {
            ResetParameterValueCaches();
            _sourceElement?.RefreshParametersIfTypeChanged();
            _targetElement?.RefreshParametersIfTypeChanged();
            _connection?.RefreshParametersIfTypeChanged();
        }

        private void ResetParameterValueCaches()
        {
            foreach (var cache in _parameterValueCaches)
                cache.Reset();
        }

        /// <summary>
        /// Takes a non-null parameter; callers throw a not-found exception before calling it.
        /// </summary>
        private static string GetHasValue(IParameter parameter) => parameter.HasValue ? "TRUE_VALUE" : "FALSE_VALUE";
        /// <summary>
        /// Unlike GetHasValue, a missing parameter is a valid answer here and yields FALSE_VALUE.
        /// </summary>
        private static string GetExists(IParameter? parameter) => parameter != null ? "TRUE_VALUE" : "FALSE_VALUE";
        private static (double X, double Y, double Z) ToComponents(Autodesk.Revit.DB.XYZ vector) => (vector.X, vector.Y, vector.Z);
        private static Exception ElementParameterNotFound(ElementWrapperLight element, string parameterIdentifier)
            => new Exception(string.Format(Language.GetItem("err123"), element.IdString, parameterIdentifier));
        private static Exception SubelementParameterNotFound(SubelementWrapper subelement, string parameterIdentifier)
            => new Exception(string.Format(
                Language.GetItem("err126"), $"{subelement.Connection.IdString} ({subelement.CategoryName})", parameterIdentifier));
        private static Exception ProjectParameterNotFound(string parameterIdentifier)
            => new Exception(string.Format(Language.GetItem("err124"), parameterIdentifier));
        private static Exception GlobalParameterNotFound(string parameterIdentifier)
            => new Exception(string.Format(Language.GetItem("err125"), parameterIdentifier));

        /// <summary>
        /// Element pairs: the target id is passed on, so skipped and failed results point at the
        /// target element.
        /// </summary>
        public List<ExpressionProcessResult> Process(ElementWrapper sourceWrapper, ElementWrapper targetWrapper)
        {
            return Process(
                (result, expression) => result.Type = ProcessExpression(sourceWrapper, targetWrapper, expression, result),
                targetWrapper.Id);
        }

        /// <summary>
        /// Connection pairs: after a normal evaluation ElementId is replaced with the connection
        /// id, which also covers SkipElement results that ProcessExpression leaves without an id.
        /// </summary>
        public List<ExpressionProcessResult> Process(ConnectionWrapper connection, SubelementWrapper subelement)
        {
            return Process(
                (result, expression) =>
                {
                    result.Type = ProcessExpression(connection, subelement, expression, result);

                    // Ошибки выражения подводки помечаются id подводки
                    result.ElementId = connection.Id;
                },
                connection.Id);
        }

        /// <summary>
        /// Produces one result per expression, in formula order. An exception from one expression
        /// is recorded in its result and does not stop the loop.
        /// </summary>
        private List<ExpressionProcessResult> Process(Action<ExpressionProcessResult, Formula.Expression> action, Autodesk.Revit.DB.ElementId elementId)
        {
            var result = new List<ExpressionProcessResult>();
            foreach (var expression in _expressions)
            {
                var expressionResult = new ExpressionProcessResult
                {
                    ExpressionPosition = expression.PositionInFormula,
                    ExpressionValue = expression.ToString(),
                    ConditionOperator = expression.ConditionOperator
                };
                // An expression seen for the first time starts with invoke index 1.
                if (!_expressionsInvokeIndexes.ContainsKey(expression.PositionInFormula))
                    _expressionsInvokeIndexes.Add(expression.PositionInFormula, 1);

                // InvokeIndex is written into the shared Options before evaluation, so the
                // expression sees how many Set results it has had so far, plus one.
                expression.Options.InvokeIndex = _expressionsInvokeIndexes[expression.PositionInFormula];
                try
                {
                    // A check-only expression that is skipped is never evaluated, but the result
                    // still records the target parameter identifier and the element id.
                    if (_skipCheckOnlyExpressions && expression.IsCheckOnly)
                    {
                        expressionResult.Type = ProcessResultType.SkipCheckOnlyExpression;
                        expressionResult.ElementId = elementId;
                        expressionResult.ParameterToSetName = expression.AssignmentData.GetTargetParameterIdentifier();
                    }
                    else if (expression.IsValid)
                    {
                        // The action evaluates the expression and writes the parameter; anything
                        // it throws ends up in the catch below.
                        action(expressionResult, expression);
                    }
                    else
                    {
                        expressionResult.Type = ProcessResultType.InvalidExpression;
                        expressionResult.ExceptionMessage = expression.InvalidMessage;
                    }
                }
                catch (Exception exception)
                {
                    // Any failure, including one during evaluation, is reported as an Exception
                    // result with its message, and ElementId is set to the pair's id.
                    expressionResult.Type = ProcessResultType.Exception;
                    expressionResult.ExceptionMessage = exception.Message;
                    expressionResult.ElementId = elementId;
                }

                // Only Set advances the counter. For example, Set, Exception, Set gives the invoke
                // indexes 1, 2, 2 and leaves the counter at 3.
                if (expressionResult.Type == ProcessResultType.Set)
                    _expressionsInvokeIndexes[expression.PositionInFormula]++;

                if (_usePlayResults)
                {
                    // The expression's play lines are copied for every result type, including
                    // skips and errors.
                    expressionResult.PlayResults.AddRange(expression.PlayResults);

                    // Check-only expressions get a summary block unless their result type already
                    // reports a write or an error.
                    if (expression.IsCheckOnly && HasCheckSummary(expressionResult.Type))
                    {
                        // An empty string is added as a blank separator line before the summary.
                        expressionResult.PlayResults.Add(string.Empty);
                        expressionResult.PlayResults.Add("--> " + Language.GetItem("t193"));
                        expressionResult.PlayResults.Add(ProcessResultMessages.Get(expressionResult).Item1);
                    }

                    if (!string.IsNullOrEmpty(expressionResult.ExceptionMessage))
                    {
                        // The exception or invalid-expression message is appended last, after any
                        // summary.
                        expressionResult.PlayResults.Add(string.Empty);
                        expressionResult.PlayResults.Add(expressionResult.ExceptionMessage);
                    }
                }

                result.Add(expressionResult);
            }

            return result;
        }

        /// <summary>
        /// Returns false for the result types that HasCheckSummary treats as already describing a
        /// write or an error.
        /// </summary>
        private static bool HasCheckSummary(ProcessResultType type)
        {
            return type is not (ProcessResultType.Set or ProcessResultType.Exception or ProcessResultType.InvalidExpression
                or ProcessResultType.SetToSource or ProcessResultType.SkipRepeatedSourceAssignment);
        }

        /// <summary>
        /// Установка внешних параметров на основе параметров Revit для экземпляров семейств элементов основы
        /// </summary>
        private ProcessResultType ProcessExpression(ElementWrapper sourceElement, ElementWrapper targetElement, Formula.Expression expression, ExpressionProcessResult result)
        {
            // The fields are set before evaluation so that the reader lambdas see this pair.
            _sourceElement = sourceElement;
            _targetElement = targetElement;
            _currentExpression = expression;
            PrepareCurrentPair();

            // The SKIP_ELEMENT value returned by the expression stops processing without writing
            // anything.
            result.ValueToSet = expression.GetResult(ElementReaders, false, this);
            if (result.ValueToSet == "SKIP_ELEMENT")
            {
                result.ElementId = targetElement.Id;
                return ProcessResultType.SkipElement;
            }

            // The checks run in a fixed order: target parameter first, then direct source
            // assignment, then write-back. The first one that applies decides the result.
            if (!string.IsNullOrEmpty(expression.AssignmentData.TargetElementParameter))
            {
                result.ElementId = targetElement.Id;

                // A non-empty EditedBy means another user holds the element; their name is put in
                // ParameterToSetName, and nothing is written.
                if (!string.IsNullOrEmpty(targetElement.EditedBy))
                {
                    result.ParameterToSetName = targetElement.EditedBy;
                    return ProcessResultType.EditedByOtherUser;
                }

                if (!_checkState && targetElement.IsFromLink)
                    return ProcessResultType.UnableSetToElementFromLink;

                // The parameter must resolve through ForWrite to a ParameterWrapper; otherwise the
                // result is TargetParameterNotFound with the raw identifier as the name.
                if (targetElement.GetParameter(expression.AssignmentData.TargetElementParameter).ForWrite() is ParameterWrapper parameter)
                {
                    result.ParameterToSetName = parameter.Name;

                    // Сохраняем исходное значение параметра (до установки значения)
                    result.CurrentParameterValue = parameter.Value;

                    return _setParameterService.Set(parameter, result.ValueToSet, expression, targetElement);
                }

                result.ParameterToSetName = expression.AssignmentData.TargetElementParameter;
                return ProcessResultType.TargetParameterNotFound;
            }

            // Writes directly into the source element's parameter, with the same checks for
            // another user and for links as the target branch.
            if (expression.AssignmentData.IsDirectSourceAssignment)
            {
                result.ElementId = sourceElement.Id;

                if (!string.IsNullOrEmpty(sourceElement.EditedBy))
                {
                    result.ParameterToSetName = sourceElement.EditedBy;
                    return ProcessResultType.EditedByOtherUser;
                }

                if (!_checkState && sourceElement.IsFromLink)
                    return ProcessResultType.UnableSetToSourceFromLink;

                // A missing or non-writable source parameter gives SourceParameterNotFound with
                // the raw identifier.
                if (sourceElement.GetParameter(expression.AssignmentData.SourceElementParameter).ForWrite() is not ParameterWrapper parameter)
                {
                    result.ParameterToSetName = expression.AssignmentData.SourceElementParameter;
                    return ProcessResultType.SourceParameterNotFound;
                }

                result.ParameterToSetName = parameter.Name;

                // Сохраняем исходное значение параметра (до установки значения)
                result.CurrentParameterValue = parameter.Value;

                // Повтор того же значения этим выражением в тот же элемент не записывается
                return IsRepeatedSourceAssignment(sourceElement, expression, result.ValueToSet)
                    ? ProcessResultType.SkipRepeatedSourceAssignment
                    : _setParameterService.Set(parameter, result.ValueToSet, expression, sourceElement);
            }

            // Write-back does not check EditedBy and writes nothing here; the value is added to
            // the source's WriteBackDataItems, and the result is SetToSource.
            if (expression.AssignmentData.IsWriteBack)
            {
                result.ElementId = sourceElement.Id;
                if (!_checkState && sourceElement.IsFromLink)
                    return ProcessResultType.UnableSetToSourceFromLink;

                AccumulateWriteBackValue(sourceElement.WriteBackDataItems, expression, result.ValueToSet);
                return ProcessResultType.SetToSource;
            }

            // Всегда указывать id для обработки элемента при нажатии на строку в окне результата
            result.ElementId = Autodesk.Revit.DB.ElementId.InvalidElementId;
            // Returned when the expression has no target parameter, no direct source assignment
            // and no write-back.
            return ProcessResultType.NoAssignmentData;
        }

        /// <summary>
        /// Установка внешних параметров на основе параметров Revit для подводок и схватов
        /// </summary>
        private ProcessResultType ProcessExpression(ConnectionWrapper connection, SubelementWrapper subelement, Formula.Expression expression, ExpressionProcessResult result)
        {
            // Same flow as the element overload, except that the subelement target has no checks
            // for another user or for links, and ElementId is left for the caller to set.
            _connection = connection;
            _subelement = subelement;
            _currentExpression = expression;
            PrepareCurrentPair();

            result.ValueToSet = expression.GetResult(SubelementReaders, false, this);
            if (result.ValueToSet == "SKIP_ELEMENT")
            {
                return ProcessResultType.SkipElement;
            }

            if (!string.IsNullOrEmpty(expression.AssignmentData.TargetElementParameter))
            {
                // The subelement parameter is matched as a SubelementParameterWrapper directly,
                // without ForWrite.
                if (subelement.GetParameter(expression.AssignmentData.TargetElementParameter) is SubelementParameterWrapper parameter)
                {
                    result.ParameterToSetName = parameter.Name;

                    // Сохраняем исходное значение параметра (до установки значения)
                    result.CurrentParameterValue = parameter.Value;

                    // This Set overload takes no element, unlike the element and connection
                    // writes.
                    return _setParameterService.Set(parameter, result.ValueToSet, expression);
                }

                result.ParameterToSetName = expression.AssignmentData.TargetElementParameter;
                return ProcessResultType.TargetParameterNotFound;
            }

            if (expression.AssignmentData.IsDirectSourceAssignment)
            {
                if (!string.IsNullOrEmpty(connection.EditedBy))
                {
                    result.ParameterToSetName = connection.EditedBy;
                    return ProcessResultType.EditedByOtherUser;
                }

                // Only the connection's EditedBy is checked here; connections have no link check.
                if (connection.GetParameter(expression.AssignmentData.SourceElementParameter).ForWrite() is not ParameterWrapper parameter)
                {
                    result.ParameterToSetName = expression.AssignmentData.SourceElementParameter;
                    return ProcessResultType.SourceParameterNotFound;
                }

                result.ParameterToSetName = parameter.Name;

                // Сохраняем исходное значение параметра (до установки значения)
                result.CurrentParameterValue = parameter.Value;

                // Повтор того же значения этим выражением в тот же элемент не записывается
                return IsRepeatedSourceAssignment(connection, expression, result.ValueToSet)
                    ? ProcessResultType.SkipRepeatedSourceAssignment
                    : _setParameterService.Set(parameter, result.ValueToSet, expression, connection);
            }

            // Accumulates write-back values on the connection without any further check.
            if (expression.AssignmentData.IsWriteBack)
            {
                AccumulateWriteBackValue(connection.WriteBackDataItems, expression, result.ValueToSet);
                return ProcessResultType.SetToSource;
            }

            return ProcessResultType.NoAssignmentData;
        }

        /// <summary>
        /// Запоминает значение, записанное прямым назначением в параметр исходного элемента,
        /// и возвращает true, если это же значение этим выражением в этот элемент уже записывалось
        /// </summary>
        private bool IsRepeatedSourceAssignment(ElementWrapperLight sourceElement, Formula.Expression expression, string value)
        {
            // Keyed by the source SpecialId and the expression, and only the last value is kept.
            // For example, writing "A", then "A" returns true the second time; "A", "B", "A"
            // returns false all three times. The value is stored before the write happens,
            // whatever Set returns.
            var key = (sourceElement.SpecialId, expression);
            if (_directSourceAssignments.TryGetValue(key, out var previous) && previous == value)
                return true;

            _directSourceAssignments[key] = value;
            return false;
        }

        /// <summary>
        /// Keeps one WriteBackData per expression instance, matched by reference, and appends each
        /// value, duplicates included. For example, three pairs that share a source and yield "1",
        /// "2", "1" leave Values as ["1", "2", "1"].
        /// </summary>
        private void AccumulateWriteBackValue(List<WriteBackData> items, Formula.Expression expression, string value)
        {
            if (items.FirstOrDefault(i => ReferenceEquals(i.Expression, expression)) is not { } existing)
            {
                existing = new WriteBackData(expression);
                items.Add(existing);
            }

            existing.Values.Add(value);
        }
    }
}
