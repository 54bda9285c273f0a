/*
 * Edits a MatchKey that the caller sets as DataContext, in three FormulaControl editors for
 * source, target and sort text, with parameter pickers and function popups that insert text at the
 * caret. Source parameters are inserted as @[name] and target parameters as $[name]. Validation
 * rejects $[...] in the source text and @[...] in the target text, then builds a
 * GroupKeyExpression for each side from the stored options and strategy type. Accept and Preview
 * run the same validation, and any edit hides the shown error. DialogResult becomes true only when
 * validation passes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using belviRex.Enums;
using belviRex.Formula;
using belviRex.Models;
using belviRex.Services;
using belviRex.View.Controls;
using RenbeRia.Models;
using RenbeRia.View.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;

namespace belviRex.View.Windows;

/// <summary>
/// Interaction logic for MatchKeyEditor.xaml
/// </summary>
public partial class MatchKeyEditor
{
    /// <summary>
    /// Passed to StrategyBehavior.HasSourceElement each time a side is built as an expression for
    /// validation.
    /// </summary>
    private readonly StrategyType _strategyType;
    private readonly Expression.Core.Expression.ExpressionOptions _expressionOptions;
    /// <summary>
    /// Invoked on every Preview click, so each preview window gets a newly built context.
    /// </summary>
    private readonly Func<MatchPreviewContext> _previewContextFactory;

    /// <summary>
    /// Создание объекта <see cref="MatchKeyEditor"/>
    /// </summary>
    public MatchKeyEditor(
        string title,
        StrategyType strategyType,
        Expression.Core.Expression.ExpressionOptions expressionOptions,
        System.Collections.Generic.ICollection<CategoryParameterNamesItem> targetParameterNames,
        string targetParameterToolTip,
        System.Collections.Generic.ICollection<CategoryParameterNamesItem> sourceParameterNames,
        string sourceParameterToolTip,
        Func<MatchPreviewContext> previewContextFactory)
    {
        _strategyType = strategyType;
        _expressionOptions = expressionOptions;
        _previewContextFactory = previewContextFactory;
        InitializeComponent();
        Title = title;
        TbHint.Text = Language.GetItem("t195");
        TbSourceLabel.Text = Language.GetItem("t175") + ":";
        TbTargetLabel.Text = Language.GetItem("t176") + ":";
        SetupParameterNameControl(SourceParameterNameControl, sourceParameterNames, sourceParameterToolTip, TbSourceValue, true);
        SetupParameterNameControl(TargetParameterNameControl, targetParameterNames, targetParameterToolTip, TbTargetValue, false);
        // The sort editor gets both pickers: the target picker inserts $[...] and the source
        // picker inserts @[...] into the same TbSortValue.
        SetupParameterNameControl(SortTargetParameterNameControl, targetParameterNames, targetParameterToolTip, TbSortValue, false);
        SetupParameterNameControl(SortSourceParameterNameControl, sourceParameterNames, sourceParameterToolTip, TbSortValue, true);
        // An edit in any of the three editors hides the current error until the next Accept or
        // Preview check.
        TbSourceValue.TextChanged += Editor_OnTextChanged;
        TbTargetValue.TextChanged += Editor_OnTextChanged;
        TbSortValue.TextChanged += Editor_OnTextChanged;
        // Each value row's minimum height follows its button stack, so the row never shrinks below
        // the buttons beside it.
        StkSourceButtons.SizeChanged += (_, _) => RowSourceValue.MinHeight = StkSourceButtons.ActualHeight;
        StkTargetButtons.SizeChanged += (_, _) => RowTargetValue.MinHeight = StkTargetButtons.ActualHeight;
        StkSortButtons.SizeChanged += (_, _) => RowSortValue.MinHeight = StkSortButtons.ActualHeight;
    }

    private void SetupParameterNameControl(
        ParameterNameControl control,
        System.Collections.Generic.ICollection<CategoryParameterNamesItem> parameterNames,
        string parameterToolTip,
        FormulaControl targetEditor,
        bool isSourceParameter)
    {
        // A null list hides the picker and attaches no Selected handler, so that picker inserts
        // nothing.
        if (parameterNames is null)
        {
            control.Visibility = System.Windows.Visibility.Collapsed;
            return;
        }

        control.CategoryParameterNamesItems = parameterNames;
        control.ToolTip = parameterToolTip;
        control.Selected += (_, e) => InsertParameter(targetEditor, e, isSourceParameter);
    }

    private void MatchKeyEditor_OnLoaded(object sender, RoutedEventArgs e)
    {
        TbSourceValue.MoveCaretToEnd();
        TbSourceValue.Focus();
    }

    private void MatchKeyEditor_OnClosed(object sender, EventArgs e)
    {
        // Closes the formula instruction window opened for this editor, if one is open.
        SafeExecute.Execute(() => FormulaInstructionWindow.CloseMe(this));
    }

    private void Accept_OnClick(object sender, RoutedEventArgs e)
    {
        SafeExecute.Execute(() =>
        {
            // DataContext must be a MatchKey; any other object makes the cast throw.
            var matchKey = (MatchKey)DataContext;
            var invalidMessage = GetInvalidMessage(matchKey);
            if (!string.IsNullOrEmpty(invalidMessage))
            {
                ShowError(invalidMessage);
                return;
            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true; on
            // invalid input the window stays open with the error shown.
            DialogResult = true;
        });
    }

    private void Preview_OnClick(object sender, RoutedEventArgs e)
    {
        SafeExecute.Execute(() =>
        {
            var matchKey = (MatchKey)DataContext;
            var invalidMessage = GetInvalidMessage(matchKey);
            if (!string.IsNullOrEmpty(invalidMessage))
            {
                ShowError(invalidMessage);
                return;
            }

            // The preview opens only for a valid key, as a modal window owned by this editor.
            new MatchPreviewWindow
                {
                    DataContext = _previewContextFactory(),
                    Owner = this
                }
                .ShowDialog();
        });
    }

    private string GetInvalidMessage(MatchKey matchKey)
    {
        // Checks run in order and the first failure wins: an empty or partial key, then a $[...]
        // reference in the source text, then an @[...] reference in the target text, then the
        // source expression and finally the target expression.
        if (matchKey.IsEmpty || matchKey.IsPartial)
            return Language.GetItem("err118");
        // For example, the source text "@[A] + $[B]" matches at "$[B]" and fails here, while "@[A]
        // + @[B]" passes on to the next check.
        if (HasParameter(matchKey.Source.Value, "\\$\\[(.*?)\\]"))
            return Language.GetItem("err94");
        if (HasParameter(matchKey.Target.Value, "\\@\\[(.*?)\\]"))
            return Language.GetItem("err110");

        // ?? skips only null, so the target is built only when the source message is null; an
        // empty message is returned as is and callers treat it as valid.
        return GetExpressionInvalidMessage(matchKey.Source) ??
               GetExpressionInvalidMessage(matchKey.Target);
    }

    private static bool HasParameter(string value, string pattern)
    {
        // A null value is matched as empty text, which never matches either pattern.
        return Regex.IsMatch(value ?? string.Empty, pattern);
    }

    private string GetExpressionInvalidMessage(GroupKey groupKey)
    {
        // The expression is built only to read InvalidMessage; the third argument says whether the
        // strategy type has a source element.
        var expression = new GroupKeyExpression(
            groupKey,
            _expressionOptions,
            StrategyBehavior.HasSourceElement(_strategyType),
            null);
        return expression.InvalidMessage;
    }

    private void ShowError(string message)
    {
        TbError.Text = message;
        TbError.Visibility = System.Windows.Visibility.Visible;
    }

    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void Editor_OnTextChanged(object sender, EventArgs e)
    {
        TbError.Text = string.Empty;
        TbError.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void InsertParameter(FormulaControl targetEditor, SelectedParameterInfo e, bool isSourceParameter)
    {
        // A key selection inserts the key rather than the name. For name A, a source pick inserts
        // @[A] and a target pick inserts $[A].
        var name = e.IsKeySelected ? e.Key : e.Name;
        targetEditor.InsertOrReplaceText(isSourceParameter ? $"@[{name}]" : $"$[{name}]");
    }

    private void BtInsertSourceFunction_OnClick(object sender, RoutedEventArgs e)
    {
        // Each button click toggles its popup, so a second click closes it.
        PopupInsertSourceFunction.IsOpen = !PopupInsertSourceFunction.IsOpen;
    }

    private void BtInsertTargetFunction_OnClick(object sender, RoutedEventArgs e)
    {
        PopupInsertTargetFunction.IsOpen = !PopupInsertTargetFunction.IsOpen;
    }

    private void BtInsertSortFunction_OnClick(object sender, RoutedEventArgs e)
    {
        PopupInsertSortFunction.IsOpen = !PopupInsertSortFunction.IsOpen;
    }

    private void SelectFunctionControl_OnSourceSelected(object sender, string displayName) =>
        SafeExecute.Execute(() =>
        {
            InsertFunction(TbSourceValue, displayName);
            // The popup is closed only after the insertion succeeds.
            PopupInsertSourceFunction.IsOpen = false;
        });

    private void SelectFunctionControl_OnTargetSelected(object sender, string displayName) =>
        SafeExecute.Execute(() =>
        {
            InsertFunction(TbTargetValue, displayName);
            PopupInsertTargetFunction.IsOpen = false;
        });

    private void SelectFunctionControl_OnSortSelected(object sender, string displayName) =>
        SafeExecute.Execute(() =>
        {
            InsertFunction(TbSortValue, displayName);
            PopupInsertSortFunction.IsOpen = false;
        });

    private void InsertFunction(FormulaControl targetEditor, string displayName)
    {
        // displayName is read as Name(args). Without '(' IndexOf gives -1 and Substring throws,
        // and a name missing from ExpressionFunction makes the case-insensitive Enum.Parse throw;
        // callers run this inside SafeExecute.Execute.
        var functionName = displayName.Substring(0, displayName.IndexOf('('));
        var exFunction = (Expression.Core.Enums.ExpressionFunction)Enum.Parse(
            typeof(Expression.Core.Enums.ExpressionFunction),
            functionName,
            true);
        var openBracketIndex = displayName.IndexOf('(');
        var closeBracketIndex = displayName.IndexOf(')');
        // Example: "Abc(x)" gives indexes 3 and 5, a difference of 2, so arguments are expected
        // and only "Abc(" is inserted. "Abc()" gives 3 and 4, a difference of 1, so the call is
        // inserted with empty brackets.
        var hasArguments = closeBracketIndex - openBracketIndex > 1;
        // Takes the first map entry for this function that has a non-empty name; that name
        // replaces the displayed one in the inserted text.
        var functionEntry = Interop.FunctionNameMapEntries.FirstOrDefault(entry =>
            entry.Function == exFunction && !string.IsNullOrEmpty(entry.Name));

        if (functionEntry is not null)
        {
            targetEditor.InsertOrReplaceText(hasArguments
                ? functionEntry.Name + "("
                : functionEntry.Name + "()");
        }
        else
        {
            // With no map entry, the display text is used: its name plus "(" when arguments are
            // expected, otherwise the whole display name.
            targetEditor.InsertOrReplaceText(hasArguments
                ? functionName + "("
                : displayName);
        }
    }

    private void Instruction_OnClick(object sender, RoutedEventArgs e)
    {
        // Opens the instruction window for the "matching" topic, owned by this editor.
        SafeExecute.Execute(() => FormulaInstructionWindow.ShowMe(this, "matching"));
    }
}
