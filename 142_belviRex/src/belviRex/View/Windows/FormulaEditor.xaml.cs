/*
 * Provides the formula editing dialog, which works on a Formula object taken from DataContext. The
 * constructor fills the source and target parameter pickers, restores the wrap-text setting from
 * the user config, wires the event handlers and loads existing field keys and global parameters.
 * Pickers, the function popup and the parameter lists insert tokens such as "@[...]", "$[...]",
 * "%[...]" and "#[...]" into the text box chosen by GetTextBoxForInsert. That choice follows the
 * focus handlers through _focusedFieldTextBox. Accept validates the formula's expressions and
 * either shows an error or closes with DialogResult true, and create-field requests prompt for a
 * unique key.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using belviRex.Enums;
using belviRex.Formula;
using belviRex.Services;
using belviRex.View.Controls;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace belviRex.View.Windows
{
    /// <summary>
    /// Логика взаимодействия для FormulaEditor.xaml
    /// </summary>
    public partial class FormulaEditor
    {
        /// <summary>
        /// Read only in Accept_OnClick, where it decides whether expressions are built with a
        /// source element.
        /// </summary>
        private readonly StrategyType _strategyType;
        /// <summary>
        /// Field value box that last received focus. It is reset to null when TbEditor gets focus,
        /// and null means insertions go to TbEditor.
        /// </summary>
        private FormulaControl _focusedFieldTextBox;
        
        /// <summary>
        /// Окно для работы с редактором формул
        /// </summary>
        /// <param name="strategyType">Тип стратегии</param>
        /// <param name="sourceCategories">Категории, к которым применяется стратегия</param>
        /// <param name="targetCategories">Категории, параметры которых будут изменятся</param>
        /// <param name="targetTypeParameters">Параметры типов элментов</param>
        /// <param name="sourceParameterToolTip">Описание параметра источника</param>
        /// <param name="targetParameterToolTip">Описание назначения</param>
        /// <param name="existField">Занятые строковые поля</param>
        /// <param name="projectInfoParameters">Информация о проекте</param>
        /// <param name="globalParameterNames">Глобальные параметры</param>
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
            // Must run before any named control below is touched, because those controls are
            // created here.
            InitializeComponent();
            Title = Language.GetItem("t31");
            // With no source categories the source picker is hidden and receives no items or
            // tooltip.
            if (sourceCategories.Any())
            {
                SourceParameterNameControl.CategoryParameterNamesItems =
                    ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(sourceCategories).ToList();
                SourceParameterNameControl.ToolTip = sourceParameterToolTip;
            }
            else
            {
                SourceParameterNameControl.Visibility = Visibility.Collapsed;
            }

            // Explicitly passed type parameters win. A null or empty collection falls back to
            // parameter names found on instances of the target categories in the current document.
            if (targetTypeParameters == null || !targetTypeParameters.Any())
            {
                TargetParameterNameControl.CategoryParameterNamesItems =
                    ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(targetCategories).ToList();
            }
            else
            {
                TargetParameterNameControl.CategoryParameterNamesItems = targetTypeParameters;
            }

            TargetParameterNameControl.ToolTip = targetParameterToolTip;
            SourceParameterNameControl.Selected += SourceParameterNameControlOnParameterSelected;
            TargetParameterNameControl.Selected += TargetParameterNameControlOnParameterSelected;

            // Wrapping is on unless the stored value parses as false. A missing or unparsable
            // value gives goodBoolean false and turns wrapping on, while a stored "False" or
            // "false" turns it off.
            var goodBoolean = bool.TryParse(UserConfigFile.GetValue("belviRex", "FormulaWrapText"), out var b);
            if (!goodBoolean || b)
            {
                ChkWrapText.IsChecked = true;
                TbEditor.WrapText = true;
            }
            else
            {
                ChkWrapText.IsChecked = false;
                TbEditor.WrapText = false;
            }

            // Subscribed only after IsChecked is set, so the initial assignment does not fire
            // these handlers and rewrite the config value.
            ChkWrapText.Checked += WrapText_OnChecked;
            ChkWrapText.Unchecked += WrapText_OnUnchecked;
            TbEditor.TextChanged += TbEditor_OnTextChanged;
            TbEditor.CreateFieldClicked += TbEditorOnCreateFieldClicked;

            // Existing fields are registered by key only, each with an empty value.
            foreach (var field in existField)
            {
                TbEditor.AddField(field.Key, string.Empty);
            }

            LbProjectInfoParameters.ItemsSource = projectInfoParameters;
            // An empty list hides the list box and shows a message instead, so the list is never
            // bound empty.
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

        private void FormulaEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Places the caret after any existing formula text so typing continues at the end.
            TbEditor.MoveCaretToEnd();
            TbEditor.Focus();
        }

        /// <summary>
        /// Closes the instruction window tied to this editor when the editor closes, inside
        /// SafeExecute.
        /// </summary>
        private void FormulaEditor_OnClosed(object sender, System.EventArgs e) => 
            SafeExecute.Execute(() => FormulaInstructionWindow.CloseMe(this));

        private void SourceParameterNameControlOnParameterSelected(object sender, SelectedParameterInfo e)
        {
            // Inserts the key or the name depending on what was picked, for example "@[Width]".
            GetTextBoxForInsert().InsertOrReplaceText(e.IsKeySelected ? "@[" + e.Key + "]" : "@[" + e.Name + "]");
        }

        private void TargetParameterNameControlOnParameterSelected(object sender, SelectedParameterInfo e)
        {
            // When the formula is still empty, "=" is appended so the first target token starts an
            // assignment. Picking name "Mark" into an empty editor inserts "$[Mark]=", and into a
            // non-empty one inserts "$[Mark]".
            if (e.IsKeySelected)
                GetTextBoxForInsert().InsertOrReplaceText(string.IsNullOrEmpty(TbEditor.Formula)
                    ? "$[" + e.Key + "]="
                    : "$[" + e.Key + "]");
            else
                GetTextBoxForInsert().InsertOrReplaceText(string.IsNullOrEmpty(TbEditor.Formula)
                    ? "$[" + e.Name + "]="
                    : "$[" + e.Name + "]");
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            // DataContext must hold a Formula, otherwise the cast throws.
            var formula = (Formula.Formula)DataContext;
            var expressions = formula
                .GetEditExpressions(StrategyBehavior.HasSourceElement(_strategyType), false)
                .ToList();

            // If an expression is already invalid, its message is used without revalidating.
            // Otherwise every expression is validated and the last invalid one's message is kept.
            string invalidMessage = expressions.FirstOrDefault(ex => !ex.IsValid)?.InvalidMessage;
            if (string.IsNullOrEmpty(invalidMessage))
            {
                foreach (var exper in expressions)
                {
                    exper.Validate();
                    if (!exper.IsValid)
                    {
                        invalidMessage = exper.InvalidMessage;
                    }
                }
            }

            if (!string.IsNullOrEmpty(invalidMessage))
            {
                // The error stays visible until the editor text changes, because
                // TbEditor_OnTextChanged hides it.
                TbError.Visibility = Visibility.Visible;
                TbError.Text = invalidMessage;
            }
            else
                DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e) => DialogResult = false;

        private void TbEditor_OnTextChanged(object sender, System.EventArgs e)
        {
            TbError.Text = string.Empty;
            TbError.Visibility = Visibility.Collapsed;
        }

        private void BtInsertFunction_OnClick(object sender, RoutedEventArgs e)
        {
            PopupInsertFunction.IsOpen = !PopupInsertFunction.IsOpen;
        }

        private void SelectFunctionControl_OnSelected(object sender, string displayName) =>
            SafeExecute.Execute(() =>
            {
                // Takes the part before the first parenthesis as the enum name, parsed
                // case-insensitively: "Round(x)" gives "Round". A display name without '(' makes
                // Substring throw.
                var splitDisplayName = displayName.Substring(0, displayName.IndexOf('('));
                var function = (Expression.Core.Enums.ExpressionFunction)System.Enum.Parse(
                    typeof(Expression.Core.Enums.ExpressionFunction), splitDisplayName, true);
                int startArgument = displayName.IndexOf('(');
                int endArgument = displayName.IndexOf(')');
                // True when something sits between the parentheses: "Round(x)" has 5 and 7, a
                // difference of 2, so true. "Now()" has 3 and 4, a difference of 1, so false.
                bool hasMiddleArgument = endArgument - startArgument > 1;
                // Uses the first mapped entry for this function that has a non-empty name.
                var functionEntry = Interop.FunctionNameMapEntries.FirstOrDefault(
                    entry => entry.Function == function && !string.IsNullOrEmpty(entry.Name));
                if (functionEntry != null)
                {
                    // Functions with arguments get only the opening parenthesis so the user types
                    // the arguments next, and argument-free ones get "()".
                    var result = hasMiddleArgument ? functionEntry.Name + "(" : functionEntry.Name + "()";
                    GetTextBoxForInsert().InsertOrReplaceText(result);
                }
                else
                {
                    // Without a mapping, the prefix from the display name is inserted, or the
                    // whole display name when it has no arguments.
                    var result = hasMiddleArgument ? splitDisplayName + "(" : displayName;
                    GetTextBoxForInsert().InsertOrReplaceText(result);
                }

                PopupInsertFunction.IsOpen = false;
            });

        private void SelectFunctionControl_OnWriteBackSelected(object sender, Expression.Core.Enums.WriteBackFunction function) =>
            SafeExecute.Execute(() =>
            {
                // Inserts the enum member name in upper case followed by an opening parenthesis.
                GetTextBoxForInsert().InsertOrReplaceText(function.ToString().ToUpperInvariant() + "(");
                PopupInsertFunction.IsOpen = false;
            });

        private void Instruction_OnClick(object sender, RoutedEventArgs e) => SafeExecute.Execute(() =>
            FormulaInstructionWindow.ShowMe(this));

        private void WrapText_OnChecked(object sender, RoutedEventArgs e)
        {
            TbEditor.WrapText = true;
            // Persists the choice under the same key the constructor reads.
            UserConfigFile.SetValue("belviRex", "FormulaWrapText", "true", true);
        }

        private void WrapText_OnUnchecked(object sender, RoutedEventArgs e)
        {
            TbEditor.WrapText = false;
            UserConfigFile.SetValue("belviRex", "FormulaWrapText", "false", true);
        }

        private FormulaControl GetTextBoxForInsert()
        {
            // A focused TbEditor wins, then the last focused field box, and TbEditor again if none
            // was recorded.
            return TbEditor.IsFocused ? TbEditor : _focusedFieldTextBox ?? TbEditor;
        }

        private void FieldValue_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // A sender that is not a FormulaControl yields null, which routes insertions back to
            // TbEditor.
            _focusedFieldTextBox = sender as FormulaControl;
        }
        
        /// <summary>
        /// Rejects a new field key that already exists, showing message "err51" formatted with the
        /// key.
        /// </summary>
        private class FieldValidationRule : System.Windows.Controls.ValidationRule
        {
            private List<string> ExistFieldKeys { get; }

            public FieldValidationRule(List<string> existFieldKeys) => ExistFieldKeys = existFieldKeys;

            public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                // A null input is checked as an empty string. Contains uses string equality, so
                // matching is exact and case-sensitive.
                var key = value ?? string.Empty;

                return ((IEnumerable<object>)ExistFieldKeys).Contains(key)
                    ? new System.Windows.Controls.ValidationResult(false,
                        string.Format(ModPlusAPI.Language.GetItem("err51"), key))
                    : System.Windows.Controls.ValidationResult.ValidResult;
            }
        }

        private void FieldKey_OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Typed '<' and '>' are swallowed so they never reach a field key box.
            switch (e.Text)
            {
                case "<":
                case ">":
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Prompts for a key validated against the keys present at prompt time. The string passed
        /// by the editor becomes the new field's value.
        /// </summary>
        private async void TbEditorOnCreateFieldClicked(object sender, string e)
        {
            var formula = (Formula.Formula)DataContext;
            var result = await DialogManager.ShowInputAsync(
                this,
                Language.GetItem("t62"),
                null,
                null,
                new FieldValidationRule(formula.EditFields.Select(f => f.Key).ToList()));
            // An empty or null result, such as from a cancelled prompt, adds nothing.
            if (!string.IsNullOrEmpty(result))
            {
                // The field is added both to the formula and to the editor so the two stay in
                // step.
                formula.EditFields.Add(new Field { Key = result, Value = e });
                TbEditor.AddField(result, e);
            }
        }

        private void TbEditor_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the main editor sends later insertions there instead of to a field box.
            _focusedFieldTextBox = null;
        }

        private void BtInsertGlobalParameter_OnClick(object sender, RoutedEventArgs e)
        {
            PopupGlobalParameters.IsOpen = !PopupGlobalParameters.IsOpen;
        }

        private void LbGlobalParameters_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this event again, and this guard stops it
            // from inserting a second time.
            if (LbGlobalParameters.SelectedIndex == -1)
                return;

            if (LbGlobalParameters.SelectedItem is DisplayParameter item)
            {
                GetTextBoxForInsert().InsertOrReplaceText("%[" + item.Name + "]");
            }

            // Clearing the selection lets the same item be picked again later.
            LbGlobalParameters.SelectedIndex = -1;
            PopupGlobalParameters.IsOpen = false;
        }

        private void BtInsertProjectInfoParameter_OnClick(object sender, RoutedEventArgs e)
        {
            PopupProjectInfoParameters.IsOpen = !PopupProjectInfoParameters.IsOpen;
        }

        private void LbProjectInfoParameters_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same guard as for global parameters, because the reset below re-raises this event.
            if (LbProjectInfoParameters.SelectedIndex == -1)
                return;

            if (LbProjectInfoParameters.SelectedItem is DisplayParameter item)
            {
                // Project information parameters use the "#[Name]" token form.
                GetTextBoxForInsert().InsertOrReplaceText("#[" + item.Name + "]");
            }

            LbProjectInfoParameters.SelectedIndex = -1;
            PopupProjectInfoParameters.IsOpen = false;
        }
    }
}
