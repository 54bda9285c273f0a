/*
 * Dialog that edits a MatchKey held in DataContext: source and target formulas, plus a sort
 * formula. Parameter pickers and function popups insert text into these editors, with source
 * parameters written as @[name] and target parameters as $[name]. Accept and Preview both run
 * GetInvalidMessage first. It rejects an empty or partial key, a $ token in the source, an @ token
 * in the target, or an expression that GroupKeyExpression reports as invalid. The first message
 * found stays in TbError until any editor text changes; otherwise Accept sets DialogResult and
 * Preview opens a modal MatchPreviewWindow over a factory-built context.
 */
namespace belviRex.View.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using Controls;
    using Enums;
    using Expression.Core;
    using Expression.Core.Enums;
    using Formula;
    using RenbeRia.Models;
    using Models;
    using ModPlusAPI;
    using ModPlusStyle.Controls;
    using Services;
    using FunctionNameMapEntry = Formula.FunctionNameMapEntry;

    /// <summary>
    /// Редактор сопоставления
    /// </summary>
    public partial class MatchKeyEditor
    {
        /// <summary>
        /// Passed to StrategyBehavior.HasSourceElement when each key side is compiled for
        /// validation.
        /// </summary>
        private readonly StrategyType _strategyType;
        private readonly global::Expression.Core.Expression.ExpressionOptions _expressionOptions;
        /// <summary>
        /// Called on every Preview click, so each preview gets a newly built context rather than a
        /// cached one.
        /// </summary>
        private readonly Func<MatchPreviewContext> _previewContextFactory;

        /// <summary>
        /// Редактор сопоставления
        /// </summary>
        /// <param name="title"></param>
        /// <param name="strategyType"></param>
        /// <param name="expressionOptions"></param>
        /// <param name="targetParameterNames"></param>
        /// <param name="targetParameterToolTip"></param>
        /// <param name="sourceParameterNames"></param>
        /// <param name="sourceParameterToolTip"></param>
        /// <param name="previewContextFactory"></param>
        public MatchKeyEditor(
            string title,
            StrategyType strategyType,
            global::Expression.Core.Expression.ExpressionOptions expressionOptions,
            ICollection<CategoryParameterNamesItem> targetParameterNames,
            string targetParameterToolTip,
            ICollection<CategoryParameterNamesItem> sourceParameterNames,
            string sourceParameterToolTip,
            Func<MatchPreviewContext> previewContextFactory)
        {
            _strategyType = strategyType;
            _expressionOptions = expressionOptions;
            _previewContextFactory = previewContextFactory;
            InitializeComponent();
            Title = title;
            TbHint.Text = Language.GetItem("t195");
            TbSourceLabel.Text = $"{Language.GetItem("t175")}:";
            TbTargetLabel.Text = $"{Language.GetItem("t176")}:";

            // The flag picks the token form: true gives @[...] and false gives $[...]. Both sort
            // pickers reuse the same name lists and both write into TbSortValue, so the sort
            // formula can hold either kind of token.
            SetupParameterNameControl(SourceParameterNameControl, sourceParameterNames, sourceParameterToolTip, TbSourceValue, true);
            SetupParameterNameControl(TargetParameterNameControl, targetParameterNames, targetParameterToolTip, TbTargetValue, false);
            SetupParameterNameControl(SortTargetParameterNameControl, targetParameterNames, targetParameterToolTip, TbSortValue, false);
            SetupParameterNameControl(SortSourceParameterNameControl, sourceParameterNames, sourceParameterToolTip, TbSortValue, true);

            TbSourceValue.TextChanged += Editor_OnTextChanged;
            TbTargetValue.TextChanged += Editor_OnTextChanged;
            TbSortValue.TextChanged += Editor_OnTextChanged;

            // Keeps each formula row at least as tall as the button stack beside it, so the
            // buttons are not clipped when the editor holds little text.
            StkSourceButtons.SizeChanged += (_, _) => RowSourceValue.MinHeight = StkSourceButtons.ActualHeight;
            StkTargetButtons.SizeChanged += (_, _) => RowTargetValue.MinHeight = StkTargetButtons.ActualHeight;
            StkSortButtons.SizeChanged += (_, _) => RowSortValue.MinHeight = StkSortButtons.ActualHeight;
        }

        private void SetupParameterNameControl(
            RenbeRia.View.Controls.ParameterNameControl control,
            ICollection<CategoryParameterNamesItem> parameterNames,
            string parameterToolTip,
            FormulaControl targetEditor,
            bool isSourceParameter)
        {
            // A null list means that side offers no parameters, so the picker is hidden and no
            // handler is attached.
            if (parameterNames == null)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            }

            control.CategoryParameterNamesItems = parameterNames;
            control.ToolTip = parameterToolTip;
            // The lambda captures the editor and the prefix flag, so a single InsertParameter
            // serves all four pickers.
            control.Selected += (_, e) => InsertParameter(targetEditor, e, isSourceParameter);
        }

        private void MatchKeyEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The caret is moved to the end so existing source text is kept and typing continues
            // after it.
            TbSourceValue.MoveCaretToEnd();
            TbSourceValue.Focus();
        }

        /// <summary>
        /// Passes the same window instance that Instruction_OnClick passes to ShowMe.
        /// </summary>
        private void MatchKeyEditor_OnClosed(object sender, EventArgs e)
            => SafeExecute.Execute(() => FormulaInstructionWindow.CloseMe(this));

        private void Accept_OnClick(object sender, RoutedEventArgs e)
            => SafeExecute.Execute(
                () =>
                {
                    // DataContext must be a MatchKey; any other value makes this cast throw.
                    var matchKey = (MatchKey)DataContext;
                    var invalidMessage = GetInvalidMessage(matchKey);
                    if (!string.IsNullOrEmpty(invalidMessage))
                    {
                        ShowError(invalidMessage);
                        return;
                    }

                    // Setting DialogResult closes the dialog, and this line is reached only when
                    // validation returned no message.
                    DialogResult = true;
                });

        private void Preview_OnClick(object sender, RoutedEventArgs e)
            => SafeExecute.Execute(
                () =>
                {
                    var matchKey = (MatchKey)DataContext;
                    var invalidMessage = GetInvalidMessage(matchKey);
                    if (!string.IsNullOrEmpty(invalidMessage))
                    {
                        ShowError(invalidMessage);
                        return;
                    }

                    var previewWindow = new MatchPreviewWindow
                    {
                        DataContext = _previewContextFactory(),
                        Owner = this
                    };

                    previewWindow.ShowDialog();
                });

        private string GetInvalidMessage(MatchKey matchKey)
        {
            // Checks run in a fixed order and the first failure decides the message: completeness,
            // then the token kind in the source, then the token kind in the target, then the
            // source expression before the target expression.
            if (matchKey.IsEmpty || matchKey.IsPartial)
                return Language.GetItem("err118");

            // The source must not reference target parameters. A value such as "$[Width] + 1"
            // matches the lazy pattern and returns err94.
            if (HasParameter(matchKey.Source.Value, @"\$\[(.*?)\]"))
                return Language.GetItem("err94");

            // Mirror rule for the target side: any @[...] token returns err110.
            if (HasParameter(matchKey.Target.Value, @"\@\[(.*?)\]"))
                return Language.GetItem("err110");

            // ?? stops at the first non-null result, so the target is compiled only when the
            // source returned null.
            return GetExpressionInvalidMessage(matchKey.Source) ?? GetExpressionInvalidMessage(matchKey.Target);
        }

        /// <summary>
        /// A null value is matched as an empty string, which holds no token, so it passes.
        /// </summary>
        private static bool HasParameter(string value, string pattern)
            => Regex.IsMatch(value ?? string.Empty, pattern);

        private string GetExpressionInvalidMessage(GroupKey groupKey)
        {
            // The third argument tells the expression whether the current strategy has a source
            // element. A null InvalidMessage means this side is accepted.
            var expression = new GroupKeyExpression(
                groupKey,
                _expressionOptions,
                StrategyBehavior.HasSourceElement(_strategyType));
            return expression.InvalidMessage;
        }

        private void ShowError(string message)
        {
            TbError.Text = message;
            TbError.Visibility = Visibility.Visible;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e) => DialogResult = false;

        /// <summary>
        /// Shared by all three editors: editing any formula hides the last error, so a message
        /// never stays beside text it no longer describes.
        /// </summary>
        private void Editor_OnTextChanged(object sender, EventArgs e)
        {
            TbError.Text = string.Empty;
            TbError.Visibility = Visibility.Collapsed;
        }

        private void InsertParameter(FormulaControl targetEditor, SelectedParameterInfo e, bool isSourceParameter)
        {
            // When the picker reports a key selection, the key is used instead of the name. A
            // source parameter Width becomes "@[Width]", and a target one becomes "$[Width]".
            var parameterKey = e.IsKeySelected ? e.Key : e.Name;
            var token = isSourceParameter
                ? $"@[{parameterKey}]"
                : $"$[{parameterKey}]";
            targetEditor.InsertOrReplaceText(token);
        }

        /// <summary>
        /// Each button toggles its popup, and choosing a function closes it through the matching
        /// Selected handler.
        /// </summary>
        private void BtInsertSourceFunction_OnClick(object sender, RoutedEventArgs e)
            => PopupInsertSourceFunction.IsOpen = !PopupInsertSourceFunction.IsOpen;

        private void BtInsertTargetFunction_OnClick(object sender, RoutedEventArgs e)
            => PopupInsertTargetFunction.IsOpen = !PopupInsertTargetFunction.IsOpen;

        private void BtInsertSortFunction_OnClick(object sender, RoutedEventArgs e)
            => PopupInsertSortFunction.IsOpen = !PopupInsertSortFunction.IsOpen;

        private void SelectFunctionControl_OnSourceSelected(object sender, string displayName)
            => SafeExecute.Execute(() =>
            {
                InsertFunction(TbSourceValue, displayName);
                PopupInsertSourceFunction.IsOpen = false;
            });

        private void SelectFunctionControl_OnTargetSelected(object sender, string displayName)
            => SafeExecute.Execute(() =>
            {
                InsertFunction(TbTargetValue, displayName);
                PopupInsertTargetFunction.IsOpen = false;
            });

        private void SelectFunctionControl_OnSortSelected(object sender, string displayName)
            => SafeExecute.Execute(() =>
            {
                InsertFunction(TbSortValue, displayName);
                PopupInsertSortFunction.IsOpen = false;
            });

        private void InsertFunction(FormulaControl targetEditor, string displayName)
        {
            // displayName must contain '(': otherwise IndexOf returns -1 and Substring throws. The
            // text before it is parsed into ExpressionFunction, ignoring case.
            var functionName = displayName.Substring(0, displayName.IndexOf('('));
            var function = (ExpressionFunction)Enum.Parse(typeof(ExpressionFunction), functionName, true);
            var start = displayName.IndexOf('(');
            var end = displayName.IndexOf(')');
            // Arguments exist when something sits between the parentheses. In "Round(x)", '(' is
            // at 5 and ')' is at 7, so 2 > 1 gives true. "Now()" gives 4 − 3 = 1, which is false.
            var hasArguments = end - start > 1;
            // Takes the first map entry for the same function whose Name is non-empty, so the
            // inserted text uses that mapped name.
            var entry = Interop.FunctionNameMapEntries.FirstOrDefault(entry =>
                entry.Function == function && !string.IsNullOrEmpty(entry.Name));

            if (entry != null)
            {
                // With arguments, only "Name(" is inserted so the user types the arguments next.
                // Without arguments, the call is completed as "Name()".
                targetEditor.InsertOrReplaceText(hasArguments ? $"{entry.Name}(" : $"{entry.Name}()");
                return;
            }

            // Without a mapped name, the name from the display text is used in the same way, and a
            // call without arguments is inserted exactly as displayed.
            targetEditor.InsertOrReplaceText(hasArguments ? $"{functionName}(" : displayName);
        }

        private void Instruction_OnClick(object sender, RoutedEventArgs e)
            => SafeExecute.Execute(() => FormulaInstructionWindow.ShowMe(this, "matching"));
    }
}
