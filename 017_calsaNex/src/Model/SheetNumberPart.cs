namespace calsaNex.Model;

using ModPlusAPI;
using ModPlusAPI.Mvvm;

/// <summary>
/// Часть номера листа (или номер в имени листа): префикс, число заданной длины, суффикс; число от листа к листу
/// растет или убывает (убывая, после 1 начинается снова с верхнего предела). Настройки части хранятся в файле
/// настроек пользователя под ее именем
/// </summary>
public class SheetNumberPart : ObservableObject
{
    private UserConfigFileUtils _configFileUtils;
    private bool _used;
    private string _prefix = string.Empty;
    private string _suffix = string.Empty;
    private int _number = 1;
    private int _numberLength = 1;
    private bool _incrementNumber;
    private bool _decrementNumber;
    private int _decrementTopLimit = 1;

    /// <summary>
    /// Initializes a new instance of the <see cref="SheetNumberPart"/> class.
    /// </summary>
    /// <param name="name">Имя части (ключ ее настроек)</param>
    /// <param name="displayName">Отображаемое имя</param>
    public SheetNumberPart(string name, string displayName)
    {
        Name = name;
        DisplayName = displayName;
    }

    /// <summary>Имя части</summary>
    public string Name { get; }

    /// <summary>Отображаемое имя</summary>
    public string DisplayName { get; }

    /// <summary>Часть используется</summary>
    public bool Used { get => _used; set => Set(ref _used, value); }

    /// <summary>Префикс</summary>
    public string Prefix { get => _prefix; set => Set(ref _prefix, value ?? string.Empty); }

    /// <summary>Суффикс</summary>
    public string Suffix { get => _suffix; set => Set(ref _suffix, value ?? string.Empty); }

    /// <summary>Число первого листа</summary>
    public int Number { get => _number; set => Set(ref _number, value); }

    /// <summary>Длина числа (дополняется нулями слева)</summary>
    public int NumberLength { get => _numberLength; set => Set(ref _numberLength, value); }

    /// <summary>Число растет от листа к листу</summary>
    public bool IncrementNumber
    {
        get => _incrementNumber;
        set
        {
            if (Set(ref _incrementNumber, value) && value)
                DecrementNumber = false;
        }
    }

    /// <summary>Число убывает от листа к листу</summary>
    public bool DecrementNumber
    {
        get => _decrementNumber;
        set
        {
            if (Set(ref _decrementNumber, value) && value)
                IncrementNumber = false;
        }
    }

    /// <summary>Число, с которого убывающее число начинается снова после 1</summary>
    public int DecrementTopLimit { get => _decrementTopLimit; set => Set(ref _decrementTopLimit, value); }

    /// <summary>Прочитать настройки части</summary>
    /// <param name="configFileUtils">Файл настроек плагина</param>
    public void LoadFromConfigFile(UserConfigFileUtils configFileUtils)
    {
        _configFileUtils = configFileUtils;
        Used = configFileUtils.GetValue(Used, Name + nameof(Used));
        Prefix = configFileUtils.GetValue(Prefix, Name + nameof(Prefix));
        Suffix = configFileUtils.GetValue(Suffix, Name + nameof(Suffix));
        Number = configFileUtils.GetValue(Number, Name + nameof(Number));
        NumberLength = configFileUtils.GetValue(NumberLength, Name + nameof(NumberLength));
        IncrementNumber = configFileUtils.GetValue(IncrementNumber, Name + nameof(IncrementNumber));
        DecrementNumber = configFileUtils.GetValue(DecrementNumber, Name + nameof(DecrementNumber));
        DecrementTopLimit = configFileUtils.GetValue(DecrementTopLimit, Name + nameof(DecrementTopLimit));
    }

    /// <summary>Записать настройки части (в файл, из которого они прочитаны)</summary>
    public void SaveToConfigFile()
    {
        if (_configFileUtils == null)
            return;
        _configFileUtils.SetValue(Used, Name + nameof(Used));
        _configFileUtils.SetValue(Prefix, Name + nameof(Prefix));
        _configFileUtils.SetValue(Suffix, Name + nameof(Suffix));
        _configFileUtils.SetValue(Number, Name + nameof(Number));
        _configFileUtils.SetValue(NumberLength, Name + nameof(NumberLength));
        _configFileUtils.SetValue(IncrementNumber, Name + nameof(IncrementNumber));
        _configFileUtils.SetValue(DecrementNumber, Name + nameof(DecrementNumber));
        _configFileUtils.SetValue(DecrementTopLimit, Name + nameof(DecrementTopLimit));
    }

    private bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        if (Equals(field, value))
            return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
