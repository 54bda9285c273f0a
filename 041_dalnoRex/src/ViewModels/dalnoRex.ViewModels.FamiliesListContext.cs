namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

/// <summary>
/// Контекст окна со списком семейств
/// </summary>
public class FamiliesListContext
{
    /// <summary>
    /// Инициализация нового экземпляра
    /// </summary>
    public FamiliesListContext(Action okAction, IEnumerable<string> families, string parameter)
    {
        // The OK command just invokes the caller's action; closing or other effects are up to the
        // caller.
        OkCommand = new RelayCommand(okAction.Invoke);
        Families = families;
        // The parameter name is inserted into the localized "t7" template.
        Description = string.Format(Language.GetItem("t7"), parameter);
    }

    /// <summary>
    /// Команда кнопки "ОК"
    /// </summary>
    public ICommand OkCommand { get; }

    /// <summary>
    /// Описание параметра
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Используемые семейства
    /// </summary>
    public IEnumerable<string> Families { get; }
}
