namespace obnoTro.ViewModel;

using Model;
using ModPlusAPI.Mvvm;

/// <summary>
/// Представление правила фильтрации для вкладки «Фильтры»
/// </summary>
public class FilterRuleViewModel : ObservableObject
{
    private readonly Action? _onStateChanged;

    /// <summary>
    /// Инициализация нового экземпляра класса
    /// </summary>
    /// <param name="rule">Правило фильтрации</param>
    /// <param name="onStateChanged">Действие, вызываемое при изменении активности</param>
    public FilterRuleViewModel(FilterRule rule, Action? onStateChanged)
    {
        FilterRule = rule;
        _onStateChanged = onStateChanged;
    }

    /// <summary>
    /// Правило фильтрации
    /// </summary>
    public FilterRule FilterRule { get; }

    /// <summary>
    /// Отображаемое имя
    /// </summary>
    public string DisplayName => FilterRule.DisplayName;

    /// <summary>
    /// Активность фильтра
    /// </summary>
    public bool IsActive
    {
        get => field;
        set
        {
            // Setting the same value does nothing, so the callback runs only on a real change.
            if (field == value)
                return;

            field = value;
            OnPropertyChanged();
            // Runs after the change notification, so the callback already sees the new state.
            _onStateChanged?.Invoke();
        }
    }
}
