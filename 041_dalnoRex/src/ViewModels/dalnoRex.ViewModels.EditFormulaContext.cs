/*
 * Backs the formula editor window. It holds the formula text, the evaluation result and the error
 * text, plus the commands for the window's buttons. One public constructor edits a live family
 * parameter and evaluates its formula through the family manager service at once. The other edits
 * a formula from the favorites list, with evaluation turned off and no parameter or service kept.
 * Changing Formula clears the result and error, so they always match the current text. Accepting
 * closes the window through DialogResult. When a parameter is present, the formula must first
 * evaluate without error.
 */
namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Helpers;
using Models;
using Models.ParameterModels.Editor;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls.Dialogs;
using Services;
using Views.Windows;

/// <summary>
/// Контекст окна формулы
/// </summary>
public class EditFormulaContext : ObservableObject
{
    /// <summary>
    /// Both this field and _parameter are assigned only by the parameter constructor and stay null
    /// for a favorites formula. The commands test whether _parameter is null to tell the two modes
    /// apart.
    /// </summary>
    private readonly FamilyManagerService _familyManagerService;
    private readonly FamilyParameter _parameter;
    private string _formula = string.Empty;
    private string _errorMessage;
    private string _result;
    /// <summary>
    /// Starts false. TryEvaluate sets it to true once an accept attempt hits an error, and nothing
    /// here resets it.
    /// </summary>
    private bool _isEnabledAcceptWithErrors;

    /// <summary>
    /// Редактирование формулы существующего параметра
    /// </summary>
    public EditFormulaContext(
        FamilyManagerService familyManagerService,
        FamilyParameter parameter,
        string familyName,
        bool isDarkTheme)
        : this(parameter.Definition.Name)
    {
        _familyManagerService = familyManagerService;
        _parameter = parameter;
        // Assigned through the property so that notification runs and any stale result and error
        // are cleared before Evaluate refills them.
        Formula = parameter.Formula;

        IsEnabledEvaluate = true;

        if (!string.IsNullOrEmpty(familyName))
        {
            Description = string.Format(Language.GetItem("t4"), familyName);
        }

        // The highlighter gets every other family parameter, excluding the edited one by name,
        // sorted by name with OrdinalStringComparer.
        var editParameters = familyManagerService
            .GetFamilyParameters()
            .Where(p => p.Name != parameter.Definition.Name)
            .OrderBy(p => p.Name, new OrdinalStringComparer())
            .Select(p => new FormulaEditParameter(p))
            .ToList();

        FormulaHighlightingDefinition = new FormulaHighlightingDefinition(editParameters, isDarkTheme);
        // Runs on open so the stored formula's value or error is shown at once. It relies on the
        // service and parameter assigned above.
        Evaluate();
    }

    /// <summary>
    /// Редактирование формулы из списка избранного
    /// </summary>
    public EditFormulaContext(
        string formula,
        string parameterName,
        string familyName,
        List<FormulaEditParameter> parameters,
        bool isDarkTheme)
        : this(parameterName)
    {
        Formula = formula;

        // This mode has no family service or parameter, so the view's check button is disabled.
        IsEnabledEvaluate = false;

        FormulaHighlightingDefinition = new FormulaHighlightingDefinition(parameters, isDarkTheme);

        if (!string.IsNullOrEmpty(familyName))
        {
            Description = string.Format(Language.GetItem("t5"), familyName);
        }
    }

    /// <summary>
    /// Shared by both public constructors. A null or empty name gives just the localized "formula"
    /// item as the title; otherwise the name follows a colon.
    /// </summary>
    private EditFormulaContext(string parameterName)
    {
        Title = string.IsNullOrEmpty(parameterName)
            ? $"{Language.GetCommonItem("formula")}"
            : $"{Language.GetCommonItem("formula")}: {parameterName}";
    }

    /// <summary>
    /// Заголовок окна
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Доступно ли вычисление формулы
    /// </summary>
    public bool IsEnabledEvaluate { get; }

    /// <summary>
    /// Доступна ли для выбора кнопка "Применить с ошибками"
    /// </summary>
    public bool IsEnabledAcceptWithErrors
    {
        get => _isEnabledAcceptWithErrors;
        set
        {
            if (value == _isEnabledAcceptWithErrors)
                return;
            _isEnabledAcceptWithErrors = value;
            OnPropertyChanged(nameof(IsEnabledAcceptWithErrors));
        }
    }

    /// <summary>
    /// Описание параметра
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Видимость описания
    /// </summary>
    public bool IsVisibleDescription => !string.IsNullOrEmpty(Description);

    /// <summary>
    /// Формула
    /// </summary>
    public string Formula
    {
        get => _formula;
        set
        {
            if (_formula == value)
                return;
            _formula = value;
            OnPropertyChanged(nameof(Formula));
            // AddToFavoriteCommand can run only for a non-empty formula. Each read of a command
            // property builds a new command, so raising change makes bindings fetch one whose
            // enabled state reflects the new text.
            OnPropertyChanged(nameof(AddToFavoriteCommand));
            OnPropertyChanged(nameof(InsertFormulaFromFavoriteCommand));
            OnPropertyChanged(nameof(Formula));

            ErrorMessage = string.Empty;
            Result = string.Empty;
        }
    }

    /// <summary>
    /// Подсветка синтакса формулы
    /// </summary>
    public FormulaHighlightingDefinition FormulaHighlightingDefinition { get; }

    /// <summary>
    /// Ошибка вычисления
    /// </summary>
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            if (_errorMessage == value)
                return;
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }

    /// <summary>
    /// Результат вычислений по формуле
    /// </summary>
    public string Result
    {
        get => _result;
        set
        {
            if (_result == value)
                return;
            _result = value;
            OnPropertyChanged(nameof(Result));
            OnPropertyChanged(nameof(Result));
        }
    }

    /// <summary>
    /// Команда кнопки Применить
    /// </summary>
    public ICommand AcceptCommand => new RelayCommand<EditFormulaWindow>(win =>
        SafeExecute.Execute(() =>
        {
            // В случае, если запускаем из редактирования семейства (нет элемента параметра)
            if (_parameter != null)
            {
                // If evaluation fails, the window stays open showing the error, and the
                // accept-with-errors button becomes available.
                if (TryEvaluate())
                    win.DialogResult = true;
            }
            else
            {
                win.DialogResult = true;
            }
        }));

    /// <summary>
    /// Команда кнопки Применить с ошибками
    /// </summary>
    public ICommand AcceptWithoutEvaluateCommand => new RelayCommand<EditFormulaWindow>(win =>
        SafeExecute.Execute(() => win.DialogResult = true));

    /// <summary>
    /// Команда кнопки Отмена
    /// </summary>
    public ICommand CancelCommand => new RelayCommand<EditFormulaWindow>(win => win.DialogResult = false);

    /// <summary>
    /// Команда кнопки Проверить
    /// </summary>
    public ICommand EvaluateCommand => new RelayCommand(Evaluate);

    /// <summary>
    /// Appends the formula through a fresh favorites context, which saves to user settings
    /// immediately, then shows a confirmation. It is enabled only for a non-empty formula.
    /// </summary>
    public ICommand AddToFavoriteCommand => new RelayCommand<EditFormulaWindow>(
        win => SafeExecute.Execute(() =>
        {
            new FavoriteFormulaListContext().Add(Formula);
            DialogManager.ShowMessageAsync(win, Language.GetItem("msg1"));
        }), _ => !string.IsNullOrEmpty(Formula));

    public ICommand InsertFormulaFromFavoriteCommand => new RelayCommand<EditFormulaWindow>(
        win => SafeExecute.Execute(() =>
        {
            // A non-empty formula is replaced only after the user confirms; an empty one is
            // replaced without asking.
            if (!string.IsNullOrEmpty(Formula))
            {
                // Подтверждение на замену формулы
                if (!MessageBox.ShowYesNo(Language.GetItem("msg2")))
                    return;
            }

            var context = new FavoriteFormulaListContext();

            var window = new FavoriteFormulaListWindow
            {
                DataContext = context,
                Owner = win
            };

            if (window.ShowDialog().GetValueOrDefault())
            {
                Formula = context.SelectedFormula.Formula;
                if (_parameter != null)
                    Evaluate();
            }
        }));

    /// <summary>
    /// Called by the constructor and the check button. An empty formula is skipped, leaving Result
    /// and ErrorMessage empty. Otherwise the service returns the value and reports an error text
    /// through the out parameter.
    /// </summary>
    private void Evaluate() => SafeExecute.Execute(() =>
    {
        if (string.IsNullOrEmpty(Formula))
            return;

        Result = _familyManagerService.EvaluateFormula(
            _parameter,
            Formula,
            out var exceptionMessage);

        // Revit's generic managed-exception text is replaced by a localized message; any other
        // text is shown as returned.
        if (exceptionMessage.Contains("A managed exception was thrown by Revit or by one of its external applications"))
            exceptionMessage = Language.GetItem("err22");

        ErrorMessage = exceptionMessage;
    });

    /// <summary>
    /// Evaluates like Evaluate but reports success. An empty formula counts as valid so it can be
    /// accepted. A non-empty error counts as failure and unlocks accept-with-errors. It has no
    /// SafeExecute wrapper of its own; AcceptCommand supplies one.
    /// </summary>
    private bool TryEvaluate()
    {
        if (string.IsNullOrEmpty(Formula))
            return true;

        Result = _familyManagerService.EvaluateFormula(_parameter, Formula, out var exceptionMessage);

        if (exceptionMessage.Contains("A managed exception was thrown by Revit or by one of its external applications"))
            exceptionMessage = Language.GetItem("err22");

        ErrorMessage = exceptionMessage;

        var isValid = string.IsNullOrEmpty(ErrorMessage);
        if (!isValid)
            IsEnabledAcceptWithErrors = true;

        return isValid;
    }
}
