/*
 * Backs a dialog for editing a formula bound through DataContext. It fills the source and target
 * parameter pickers and lists project info and global parameters. Each pick or function choice
 * becomes a token or call text, inserted through GetTextBoxForInsert into the main editor or the
 * field value control that last had focus. Focus handlers keep _focusedFieldTextBox current.
 * Accept validates every edit expression before closing with DialogResult true. The wrap text
 * choice is stored in the user config, and new named fields are created through an input dialog
 * that rejects existing keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Expression.Core;
using Expression.Core.Enums;
using ModPlusAPI;
using ModPlusStyle.Controls.Dialogs;
using RenbeRia.Models;
using RenbeRia.Utils;
using belviRex.Enums;
using belviRex.Formula;
using belviRex.Services;
using belviRex.View.Controls;

namespace belviRex.View.Windows
{
    /// <summary>
    /// Редактор формул
    /// </summary>
    public partial class FormulaEditor
    {
        /// <summary>
        /// Strategy chosen by the caller; Accept uses it to tell GetEditExpressions whether the
        /// strategy has a source element.
        /// </summary>
        private readonly StrategyType _strategyType;
        /// <summary>
        /// Field value control that last got focus; null means insertions go to the main editor.
        /// </summary>
        private FormulaControl _focusedFieldTextBox;

        /// <summary>
        /// The keys in existField are registered in the editor with empty values. An empty
        /// globalParameterNames list shows a message instead of the list.
        /// </summary>
        public FormulaEditor(
            StrategyType strategyType,
            IReadOnlyCollection<RevitBuiltInCategory> sourceCategories,
            IEnumerable<RevitBuiltInCategory> targetCategories,
            ICollection<CategoryParameterNamesItem> targetTypeParameters,
            string sourceParameterToolTip,
            string targetParameterToolTip,
            IEnumerable<Field> existField,
            IList<DisplayParameter> projectInfoParameters,
            IList<DisplayParameter> globalParameterNames)
        {
            _strategyType = strategyType;
            InitializeComponent();
            Title = Language.GetItem("t31");
            // With no source categories the source picker is hidden, so no @[...] tokens can be
            // picked.
            if (sourceCategories.Any())
            {
                SourceParameterNameControl.CategoryParameterNamesItems =
                    ElementApplyFilter
                        .SearchParameterNamesFromInstancesInCurrentDocument(sourceCategories)
                        .ToList();
                SourceParameterNameControl.ToolTip = sourceParameterToolTip;
            }
            else
            {
                SourceParameterNameControl.Visibility = Visibility.Collapsed;
            }

            // Explicit type parameters win; a null or empty collection falls back to names found
            // on instances of the target categories in the current document.
            if (targetTypeParameters == null || !targetTypeParameters.Any())
                TargetParameterNameControl.CategoryParameterNamesItems =
                    ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(
                            targetCategories)
                        .ToList();
            else
                TargetParameterNameControl.CategoryParameterNamesItems = targetTypeParameters;
            TargetParameterNameControl.ToolTip = targetParameterToolTip;

            SourceParameterNameControl.Selected += SourceParameterNameControlOnParameterSelected;
            TargetParameterNameControl.Selected += TargetParameterNameControlOnParameterSelected;

            // Wrap text
            if (!bool.TryParse(UserConfigFile.GetValue("belviRex", "FormulaWrapText"),
                    out var wrapText) || wrapText)
            {
                // A missing or unparsable stored value counts as true, so wrapping is the default
                // and only a stored "false" turns it off.
                ChkWrapText.IsChecked = true;
                TbEditor.WrapText = true;
            }
            else
            {
                ChkWrapText.IsChecked = false;
                TbEditor.WrapText = false;
            }

            // Handlers are attached after the initial IsChecked is set, so restoring the state
            // does not write it back to the config.
            ChkWrapText.Checked += WrapText_OnChecked;
            ChkWrapText.Unchecked += WrapText_OnUnchecked;

            TbEditor.TextChanged += TbEditor_OnTextChanged;
            TbEditor.CreateFieldClicked += TbEditorOnCreateFieldClicked;

            foreach (var field in existField)
            {
                TbEditor.AddField(field.Key, string.Empty);
            }

            LbProjectInfoParameters.ItemsSource = projectInfoParameters;
            if (globalParameterNames.Count == 0)
            {
                LbGlobalParameters.Visibility = Visibility.Collapsed;
                TbNoGlobalParametersMessage.Visibility = Visibility.Visible;
            }
            else
            {
                LbGlobalParameters.Visibility = Visibility.Visible;
                TbNoGlobalParametersMessage.Visibility = Visibility.Collapsed;
                LbGlobalParameters.ItemsSource = globalParameterNames;
            }
        }

        /// <summary>
        /// Caret goes to the end so typing appends to the existing formula.
        /// </summary>
        private void FormulaEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            TbEditor.MoveCaretToEnd();
            TbEditor.Focus();
        }

        /// <summary>
        /// Closes the instruction window opened for this editor, if any.
        /// </summary>
        private void FormulaEditor_OnClosed(object sender, EventArgs e)
        {
            SafeExecute.Execute(() => { FormulaInstructionWindow.CloseMe(this); });
        }

        private void SourceParameterNameControlOnParameterSelected(object sender, SelectedParameterInfo e)
        {
            var textBoxForInsert = GetTextBoxForInsert();
            // Inserts the parameter's Key or Name, depending on which the picker reports, wrapped
            // as a source token, for example "@[Width]".
            textBoxForInsert.InsertOrReplaceText(e.IsKeySelected ? $"@[{e.Key}]" : $"@[{e.Name}]");
        }

        private void TargetParameterNameControlOnParameterSelected(object sender, SelectedParameterInfo e)
        {
            // On an empty formula the target token gets "=" appended to start an assignment, for
            // example "$[Width]="; otherwise only the token is inserted.
            if (e.IsKeySelected)
                GetTextBoxForInsert().InsertOrReplaceText(string.IsNullOrEmpty(TbEditor.Formula)
                    ? $"$[{e.Key}]="
                    : $"$[{e.Key}]");
            else
                GetTextBoxForInsert().InsertOrReplaceText(string.IsNullOrEmpty(TbEditor.Formula)
                    ? $"$[{e.Name}]="
                    : $"$[{e.Name}]");
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            var formula = (Formula.Formula)DataContext;
            var editExpressions = formula
                .GetEditExpressions(StrategyBehavior.HasSourceElement(_strategyType), false)
                .ToList();
            // If an expression is already invalid, its message is shown and the Validate pass
            // below is skipped.
            var invalidMessage = editExpressions.FirstOrDefault(ex => !ex.IsValid)?.InvalidMessage;
            if (string.IsNullOrEmpty(invalidMessage))
            {
                // Every expression is validated; because the loop keeps overwriting, the message
                // of the last invalid one is shown.
                foreach (var expression in editExpressions)
                {
                    expression.Validate();
                    if (!expression.IsValid)
                        invalidMessage = expression.InvalidMessage;
                }
            }

            // The dialog stays open and shows the error; any later text change hides it again.
            if (!string.IsNullOrEmpty(invalidMessage))
            {
                TbError.Visibility = Visibility.Visible;
                TbError.Text = invalidMessage;
            }
            else
                DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Clears a stale validation error as soon as the formula is edited.
        /// </summary>
        private void TbEditor_OnTextChanged(object sender, EventArgs e)
        {
            TbError.Text = string.Empty;
            TbError.Visibility = Visibility.Collapsed;
        }

        private void BtInsertFunction_OnClick(object sender, RoutedEventArgs e)
        {
            PopupInsertFunction.IsOpen = !PopupInsertFunction.IsOpen;
        }

        // ReSharper disable once InconsistentNaming
        private void SelectFunctionControl_OnSelected(object sender, string displayName)
        {
            // displayName has the form "Name(args)". For "F(x, y)" the brackets sit at 1 and 6,
            // the difference of 5 exceeds 1, so arguments are used; for "F()" the difference is 1,
            // so they are not. A name that does not parse as an ExpressionFunction makes
            // Enum.Parse throw inside this lambda.
            SafeExecute.Execute(() =>
            {
                // get function name
                var functionName = displayName.Substring(0, displayName.IndexOf('('));
                var ef = (ExpressionFunction)Enum.Parse(typeof(ExpressionFunction), functionName, true);
                // get first and last bracket before "arguments"
                var firstBracketIndex = displayName.IndexOf('(');
                var lastBracketIndex = displayName.IndexOf(')');
                // check that function contains arguments
                var useArguments = lastBracketIndex - firstBracketIndex > 1;
                // get localized name
                var functionNameMapEntry =
                    Interop.FunctionNameMapEntries.FirstOrDefault(entry =>
                        entry.Function == ef && !string.IsNullOrEmpty(entry.Name));
                // Uses the first map entry for this function that has a non-empty name. With
                // arguments only "Name(" is inserted so the user types them; without arguments the
                // full empty call "Name()" is inserted.
                if (functionNameMapEntry != null)
                {
                    var insertText = useArguments
                        ? $"{functionNameMapEntry.Name}("
                        : $"{functionNameMapEntry.Name}()";
                    GetTextBoxForInsert().InsertOrReplaceText(insertText);
                }
                else
                {
                    // Without a map entry, a function with arguments inserts "F(", and one without
                    // inserts displayName unchanged.
                    var insertText = useArguments ? $"{functionName}(" : displayName;
                    GetTextBoxForInsert().InsertOrReplaceText(insertText);
                }

                PopupInsertFunction.IsOpen = false;
            });
        }

        // ReSharper disable once InconsistentNaming
        private void SelectFunctionControl_OnWriteBackSelected(object sender, WriteBackFunction function)
        {
            SafeExecute.Execute(() =>
            {
                // The enum value's name upper-cased plus "(", for example a value Foo inserts
                // "FOO(".
                GetTextBoxForInsert().InsertOrReplaceText(function.ToString().ToUpperInvariant() + "(");
                PopupInsertFunction.IsOpen = false;
            });
        }

        private void Instruction_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                FormulaInstructionWindow.ShowMe(this, null);
            });
        }

        private void WrapText_OnChecked(object sender, RoutedEventArgs e)
        {
            TbEditor.WrapText = true;
            UserConfigFile.SetValue("belviRex", "FormulaWrapText", "true", true);
        }

        private void WrapText_OnUnchecked(object sender, RoutedEventArgs e)
        {
            TbEditor.WrapText = false;
            UserConfigFile.SetValue("belviRex", "FormulaWrapText", "false", true);
        }

        // ReSharper disable once InconsistentNaming
        private FormulaControl GetTextBoxForInsert()
        {
            // The focused main editor wins; otherwise the last focused field value control, and
            // the main editor if none was recorded.
            if (TbEditor.IsFocused)
                return TbEditor;
            return _focusedFieldTextBox ?? TbEditor;
        }

        private void FieldValue_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // A sender that is not a FormulaControl yields null, which sends insertions to the
            // main editor.
            _focusedFieldTextBox = sender as FormulaControl;
        }

        private void FieldKey_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typing "<" or ">" in a field key; only typed text input passes through this
            // handler.
            if (e.Text is "<" or ">")
                e.Handled = true;
        }

        // ReSharper disable once InconsistentNaming
        private async void TbEditorOnCreateFieldClicked(object sender, string e)
        {
            // The rule gets a snapshot of the current field keys, so the entered key must differ
            // from all of them.
            var formula = (Formula.Formula)DataContext;
            var result = await DialogManager.ShowInputAsync(
                this,
                Language.GetItem("t62"),
                null,
                null,
                new FieldValidationRule(formula.EditFields.Select(f => f.Key).ToList()));
            // A null or empty result adds nothing.
            if (!string.IsNullOrEmpty(result))
            {
                // The new field is stored in the formula and registered in the editor, with the
                // text passed by the event as its value.
                formula.EditFields.Add(new Field() { Key = result, Value = e });
                TbEditor.AddField(result, e);
            }
        }

        private void TbEditor_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the main editor forgets the remembered field, so later insertions go to the
            // editor.
            _focusedFieldTextBox = null;
        }

        private void BtInsertGlobalParameter_OnClick(object sender, RoutedEventArgs e)
        {
            PopupGlobalParameters.IsOpen = !PopupGlobalParameters.IsOpen;
        }

        private void LbGlobalParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this handler again, and this guard makes
            // that call a no-op. The reset also lets the same item be picked twice in a row.
            if (LbGlobalParameters.SelectedIndex == -1)
                return;
            if (LbGlobalParameters.SelectedItem is DisplayParameter dp)
            {
                // Global parameters are inserted as "%[Name]", for example "%[Height]".
                GetTextBoxForInsert().InsertOrReplaceText(
                    // ReSharper disable once StringLiteralTypo
                    $"%[{dp.Name}]");
            }

            LbGlobalParameters.SelectedIndex = -1;
            PopupGlobalParameters.IsOpen = false;
        }

        private void BtInsertProjectInfoParameter_OnClick(object sender, RoutedEventArgs e)
        {
            PopupProjectInfoParameters.IsOpen = !PopupProjectInfoParameters.IsOpen;
        }

        private void LbProjectInfoParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard as for global parameters: the reset below re-enters this handler with
            // index -1.
            if (LbProjectInfoParameters.SelectedIndex == -1)
                return;
            if (LbProjectInfoParameters.SelectedItem is DisplayParameter dp)
            {
                // Project info parameters are inserted as "#[Name]".
                GetTextBoxForInsert().InsertOrReplaceText(
                    // ReSharper disable once StringLiteralTypo
                    $"#[{dp.Name}]");
            }

            LbProjectInfoParameters.SelectedIndex = -1;
            PopupProjectInfoParameters.IsOpen = false;
        }

        /// <summary>
        /// Validation rule for the new field key dialog that fails when the key is already in use.
        /// </summary>
        class FieldValidationRule : ValidationRule
        {
            private readonly List<string> _existFieldKeys;

            public FieldValidationRule(List<string> existFieldKeys)
            {
                _existFieldKeys = existFieldKeys;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // A null value is compared as the empty string. Contains uses object equality,
                // which for strings is ordinal and case-sensitive, so an existing key "A" rejects
                // "A" but accepts "a".
                var v = value ?? string.Empty;
                return _existFieldKeys.Cast<object>().Contains(v)
                    ? new ValidationResult(false, string.Format(Language.GetItem("err51"), v))
                    : ValidationResult.ValidResult;
            }
        }
    }
}
