using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Expression.Core.Enums;
using Expression.Core.Functions;

namespace Expression.Core.Expression
{
    /// <summary> Base class for expression
    /// </summary>
    public abstract class ExpressionBase
    {
        /// <summary> The assignment variant patterns
        /// </summary>
        private static readonly List<string> AssignmentVariantPatterns;

        /// <summary> The functions, sorted by name length descending, with pre-computed "{name}(" tokens,
        /// so function detection doesn't enumerate the enum and ToString() it on every call.
        /// </summary>
        private static readonly (string Token, ExpressionFunction Function)[] FunctionTokens;

        private readonly FunctionsFactory _functionsFactory = new FunctionsFactory();
        private readonly Stack<Func<string, string>> _projectionStack = new Stack<Func<string, string>>();

        /// <summary> The expression string
        /// </summary>
        private string _preparedExpression;

        private readonly string _expressionString;
        private readonly bool _hasSourceElement;

        private readonly List<FormulaParameter> _sourceParameters;
        private readonly List<FormulaParameter> _targetParameters;
        private readonly List<FormulaParameter> _projectParameters;
        private readonly List<FormulaParameter> _globalParameters;
        private readonly List<ValueHolder> _valueHolders;

        private Readers _readers;
        private IGroupScope _groupScope;
        private readonly bool _writePlayResults;

        /// <summary> Direct (no playground) inner evaluator; pre-bound to avoid reallocation when
        /// nesting functions.
        /// </summary>
        private Func<string, bool, string> _directEvaluator;

        /// <summary> Pre-bound resolver for function parameters
        /// </summary>
        private Func<string, string> _parameterIdentifierResolver;

        /// <summary> Reusable ToNumber instance for the `{...}` brace syntax
        /// </summary>
        private ToNumber _toNumber;

        /// <summary> The exception message
        /// </summary>
        private string _exceptionMessage;

        /// <summary> Applies the current projector chain (root → ... → current) to the intermediate form
        /// when playground is on; otherwise returns the value as is.
        /// </summary>
        private string ProjectToRoot(string inner) =>
            _writePlayResults ? _projectionStack.Peek().Invoke(inner) : inner;

        protected ExpressionBase(
            string expressionString,
            ExpressionOptions options,
            bool hasSourceElement,
            bool writePlayResults)
        {
            _expressionString = expressionString;
            _hasSourceElement = hasSourceElement;
            _writePlayResults = writePlayResults;

            Options = options;

            _sourceParameters = new List<FormulaParameter>();
            _targetParameters = new List<FormulaParameter>();
            _projectParameters = new List<FormulaParameter>();
            _globalParameters = new List<FormulaParameter>();
            _valueHolders = new List<ValueHolder>();
            PlayResults = new List<string>();

            // result playground
            WritePlayResults("--> " + Options.LanguageProvider.GetItem("t121"));
            WritePlayResults(expressionString);

            AssignmentData = new AssignmentData();
        }

        /// <summary> The conditional operator
        /// </summary>
        public string ConditionOperator { get; private set; } = "=";

        /// <summary> The options
        /// </summary>
        public ExpressionOptions Options { get; }

        public AssignmentData AssignmentData { get; }

        /// <summary> Is check only expression
        /// </summary>
        public bool IsCheckOnly => !string.IsNullOrEmpty(ConditionOperator) && ConditionOperator != "=";

        public int PositionInFormula { get; set; }

        public override string ToString()
        {
            return _expressionString;
        }

        /// <summary> Is expression line (from project standards)
        /// </summary>
        /// <param name="line">The expression line</param>
        /// <returns>true - if line is expression, else false</returns>
        public static bool IsExpressionLine(string line)
        {
            return AssignmentVariantPatterns.Any(pattern => Regex.IsMatch(line, pattern, RegexOptions.IgnoreCase));
        }

        /// <summary> Is write back formula
        /// </summary>
        /// <param name="line">The expression line</param>
        /// <returns>true - if expression is write back formula, else false</returns>
        public static bool IsWriteBackExpressionLine(string line)
        {
            return Patterns.WriteBackAssignmentPatterns.Any(pattern => Regex.IsMatch(line, pattern, RegexOptions.IgnoreCase));
        }

        /// <summary> Gets assignment operator from expression
        /// </summary>
        /// <param name="line">The expression line</param>
        public static string GetAssignmentOperator(string line)
        {
            foreach (string pattern in AssignmentVariantPatterns)
            {
                Match match = Regex.Match(line, pattern, RegexOptions.IgnoreCase);
                if (match.Success) return match.Groups["op"].Value;
            }

            return string.Empty;
        }

        /// <summary> Is check only expression
        /// </summary>
        /// <param name="line">The expression line</param>
        /// <returns>true - if expression is check only, else false</returns>
        public static bool IsCheckOnlyExpressionLine(string line)
        {
            var op = GetAssignmentOperator(line);

            return !string.IsNullOrEmpty(op) && op != "=";
        }

        /// <summary> The play results
        /// </summary>
        public List<string> PlayResults { get; }

        /// <summary> Gets assignment value from the first formula step
        /// </summary>
        /// <param name="readers">The readers</param>
        /// <param name="isValidation">Return list for code validation</param>
        /// <param name="groupScope">Return list for code validation in regular expression with group by options</param>
        public string GetResult(
            Readers readers,
            bool isValidation = false, 
            IGroupScope groupScope = null)
        {
            // BaseInitialize must run first; it sets the prepared expression.
            if (_preparedExpression == null) throw new Exception("Expression not initialized");
            Options.IsValidation = isValidation;

            _readers = readers;
            _groupScope = groupScope;
            _exceptionMessage = null;
            WritePlayResults(string.Empty);
            WritePlayResults("--> " + Options.LanguageProvider.GetItem("t113") + ":");

            if (_directEvaluator == null) _directEvaluator = EvaluateFunctions;
            if (_parameterIdentifierResolver == null) _parameterIdentifierResolver = ResolveParameterIdentifier;

            // The playground root projector is the identity function
            _projectionStack.Clear();
            // The identity projector at the bottom of the stack lets ProjectToRoot always Peek
            // when playground is on. The stack is cleared first, so every GetResult call starts
            // from the root.
            if (_writePlayResults) _projectionStack.Push(s => s);

            try
            {
                string s = EvaluateFunctions(_preparedExpression, false);

                // Outer quotes are stripped only for an assignment whose whole prepared expression
                // is a single string literal; check expressions keep them for the comparison.
                if (!IsCheckOnly && Utils.IsStringLiteralArgument(_preparedExpression.Trim()))
                    s = Utils.GetWithoutEncloseDoubleQuotes(s);

                s = Utils.GetWithReplacedEscapedDoubleQuotes(s);

                // A value list can't be used in a scalar comparison or assignment
                if (s.Contains("\u001F") && !Utils.IsListConditionOperator(ConditionOperator))
                {
                    throw new Exception(Options.LanguageProvider.GetItem("err103"));
                }

                // List conditional operator requires a value list result
                if (Utils.IsListConditionOperator(ConditionOperator) && !Utils.IsList(s))
                {
                    throw new Exception(string.Format(Options.LanguageProvider.GetItem("err102"), ConditionOperator));
                }

                // assignment playground
                WritePlayResults(string.Empty);
                WritePlayResults("--> " + Options.LanguageProvider.GetItem("t125"));
                WritePlayResults(s);

                if (IsCheckOnly && !string.IsNullOrEmpty(AssignmentData.AssignmentText))
                {
                    WritePlayResults(string.Empty);
                    WritePlayResults("--> " + Options.LanguageProvider.GetItem("t192"));
                    WritePlayResults(GetCheckedTarget() + " " + ConditionOperator + " " + s);
                }

                return s;
            }
            catch (Exception)
            {
                // The message recorded by the innermost failing function replaces the exception
                // that reached this point.
                if (!string.IsNullOrEmpty(_exceptionMessage))
                    throw new Exception(_exceptionMessage);
                throw;
            }
        }

        /// <summary> Base expression and source code test
        /// </summary>
        public void BaseInitialize()
        {
            var s = _expressionString;

            if (!_hasSourceElement)
            {
                // A formula without a source element must not reference source parameters, so any
                // @[...] is rejected before parsing goes further.
                var sourceRegex = new Regex(@"\@\[(.*?)\]");
                if (sourceRegex.IsMatch(s))
                    throw new Exception(Options.LanguageProvider.GetItem("err39"));
            }

            // assignment data
            s = FillAssignmentData(s);
            CheckAssignmentIsValid();

            WritePlayResults(string.Empty);
            WritePlayResults("--> " + Options.LanguageProvider.GetItem("t122"));

            // replace parameters with keys
            s = ReplaceParametersWithKeys(s, @"\@\[(.*?)\]", "~S_E_P", _sourceParameters);
            s = ReplaceParametersWithKeys(s, @"\$\[(.*?)\]", "~T_E_P", _targetParameters);
            s = ReplaceParametersWithKeys(s, @"\#\[(.*?)\]", "~P_P", _projectParameters);
            s = ReplaceParametersWithKeys(s, @"\%\[(.*?)\]", "~G_P", _globalParameters);
            if (_sourceParameters.Count == 0 && _targetParameters.Count == 0 &&
                _projectParameters.Count == 0 && _globalParameters.Count == 0)
            {
                // playground
                WritePlayResults(Options.LanguageProvider.GetItem("t123"));
            }
            
            // replace double quotes
            s = GetWithReplaceEncloseDoubleQuotes(s);

            // Replace array separator
            s = Utils.GetWithReplacedEscapedSymbols(s);

            #region Parenthesis

            // This only compares the counts of "(" and ")"; their order is not checked here.
            if (s.Count(c => c == '(') != s.Count(c => c == ')'))
                throw new Exception(Options.LanguageProvider.GetItem("err2"));

            if (s.Count(c => c == '{') != s.Count(c => c == '}'))
                throw new Exception(Options.LanguageProvider.GetItem("err3"));

            #endregion

            // user function name map (longest function names first)
            foreach (var mapEntry in Options.FunctionNameMapEntries
                         .Where(e => !string.IsNullOrEmpty(e.Name))
                         .OrderByDescending(e => e.Name.Length))
            {
                s = Regex.Replace(s, Regex.Escape(mapEntry.Name) + @"\(", $"{mapEntry.Function}(", RegexOptions.IgnoreCase);
            }
            
            var substringExt = s.ToUpper();
            foreach (var expressionFunction in Utils.Functions)
            {
                // After every known "Fn(" token is removed, any "(" that remains belongs to an
                // unknown function or to plain grouping, and it is rejected.
                substringExt = substringExt.Replace(expressionFunction.ToString().ToUpper() + "(", string.Empty);
            }

            if (substringExt.Contains('('))
                throw new Exception(Options.LanguageProvider.GetItem("err54"));

            _preparedExpression = s;
            WritePlayResults(string.Empty);
            WritePlayResults("--> " + Options.LanguageProvider.GetItem("t124"));
            WritePlayResults(s);
        }

        /// <summary> For check: formula value is taken from result
        /// </summary>
        private string GetCheckedTarget()
        {
            var value = AssignmentData.AssignmentText;
            // For a check expression, the trailing operator is removed from the assignment text,
            // so the playground shows "target op value" without the operator twice.
            return value.EndsWith(ConditionOperator, StringComparison.Ordinal) ? value.Substring(0, value.Length - ConditionOperator.Length) : value;
        }

        /// <summary> Fill assignment data
        /// </summary>
        /// <param name="value">The value</param>
        private string FillAssignmentData(string value)
        {
            // The operator alternatives list "!=|" before "!=" and "=|" before "=", so the longest
            // operator is matched first.
            var match = Regex.Match(value, @"^\$\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                AssignmentData.TargetElementParameter = match.Groups[1].Value;
                ConditionOperator = match.Groups["op"].Value;
                AssignmentData.AssignmentText = match.Value;
                // The same anchored pattern removes exactly the matched prefix, leaving the part
                // after the operator.
                return Regex.Replace(value, @"^\$\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", string.Empty, RegexOptions.IgnoreCase);
            }

            match = Regex.Match(value, @"^\@\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                AssignmentData.SourceElementParameter = match.Groups[1].Value;
                ConditionOperator = match.Groups["op"].Value;
                AssignmentData.AssignmentText = match.Value;
                return Regex.Replace(value, @"^\@\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", string.Empty, RegexOptions.IgnoreCase);
            }

            // The target is checked first, then the source, then the write-back forms. The first
            // one that matches sets AssignmentData, and the rest are not tried.
            match = Regex.Match(value, @"^(SUM|MIN|MAX|AVG)\(\@\[(.*?)\]\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                AssignmentData.AssignmentText = match.Value;
                FillWriteBackData(match.Groups[1].Value, match.Groups[2].Value, match.Groups["op"].Value);
                return Regex.Replace(value, @"^(SUM|MIN|MAX|AVG)\(\@\[(.*?)\]\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", string.Empty, RegexOptions.IgnoreCase);
            }

            match = Regex.Match(value, @"^(FIRST|LAST)\(\@\[(.*?)\](?:,(.*?))?\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                AssignmentData.AssignmentText = match.Value;
                FillWriteBackData(match.Groups[1].Value, match.Groups[2].Value, match.Groups["op"].Value);
                AssignmentData.Sort = ParsePickSortFlag(match.Groups[3].Value);
                return Regex.Replace(value, @"^(FIRST|LAST)\(\@\[(.*?)\](?:,(.*?))?\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", string.Empty, RegexOptions.IgnoreCase);
            }

            // The JOIN form with a flag is tried before the form without one, because the
            // non-greedy separator in the shorter pattern could also take in the flag text.
            match = Regex.Match(value, @"^JOIN\(\@\[(.*?)\],(.*?),(d|D|s|S|ds|DS)\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                AssignmentData.AssignmentText = match.Value;
                FillWriteBackData("Join", match.Groups[1].Value, match.Groups["op"].Value);
                AssignmentData.Separator = GetJoinSeparator(match.Groups[2].Value);
                // The flag group is one of d, s or ds in any case. "d" sets Distinct, "s" sets
                // Sort, and "ds" sets both.
                if (match.Groups[3].Value.Equals("d", StringComparison.OrdinalIgnoreCase))
                {
                    AssignmentData.Distinct = true;
                }
                else if (match.Groups[3].Value.Equals("s", StringComparison.OrdinalIgnoreCase))
                {
                    AssignmentData.Sort = true;
                }
                else if (match.Groups[3].Value.Equals("ds", StringComparison.OrdinalIgnoreCase))
                {
                    AssignmentData.Distinct = true;
                    AssignmentData.Sort = true;
                }
                return Regex.Replace(value, @"^JOIN\(\@\[(.*?)\],(.*?),(d|D|s|S|ds|DS)\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", string.Empty, RegexOptions.IgnoreCase);
            }

            match = Regex.Match(value, @"^JOIN\(\@\[(.*?)\],(.*?)\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                AssignmentData.AssignmentText = match.Value;
                FillWriteBackData("Join", match.Groups[1].Value, match.Groups["op"].Value);
                AssignmentData.Separator = GetJoinSeparator(match.Groups[2].Value);
                return Regex.Replace(value, @"^JOIN\(\@\[(.*?)\],(.*?)\)(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)", string.Empty, RegexOptions.IgnoreCase);
            }

            return value;

        }

        /// <summary> Unescapes the separator argument keywords
        /// </summary>
        private static string GetJoinSeparator(string value)
            => Utils.GetWithReplacedEscapedSymbolKeywords(value);

        /// <summary> Fill write back data
        /// </summary>
        /// <param name="functionName">The function name</param>
        /// <param name="parameterName">The parameter name</param>
        /// <param name="conditionOperator">The conditional operator</param>
        private void FillWriteBackData(string functionName, string parameterName, string conditionOperator)
        {
            AssignmentData.WriteBack = (WriteBackFunction)Enum.Parse(typeof(WriteBackFunction), functionName, true);
            AssignmentData.SourceElementParameter = parameterName;
            ConditionOperator = conditionOperator;
        }

        /// <summary> Parses the FIRST/LAST third argument -- an optional sort flag -- to a boolean.
        /// Empty/absent is false; "s" is true; any other token is an error.
        /// </summary>
        private bool ParsePickSortFlag(string flag)
        {
            var flagValue = flag?.Trim() ?? string.Empty;
            if (flagValue.Length == 0)
                return false;
            if (flagValue.Equals("s", StringComparison.OrdinalIgnoreCase))
                return true;
            
            throw new Exception(Options.LanguageProvider.GetItem("err98"));
        }

        /// <summary> Validation - assignment section
        /// </summary>
        private void CheckAssignmentIsValid()
        {
            if (AssignmentData.IsEmpty())
            {
                if (_hasSourceElement)
                {
                    throw new Exception(Options.LanguageProvider.GetItem("err67"));
                }

                throw new Exception(Options.LanguageProvider.GetItem("err1"));
            }

            // The "|t" marker is removed before the reserved names are checked, so ID and TypeID
            // are also rejected when written with "|t". Any "|" that remains is rejected next.
            var pName = AssignmentData.GetTargetParameterIdentifier().Replace("|t", string.Empty);
            if (pName.Equals("ID", StringComparison.InvariantCultureIgnoreCase) || pName.Equals("TypeID", StringComparison.InvariantCultureIgnoreCase))
                throw new Exception(Options.LanguageProvider.GetItem("err45"));

            if (pName.Contains('|'))
                throw new Exception(Options.LanguageProvider.GetItem("err53"));
        }

        /// <summary> Iteratively evaluates nested function spans from right to left. With playground on, every
        /// nesting level is rendered through the projector chain (see ProjectToRoot/`_projectionStack`);
        /// otherwise the direct evaluator is passed to nested functions.
        /// </summary>
        /// <param name="expression">The expression</param>
        /// <param name="asValueString">asValueString</param>
        private string EvaluateFunctions(string expression, bool asValueString)
        {
            // Collect spans in one pass; evaluate from right to left.
            var spans = GetFunctionSpans(expression).ToList();
            // Spans are evaluated right to left so that replacing a later span with its result
            // leaves the indices of earlier spans unchanged; going left to right would shift every
            // following OpenIndex and CloseIndex.
            for (int spanIndex = spans.Count - 1; spanIndex >= 0; spanIndex--)
            {
                var span = spans[spanIndex];
                var inner = expression.Substring(span.OpenIndex + 1, span.CloseIndex - span.OpenIndex - 1);
                string result;
                int localStart;

                if (span.OpenChar == '(')
                {
                    try
                    {
                        FunctionBase instance;
                        int detectedLength;
                        if (spanIndex > 0)
                        {
                            // The text searched for the function name runs from just after the
                            // previous span's closing delimiter up to and including this span's
                            // "(", so the name ends with the "Fn(" token and DetectFunction can
                            // match by suffix.
                            instance = DetectFunction(expression.Substring(spans[spanIndex - 1].CloseIndex + 1, span.OpenIndex - spans[spanIndex - 1].CloseIndex), out detectedLength);
                        }
                        else
                        {
                            instance = DetectFunction(expression.Substring(0, span.OpenIndex + 1), out detectedLength);
                        }

                        instance.SetContext(Options, _readers, _groupScope, _parameterIdentifierResolver);
                        // The replaced region starts at the first character of the function name,
                        // so the whole "Fn(...)" text is swapped for its result. For "ab+SUM(x)"
                        // with "(" at index 6 and token "SUM(" of length 4, localStart is 6 - 4 +
                        // 1 = 3.
                        localStart = span.OpenIndex - detectedLength + 1;

                        Func<string, bool, string> nestedEvaluator;
                        Func<string, string> projector = null;
                        if (_writePlayResults)
                        {
                            var prefix = expression.Substring(0, localStart);
                            var suffix = expression.Substring(span.CloseIndex + 1);
                            // root → ... → current projector; composes currentProjector(prefix + "name(" + x + ")" + suffix)
                            var currentProjector = _projectionStack.Peek();
                            nestedEvaluator = MakeProjectingEvaluator(inner, currentProjector,
                                prefix, expression.Substring(localStart, span.OpenIndex - localStart + 1), ")", suffix);
                            projector = ComposeProjector(currentProjector,
                                prefix, expression.Substring(localStart, span.OpenIndex - localStart + 1), ")", suffix);
                        }
                        else
                        {
                            nestedEvaluator = _directEvaluator;
                        }

                        WritePlayResultsWithSubstitutedParameters(expression, asValueString);
                        // The projector is pushed only for the duration of the function call and
                        // popped in finally, so an exception cannot leave a stale level on the
                        // stack for the next ProjectToRoot.
                        if (projector != null) _projectionStack.Push(projector);
                        try
                        {
                            result = instance.Evaluate(inner, nestedEvaluator);
                        }
                        finally
                        {
                            if (projector != null) _projectionStack.Pop();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the innermost failure records a message; outer levels rethrow
                        // without overwriting it, and GetResult then reports this first message
                        // instead of the raw exception.
                        if (string.IsNullOrEmpty(_exceptionMessage))
                        {
                            _exceptionMessage = Options.LanguageProvider.GetItem("err24") +
                                " \"" +
                                RestoreAllChanges(ProjectToRoot(expression), asValueString, true) + "\": " + ex.Message;
                        }
                        throw;
                    }
                }
                else if (span.OpenChar == '{')
                {
                    try
                    {
                        var toNumber = _toNumber ?? (_toNumber = new ToNumber());
                        toNumber.SetContext(Options, _readers, _groupScope, _parameterIdentifierResolver);
                        // Brace spans have no function name, so the replaced region starts at the
                        // "{" itself.
                        localStart = span.OpenIndex;

                        Func<string, bool, string> nestedEvaluator;
                        Func<string, string> projector = null;
                        if (_writePlayResults)
                        {
                            var prefix = expression.Substring(0, localStart);
                            var suffix = expression.Substring(span.CloseIndex + 1);
                            var currentProjector = _projectionStack.Peek();
                            nestedEvaluator = MakeProjectingEvaluator(inner, currentProjector,
                                prefix, "{", "}", suffix);
                            projector = ComposeProjector(currentProjector, prefix, "{", "}", suffix);
                        }
                        else
                        {
                            nestedEvaluator = _directEvaluator;
                        }

                        WritePlayResultsWithSubstitutedParameters(expression, asValueString);
                        if (projector != null) _projectionStack.Push(projector);
                        try
                        {
                            result = toNumber.Evaluate(inner, nestedEvaluator);
                        }
                        finally
                        {
                            if (projector != null) _projectionStack.Pop();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (string.IsNullOrEmpty(_exceptionMessage))
                        {
                            _exceptionMessage = Options.LanguageProvider.GetItem("err4") +
                                " \"" +
                                RestoreAllChanges(ProjectToRoot(expression), asValueString, true) + "\": " + ex.Message;
                        }
                        throw;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException($"Unsupported char \"{span.OpenChar}\"");
                }

                // After the result is spliced in, the spans to the left still have valid indices,
                // because only text at or after localStart has changed.
                var end = spans[spanIndex].CloseIndex;
                var head = expression.Substring(0, localStart);
                var tail = expression.Substring(end + 1);
                expression = head + result + tail;

                if (_writePlayResults)
                {
                    var s = RestoreAllChanges(ProjectToRoot(expression), asValueString, true);
                    WritePlayResults(s);
                }

                // A function result may contain new double-quoted text, so it is turned into
                // value-holder keys again before the next span is evaluated.
                expression = GetWithReplaceEncloseDoubleQuotes(expression);
            }

            // The final result is restored with forDisplay false, so a parameter read failure
            // surfaces as an exception from the reader instead of falling back to the raw key.
            return RestoreAllChanges(expression, asValueString);
        }

        /// <summary> First index of top-level occurrence of <paramref name="needle"/> in <paramref name="src"/>,
        /// skipping matches inside nested delimiters. Nested-delimiter mask is computed in one O(n) pass.
        /// </summary>
        private static int IndexOfTopLevel(string src, string needle)
        {
            // An empty needle matches at the start, like string.IndexOf.
            if (string.IsNullOrEmpty(needle)) return 0;
            int srcLen = src.Length, needleLen = needle.Length;
            // The mask has srcLen + 1 entries, so the position just past the end also gets a
            // top-level flag.
            var isTop = new bool[srcLen + 1];
            int nested = 0, nestedBrace = 0;
            for (int i = 0; i <= srcLen; i++)
            {
                // The flag is taken before the character at i is counted, so an opening delimiter
                // is itself top level while its contents are not.
                isTop[i] = nested == 0 && nestedBrace == 0;
                if (i == srcLen) break;
                char c = src[i];
                if (c == '(') nested++;
                else if (c == ')') nested--;
                else if (c == '{') nestedBrace++;
                else if (c == '}') nestedBrace--;
            }
            for (int i = 0; i <= srcLen - needleLen; i++)
            {
                if (!isTop[i]) continue;
                bool match = true;
                for (int j = 0; j < needleLen; j++)
                {
                    if (src[i + j] != needle[j]) { match = false; break; }
                }
                if (match) return i;
            }
            return -1;
        }

        /// <summary> Maps the intermediate form to prefix + head + x + tail + suffix composed with the parent's projector
        /// </summary>
        private Func<string, string> ComposeProjector(Func<string, string> parentProjector, string prefix, string head, string tail, string suffix)
        {
            // The delimiters and the surrounding text are fixed when the projector is composed;
            // only the inner content changes between calls.
            return s => parentProjector(prefix + head + s + tail + suffix);
        }

        /// <summary> Builds projector-aware nested evaluator (used by EvaluateFunctions in playground mode):
        /// re-locates the nested expression inside the current level's string and pushes the composition of the
        /// parent and current projectors while evaluating it, so the playground sees the current intermediate form.
        /// </summary>
        /// <param name="scope">The enclosing expression</param>
        /// <param name="parentProjector">The root → ... → current projector (as visible from outside this level's body)</param>
        /// <param name="prefix">Text up to and excluding the opening delimiter of this level, as seen at the enclosing level</param>
        /// <param name="head">The opening delimiter of this level</param>
        /// <param name="tail">The closing delimiter of this level</param>
        /// <param name="suffix">Text after the closing delimiter of this level, as seen at the enclosing level</param>
        private Func<string, bool, string> MakeProjectingEvaluator(
            string scope, Func<string, string> parentProjector,
            string prefix, string head, string tail, string suffix)
        {
            // currentScope always mirrors what is visible at this level in the recursive projector chain,
            // so inner content lookups stay correct after earlier sibling evaluations.
            var currentScope = scope;
            return (innerExpression, inAsValueString) =>
            {
                // Locate the nested expression inside the current level string.
                var i = IndexOfTopLevel(currentScope, innerExpression);
                // If no top-level match is found, an ordinary ordinal search is tried. If that
                // also fails, i stays -1, left and right are empty, and the child projector shows
                // only the inner text.
                if (i < 0) i = currentScope.IndexOf(innerExpression, StringComparison.Ordinal); // defensive fallback
                var left = i > 0 ? currentScope.Substring(0, i) : string.Empty;
                var right = i >= 0 && i + innerExpression.Length < currentScope.Length
                    ? currentScope.Substring(i + innerExpression.Length)
                    : string.Empty;

                // This projector maps the nested intermediate form back to the root form by
                // rebuilding, from the inside out, the text around it at every enclosing level.
                Func<string, string> childProjector = x => parentProjector(prefix + head + left + x + right + tail + suffix);
                _projectionStack.Push(childProjector);
                string innerResult;
                try
                {
                    innerResult = EvaluateFunctions(innerExpression, inAsValueString);
                }
                finally
                {
                    _projectionStack.Pop();
                }

                // The scope is updated with the result, so a later sibling evaluated through the
                // same evaluator is located in the text as it stands after the earlier siblings
                // were replaced.
                currentScope = left + innerResult + right;
                return innerResult;
            };
        }

        /// <summary> Returns non-overlapping function spans in a single linear pass; handles both ( ) and { } delimiters.
        /// </summary>
        private IEnumerable<FunctionSpan> GetFunctionSpans(string expression)
        {
            // Only delimiters of the same kind as the opening one are counted. Inside a "(" span,
            // braces are ignored, so a span holds all of its nested content and the spans never
            // overlap.
            int openMatchCount = 0;
            int openIndex = -1;
            char openChar = '\0';
            char closeChar = '\0';

            for (int i = 0; i < expression.Length; i++)
            {
                var c = expression[i];
                // A new span starts only when none is open; any "(" or "{" met inside an open span
                // only adds to the nesting count for that span's kind.
                if ((c == '(' || c == '{') && openIndex == -1)
                {
                    openIndex = i;
                    if (c == '(') { openChar = '('; closeChar = ')'; }
                    else { openChar = '{'; closeChar = '}'; }
                }
                else if (c == openChar)
                {
                    openMatchCount++;
                }
                else if (c == closeChar)
                {
                    // The span closes only on the matching delimiter at nesting depth zero. For
                    // "A(B(x))" one span covers the outer parentheses, and the inner B(...) is
                    // handled later through the nested evaluator.
                    if (openMatchCount == 0)
                    {
                        yield return new FunctionSpan(openIndex, i, openChar, closeChar);
                        openIndex = -1;
                    }
                    else
                    {
                        openMatchCount--;
                    }
                }
            }
        }

        /// <summary> Returns the detected function instance and its detected token length; scans the pre-sorted
        /// "Fn(" tokens (longest name first).
        /// </summary>
        /// <param name="s">strings</param>
        /// <param name="length">The detected function token length</param>
        private FunctionBase DetectFunction(string s, out int length)
        {
            // Tokens are sorted longest first, so a function name that ends with a shorter
            // function's name is detected as the longer one.
            foreach (var (token, function) in FunctionTokens)
            {
                if (s.EndsWith(token, StringComparison.OrdinalIgnoreCase))
                {
                    length = token.Length;
                    return _functionsFactory.GetFunctionImplementation(function);
                }
            }

            throw new Exception("Can't detect function in string \"" + s + "\"");
        }

        /// <summary> Restore all changes in parameters, expression, source data
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="asValueString">asValueString</param>
        /// <param name="forDisplay">Render parameters for the play results / error messages (falls back to
        /// the raw key on lookup failure); false for the final result, where formula errors must surface
        /// from the actual reader call.</param>
        private string RestoreAllChanges(string value, bool asValueString, bool forDisplay = false)
        {
            value = GetWithReplaceValueHolders(value);

            // replace escaped symbol keywords
            value = Utils.GetWithReplacedEscapedSymbolKeywords(value);

            // return parameters and functions values
            value = GetWithReplacedParameters(value, asValueString, forDisplay);

            return value;
        }

        /// <summary> Converts a formula key (as typed in a function argument) back into the
        /// ParameterIdentifier. Returns null when the key is empty or not registered.
        /// </summary>
        private string ResolveParameterIdentifier(string formulaKey)
        {
            var key = formulaKey?.Trim();
            if (string.IsNullOrEmpty(key))
                return null;

            return FindParameterIdentifier(_sourceParameters, key)
                ?? FindParameterIdentifier(_targetParameters, key)
                ?? FindParameterIdentifier(_projectParameters, key)
                ?? FindParameterIdentifier(_globalParameters, key);
        }

        /// <summary> Finds the ParameterIdentifier of the FormulaParameter with the given formula key
        /// </summary>
        /// <param name="parameters">The parameters list</param>
        /// <param name="formulaKey">The formula key</param>
        /// <returns>The parameter identifier, null when the key is not registered</returns>
        private static string FindParameterIdentifier(List<FormulaParameter> parameters, string formulaKey)
        {
            foreach (var param in parameters)
            {
                if (param.FormulaKey == formulaKey) return param.ParameterIdentifier;
            }

            return null;
        }

        /// <summary> Replace parameters with keys
        /// </summary>
        /// <param name="value">The expression</param>
        /// <param name="pattern">The regex pattern</param>
        /// <param name="keyPrefix">The key prefix</param>
        /// <param name="list">The parameters list</param>
        private string ReplaceParametersWithKeys(string value, string pattern, string keyPrefix, List<FormulaParameter> list)
        {
            var regex = new Regex(pattern);
            return regex.Replace(value, match =>
            {
                string newParameterFormulaBeginning = $"{keyPrefix}{list.Count + 1}~";
                list.Add(new FormulaParameter(match.Groups[1].Value, newParameterFormulaBeginning));
                WritePlayResults("- " + match.Groups[1].Value + " -> " + newParameterFormulaBeginning);
                return newParameterFormulaBeginning;
            });
        }

        /// <summary> Gets replaced parameters with original value
        /// </summary>
        /// <param name="value">The expression</param>
        /// <param name="asValueString">asValueString</param>
        /// <param name="forDisplay">Render parameters for the play results / error messages (falls back to
        /// the raw key on lookup failure); false for the final result, where formula errors must surface
        /// from the actual reader call.</param>
        private string GetWithReplacedParameters(string value, bool asValueString, bool forDisplay)
        {
            // cheap guard -- formula keys always contain '~', so a value without it can't contain any key
            if (string.IsNullOrEmpty(value) || value.IndexOf('~') < 0)
                return value;

            value = ReplaceParameters(value, _sourceParameters, _readers.SourceParameterValueReader, "@[", asValueString, forDisplay);
            value = ReplaceParameters(value, _targetParameters, _readers.TargetParameterValueReader, "$[", asValueString, forDisplay);
            value = ReplaceParameters(value, _projectParameters, _readers.ProjectParameterValueReader, "#[", asValueString, forDisplay);
            value = ReplaceParameters(value, _globalParameters, _readers.GlobalParameterValueReader, "%[", asValueString, forDisplay);

            return value;
        }

        /// <summary> Replaces every FormulaParameter key present in the value with the read value
        /// </summary>
        /// <param name="value">The expression text</param>
        /// <param name="parameters">The formula parameters</param>
        /// <param name="reader">The parameter value reader</param>
        /// <param name="pointerPrefix">The key pointer prefix ("@[" for source, "$[" for target, ...)</param>
        /// <param name="asValueString">asValueString</param>
        /// <param name="forDisplay">Render parameters for the play results / error messages (falls back to
        /// the raw key on lookup failure); false for the final result, where formula errors must surface
        /// from the actual reader call.</param>
        private static string ReplaceParameters(string value, List<FormulaParameter> parameters, ParameterValueReader reader, string pointerPrefix, bool asValueString, bool forDisplay)
        {
            foreach (var param in parameters)
            {
                // Keys end in "~", so "~S_E_P1~" is not found inside "~S_E_P11~" and a plain
                // Replace cannot hit the wrong parameter.
                if (!value.Contains(param.FormulaKey))
                    continue;

                string v;
                if (forDisplay)
                {
                    try
                    {
                        v = reader.Invoke(param.ParameterIdentifier, asValueString);
                    }
                    catch
                    {
                        // In display mode, a read failure shows the original reference, such as
                        // "@[Name]", instead of throwing.
                        v = pointerPrefix + param.ParameterIdentifier + "]";
                    }
                }
                else
                {
                    v = reader.Invoke(param.ParameterIdentifier, asValueString);
                }

                value = value.Replace(param.FormulaKey, v);
            }

            return value;
        }

        /// <summary> Replace double quote string to value placeholder
        /// </summary>
        /// <param name="value">The expression</param>
        private string GetWithReplaceEncloseDoubleQuotes(string value)
        {
            // a quote preceded by a backslash is an escaped quote and does not enclose a string
            Regex regex = new Regex(@"(?<!\\)""(.*?)(?<!\\)""");
            foreach (Match match in regex.Matches(value))
            {
                string keyname;
                // Identical quoted strings share one holder, so the same literal always gets the
                // same key.
                var valueHolder = _valueHolders.FirstOrDefault(h => h.Value == match.Value);
                if (valueHolder != null)
                {
                    keyname = valueHolder.FormulaKey;
                }
                else
                {
                    keyname = $"%VALUE_HOLDER{_valueHolders.Count + 1}%";
                    valueHolder = new ValueHolder(keyname, match.Value);
                    _valueHolders.Add(valueHolder);
                }

                // Replace changes every occurrence of the quoted text, including later matches
                // from the same pass, which then get the same key.
                value = value.Replace(match.Value, keyname);
            }

            return value;
        }

        /// <summary> Replaces value holder keys with original value
        /// </summary>
        /// <param name="value">The expression</param>
        private string GetWithReplaceValueHolders(string value)
        {
            // Holder values can themselves contain holder keys, so the loop repeats until no key
            // is left.
            while (value.Contains("%VALUE_HOLDER"))
            {
                foreach (var valueHolder in _valueHolders)
                    value = value.Replace(valueHolder.FormulaKey, valueHolder.Value);
            }

            return value;
        }

        /// <summary> Write play results
        /// </summary>
        /// <param name="msg">The message</param>
        private void WritePlayResults(string msg)
        {
            if (!_writePlayResults) return;
            PlayResults.Add(Utils.GetWithVisibleListSeparator(msg));
        }

        private void WritePlayResultsWithSubstitutedParameters(string expression, bool asValueString)
        {
            if (!_writePlayResults) return;
            if (Options.IsValidation) return;

            // This is skipped when there are neither source nor target parameters.
            if (_sourceParameters.Count == 0 && _targetParameters.Count == 0) return;
            var writeStr = Utils.GetWithVisibleListSeparator(RestoreAllChanges(ProjectToRoot(expression), asValueString, true));
            // A line equal to the last recorded one is skipped, so repeated identical steps are
            // not listed twice.
            if (PlayResults.Count > 0 && PlayResults[PlayResults.Count - 1] == writeStr)
                return;
            PlayResults.Add(writeStr);
        }

        /// <summary> One non-overlapping expression function span (opening/closing delimiters)
        /// </summary>
        private class FunctionSpan
        {
            public FunctionSpan(int openIndex, int closeIndex, char openChar, char closeChar)
            {
                OpenIndex = openIndex;
                CloseIndex = closeIndex;
                OpenChar = openChar;
                CloseChar = closeChar;
            }

            public int OpenIndex { get; }

            public int CloseIndex { get; }

            public char OpenChar { get; }

            public char CloseChar { get; }

            public override string ToString()
            {
                return $"{OpenChar} {OpenIndex} - {CloseIndex} {CloseChar}";
            }
        }

        static ExpressionBase()
        {
            // These two anchored patterns are kept in step with the target and source patterns in
            // FillAssignmentData.
            const string dependentAssignmentPattern = @"^\$\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)";
            const string mandatoryAssignmentPattern = @"^\@\[(.*?)\](?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)";

            AssignmentVariantPatterns = new List<string>(2 + Patterns.WriteBackAssignmentPatterns.Count)
            {
                dependentAssignmentPattern,
                mandatoryAssignmentPattern
            };
            AssignmentVariantPatterns.AddRange(Patterns.WriteBackAssignmentPatterns);

            // This is sorted once, longest name first, for the suffix matching in DetectFunction.
            FunctionTokens = Utils.Functions
                .OrderByDescending(f => f.ToString().Length)
                .Select(f => ($"{f}(", f))
                .ToArray();
        }

    }
}
