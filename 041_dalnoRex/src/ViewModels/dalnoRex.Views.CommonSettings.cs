/*
 * Holds plugin-wide options as notifying properties so settings views can bind to them two-way.
 * Each setter ignores an unchanged value; otherwise it stores the value and raises change
 * notification. The class only keeps values in fields and has no loading or saving logic of its
 * own. The three boolean flags start false.
 */
namespace dalnoRex.ViewModels;
using Enums;
using ModPlusAPI.Mvvm;

/// <summary>
/// Общие настройки плагина (кэшируются на текущую сессию Revit)
/// </summary>
public class CommonSettings : ObservableObject
{
    /// <summary>
    /// The only field given an explicit start value. The other enum fields start at zero, the
    /// default for their types.
    /// </summary>
    private ExportPostAction _exportPostAction = ExportPostAction.OpenFolder;
    private ExistParameterAction _existParameterAction;
    private FamilyStartupSection _familyStartupSection;
    private bool _caseSensetiveSearch;
    private bool _deleteFamilyBackups;
    private bool _combineFamilyParametersWithDifferentFormulas;

    /// <summary>
    /// Действие после экспорта или импорта параметров
    /// </summary>
    public ExportPostAction ExportPostAction
    {
        get => _exportPostAction;
        set
        {
            // Skipping equal assignments avoids raising PropertyChanged for a no-op, so two-way
            // bindings do not echo updates back and forth.
            if (_exportPostAction == value)
                return;
            _exportPostAction = value;
            OnPropertyChanged(nameof(ExportPostAction));
        }
    }

    /// <summary>
    /// Действие при попытке добавить параметр, который уже есть
    /// </summary>
    public ExistParameterAction ExistParameterAction
    {
        get => _existParameterAction;
        set
        {
            if (_existParameterAction == value)
                return;
            _existParameterAction = value;
            OnPropertyChanged(nameof(ExistParameterAction));
        }
    }

    /// <summary>
    /// Раздел запуска
    /// </summary>
    public FamilyStartupSection FamilyStartupSection
    {
        get => _familyStartupSection;
        set
        {
            if (_familyStartupSection == value)
                return;
            _familyStartupSection = value;
            OnPropertyChanged(nameof(FamilyStartupSection));
        }
    }

    /// <summary>
    /// Параметры поиска с учетом регистра
    /// </summary>
    public bool CaseSensetiveSearch
    {
        get => _caseSensetiveSearch;
        set
        {
            if (_caseSensetiveSearch == value)
                return;
            _caseSensetiveSearch = value;
            OnPropertyChanged(nameof(CaseSensetiveSearch));
        }
    }

    public bool DeleteFamilyBackups
    {
        get => _deleteFamilyBackups;
        set
        {
            if (_deleteFamilyBackups == value)
                return;
            _deleteFamilyBackups = value;
            OnPropertyChanged(nameof(DeleteFamilyBackups));
        }
    }

    public bool CombineFamilyParametersWithDifferentFormulas
    {
        get => _combineFamilyParametersWithDifferentFormulas;
        set
        {
            if (_combineFamilyParametersWithDifferentFormulas == value)
                return;
            _combineFamilyParametersWithDifferentFormulas = value;
            OnPropertyChanged(nameof(CombineFamilyParametersWithDifferentFormulas));
        }
    }
}
