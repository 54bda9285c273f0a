/*
 * Keeps the user's favorite formulas in an observable list, loaded from and saved to user settings
 * under the key "FavoriteFormulas". Add saves immediately. Removals stay in memory until the
 * closing command calls Save. Insert and cancel close the window via DialogResult. Insert is
 * enabled only while a formula is selected, and the caller reads that choice from SelectedFormula
 * after the dialog returns true.
 */
namespace dalnoRex.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Models;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using Views.Windows;

/// <summary>
/// Контекст списка избранных формул
/// </summary>
public class FavoriteFormulaListContext : ObservableObject
{
    private readonly UserSettingsService _userSettingsService;
    private FavoriteFormula _selectedFormula;

    public FavoriteFormulaListContext()
    {
        _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
        // Each instance reads the settings anew, so a context created later sees formulas that an
        // earlier one saved.
        FavoriteFormulas = new ObservableCollection<FavoriteFormula>(_userSettingsService.Get<List<FavoriteFormula>>(nameof(FavoriteFormulas)));
    }

    public ObservableCollection<FavoriteFormula> FavoriteFormulas { get; }

    public FavoriteFormula SelectedFormula
    {
        get => _selectedFormula;
        set
        {
            if (_selectedFormula == value)
                return;
            _selectedFormula = value;
            OnPropertyChanged(nameof(SelectedFormula));
        }
    }

    public ICommand InsertCommand => new RelayCommand<FavoriteFormulaListWindow>(
        win => win.DialogResult = true,
        _ => SelectedFormula != null);

    public ICommand CancelCommand => new RelayCommand<FavoriteFormulaListWindow>(
        win => win.DialogResult = false);

    public ICommand RemoveFormulaCommand => new RelayCommand<FavoriteFormula>(
        formula => FavoriteFormulas.Remove(formula));

    public ICommand OnClosingCommand => new RelayCommand(() => SafeExecute.Execute(Save));

    public void Add(string formula) => SafeExecute.Execute(() =>
    {
        FavoriteFormulas.Add(new FavoriteFormula { Formula = formula });
        Save();
    });

    private void Save()
    {
        _userSettingsService.Set(FavoriteFormulas.ToList(), nameof(FavoriteFormulas));
    }
}
