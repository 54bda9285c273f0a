/*
 * Code-behind for a dialog that edits the GroupKey held in its DataContext. It has two formula
 * editors, one for the value and one for the sort value. Each editor gets a target parameter
 * picker, a source parameter picker and a function popup, and all of them insert or replace text
 * in that editor. Accept validates the key by building a GroupKeyExpression from the stored
 * options and strategy. If validation fails, the dialog shows the message; otherwise it closes
 * with a true DialogResult. Any later edit hides the error again.
 */
using System;
using System.Linq;
using Expression.Core;
using Expression.Core.Enums;
using belviRex.Formula;
using RenbeRia.Models;
using RenbeRia.View.Controls;
using ModPlusAPI;
using belviRex.Models;
using belviRex.Services;
using belviRex.View.Controls;

namespace belviRex.View.Windows
{
    using System.Collections.Generic;
    using System.Windows;
    using Enums;

    /// <summary>
    /// Interaction logic for GroupKeyEditor.xaml
    /// </summary>
    public partial class GroupKeyEditor
    {
        /// <summary>
        /// When validating, StrategyBehavior.HasSourceElement turns this value into the flag passed
        /// to GroupKeyExpression.
        /// </summary>
        private readonly StrategyType _strategyType;
        /// <summary>
        /// Handed unchanged to each GroupKeyExpression built on Accept.
        /// </summary>
        private readonly global::Expression.Core.Expression.ExpressionOptions _expressionOptions;

        public GroupKeyEditor(
            string title,
            StrategyType strategyType,
            global::Expression.Core.Expression.ExpressionOptions expressionOptions,
            ICollection<CategoryParameterNamesItem> targetParameterNames,
            string targetParameterToolTip,
            ICollection<CategoryParameterNamesItem> sourceParameterNames,
            string sourceParameterToolTip)
        {
            _strategyType = strategyType;
            _expressionOptions = expressionOptions;
            InitializeComponent();
            Title = title;
            TbHint.Text = Language.GetItem("t172");
            TbValueLabel.Text = Language.GetItem("t174") + ":";
            TbValue.ToolTip = Language.GetItem("t164");

            // Both editors get the same parameter lists. The last argument chooses whether a
            // picker inserts the @[...] source form or the $[...] target form.
            SetupParameterNameControl(TargetParameterNameControl, targetParameterNames, targetParameterToolTip, TbValue, false);
            SetupParameterNameControl(SourceParameterNameControl, sourceParameterNames, sourceParameterToolTip, TbValue, true);

            SetupParameterNameControl(SortTargetParameterNameControl, targetParameterNames, targetParameterToolTip, TbSortValue, false);
            SetupParameterNameControl(SortSourceParameterNameControl, sourceParameterNames, sourceParameterToolTip, TbSortValue, true);

            // An edit in either editor clears any validation error that is shown.
            TbValue.TextChanged += Editor_OnTextChanged;
            TbSortValue.TextChanged += Editor_OnTextChanged;

            // Keeps each editor row at least as tall as its button stack whenever that stack is
            // resized.
            StkValueButtons.SizeChanged += (_, _) => RowValue.MinHeight = StkValueButtons.ActualHeight;
            StkSortButtons.SizeChanged += (_, _) => RowSortValue.MinHeight = StkSortButtons.ActualHeight;
        }

        private void SetupParameterNameControl(ParameterNameControl control, ICollection<CategoryParameterNamesItem> parameterNames, string parameterToolTip, FormulaControl targetEditor, bool isSourceParameter)
        {
            // A null list hides the picker and attaches no Selected handler, so nothing can be
            // inserted from that side.
            if (parameterNames == null)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            }

            control.CategoryParameterNamesItems = parameterNames;
            control.ToolTip = parameterToolTip;
            // The lambda captures the target editor and the source flag, so each picker writes
            // only into its own editor.
            control.Selected += (_, e) => InsertParameter(targetEditor, e, isSourceParameter);
        }

        private void GroupKeyEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            TbValue.MoveCaretToEnd();
            TbValue.Focus();
        }

        private void GroupKeyEditor_OnClosed(object sender, EventArgs e)
        {
            SafeExecute.Execute(() => FormulaInstructionWindow.CloseMe(this));
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(
                () =>
                {
                    // The cast throws inside SafeExecute if the DataContext is not a GroupKey.
                    var groupKey = (GroupKey)DataContext;

                    var invalidMessage = GetExpressionInvalidMessage(groupKey);
                    // A null or empty message means the key is valid. Otherwise the error is shown
                    // and the dialog stays open.
                    if (!string.IsNullOrEmpty(invalidMessage))
                    {
                        TbError.Text = invalidMessage;
                        TbError.Visibility = Visibility.Visible;
                    }
                    else
                        DialogResult = true;
                });
        }

        private string GetExpressionInvalidMessage(GroupKey groupKey)
        {
            var groupingExpression = new GroupKeyExpression(
                groupKey,
                _expressionOptions,
                StrategyBehavior.HasSourceElement(_strategyType));
            // Validity is whatever the expression reports for this key, these options and the
            // strategy's source-element flag.
            return groupingExpression.InvalidMessage;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Editor_OnTextChanged(object sender, EventArgs e)
        {
            TbError.Text = string.Empty;
            TbError.Visibility = Visibility.Collapsed;
        }

        private void InsertParameter(FormulaControl targetEditor, SelectedParameterInfo e, bool isSourceParameter)
        {
            // A key selection inserts the key instead of the display name; for example, Width
            // becomes $[Width] as a target or @[Width] as a source.
            var name = e.IsKeySelected ? e.Key : e.Name;
            targetEditor.InsertOrReplaceText(isSourceParameter ? "@[" + name + "]" : "$[" + name + "]");
        }

        private void BtInsertFunction_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click toggles the popup, so a second click closes it.
            PopupInsertFunction.IsOpen = !PopupInsertFunction.IsOpen;
        }

        private void BtInsertSortFunction_OnClick(object sender, RoutedEventArgs e)
        {
            PopupInsertSortFunction.IsOpen = !PopupInsertSortFunction.IsOpen;
        }

        private void SelectFunctionControl_OnSelected(object sender, string displayName)
        {
            SafeExecute.Execute(
                () =>
                {
                    InsertFunction(TbValue, displayName);
                    PopupInsertFunction.IsOpen = false;
                });
        }

        private void SelectFunctionControl_OnSortSelected(object sender, string displayName)
        {
            SafeExecute.Execute(
                () =>
                {
                    InsertFunction(TbSortValue, displayName);
                    PopupInsertSortFunction.IsOpen = false;
                });
        }

        private void InsertFunction(FormulaControl targetEditor, string displayName)
        {
            // The part of displayName before '(' is parsed case-insensitively as an
            // ExpressionFunction. A name without '(' or an unknown name throws, and the caller's
            // SafeExecute catches it.
            string functionName = displayName.Substring(0, displayName.IndexOf('('));
            var function = (ExpressionFunction)Enum.Parse(
                typeof(ExpressionFunction),
                functionName,
                ignoreCase: true);
            var bracketIndex = displayName.IndexOf('(');
            var bracketIndex2 = displayName.IndexOf(')');
            // The function takes parameters when anything lies between the brackets. "Round(x)"
            // has '(' at 5 and ')' at 7, a gap of 2, so true; "Now()" has a gap of 1, so false.
            var functionHasParameters = bracketIndex2 - bracketIndex > 1;

            // The first map entry for this function with a non-empty name replaces the built-in
            // name.
            var entry = Interop.FunctionNameMapEntries.FirstOrDefault(entry =>
                entry.Function == function && !string.IsNullOrEmpty(entry.Name));
            if (entry is not null)
            {
                // With parameters, only the name and "(" are inserted so arguments can be typed
                // next; without parameters, empty brackets complete the call.
                targetEditor.InsertOrReplaceText(
                    functionHasParameters ? entry.Name + "(" : entry.Name + "()");
            }
            else
            {
                // An unmapped function inserts "Round(" when it has parameters, or the display
                // name unchanged, such as "Now()".
                targetEditor.InsertOrReplaceText(
                    functionHasParameters ? functionName + "(" : displayName);
            }
        }

        private void Instruction_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the instruction window at its "grouping" topic, tied to this editor; closing
            // the editor closes it again.
            SafeExecute.Execute(() => FormulaInstructionWindow.ShowMe(this, "grouping"));
        }
    }
}
