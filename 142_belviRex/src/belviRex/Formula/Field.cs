/*
 * Holds one named field of a formula: a key, a text value, and UI state for duplicate marking,
 * selection and favorites. Key and Value setters also notify IsEnabledInsert, and Formula listens
 * to these notifications on its edit fields. The commands insert the field into a formula editor
 * control, or add it to and remove it from the shared favorites list in Interop.CommonSettings. A
 * compact "key~%~value" text form is nested inside Formula's own string form.
 */
namespace belviRex.Formula;

using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using System.Windows.Input;
using System.Xml.Serialization;
using View.Controls;

/// <summary>
/// Строка с параметром
/// </summary>
[Serializable]
public class Field : ObservableObject, ICloneable<Field>
{
    private string _key = string.Empty;
    private string _value = string.Empty;
    private bool _duplicate;
    private bool _favorite;
    private bool _isSelected;

    /// <summary>
    /// Key
    /// </summary>
    public string Key
    {
        get => _key;
        set
        {
            // Angle brackets are stripped because InsertCommand writes the key into the formula
            // wrapped in them; for example "<a>b" becomes "ab".
            _key = value.Replace("<", string.Empty).Replace(">", string.Empty);
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsEnabledInsert));
        }
    }

    /// <summary>
    /// Value
    /// </summary>
    public string Value
    {
        get
        {
            // Reading also normalizes the stored text: it splits on the characters of
            // Environment.NewLine, drops empty pieces and rejoins the rest, so blank lines vanish;
            // for example "a\n\nb" becomes "a", newline, "b".
            _value = string.Join(Environment.NewLine, _value.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            return _value;
        }

        set
        {
            if (_value == value)
                return;

            _value = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsEnabledInsert));
        }
    }

    /// <summary>
    /// Есть ли дубликаты
    /// </summary>
    [XmlIgnore]
    public bool Duplicate
    {
        get => _duplicate;
        set
        {
            if (_duplicate == value)
                return;
            _duplicate = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Находится ли в избранном
    /// </summary>
    public bool Favorite
    {
        get => _favorite;
        set
        {
            if (_favorite == value)
                return;
            _favorite = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Признак - строка выбрана чекбоксом
    /// </summary>
    [XmlIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;

            _isSelected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Доступна ли кнопка добавления в редактор формул
    /// </summary>
    [XmlIgnore]
    public bool IsEnabledInsert => !string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Value);

    /// <summary>
    /// Registers the key with the editor control, then inserts or replaces text with the
    /// "&lt;Key&gt;" placeholder. A new command object is built on each read.
    /// </summary>
    [XmlIgnore]
    public ICommand InsertCommand =>
        new RelayCommand<FormulaControl>(
            fc =>
        {
            fc.AddField(Key, string.Empty);
            fc.InsertOrReplaceText("<" + Key + ">");
        });

    /// <summary>
    /// A favorite with the same key, whatever its value, blocks adding and shows a message.
    /// Otherwise a clone is stored, so later edits to this row leave the favorite unchanged.
    /// Can-execute mirrors IsEnabledInsert.
    /// </summary>
    [XmlIgnore]
    public ICommand AddToFavoriteCommand => new RelayCommand<ModPlusWindow>(
        win =>
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                if (Interop.CommonSettings.FavoriteFields.Any(f => f.Key == Key))
                {
                    win.ShowMessageAsync(ModPlusAPI.Language.GetItem("msg20"), null);
                    return;
                }

                Interop.CommonSettings.FavoriteFields.Add(Clone());
                Favorite = true;
            });
        },
        _ => !string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Value));

    /// <summary>
    /// Matches both key and value; Favorite is cleared even when no entry matched.
    /// </summary>
    [XmlIgnore]
    public ICommand RemoveFromFavoriteCommand => new RelayCommand(
        () =>
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                var f = Interop.CommonSettings.FavoriteFields.FirstOrDefault(f => f.Key == Key && f.Value == Value);
                if (f != null)
                    Interop.CommonSettings.FavoriteFields.Remove(f);

                Favorite = false;
            });
        });

    /// <summary>
    /// Copy instance
    /// </summary>
    public Field Clone()
    {
        // Only Key and Value are copied; Favorite, Duplicate and IsSelected start false in the
        // copy.
        return new Field
        {
            Key = Key,
            Value = Value
        };
    }

    public void CheckIsInFavoriteList()
    {
        // Unlike the add command, which checks only the key, membership here needs both key and
        // value to match.
        Favorite = Interop.CommonSettings.FavoriteFields.Any(field => field.Key == Key && field.Value == Value);
    }

    /// <summary>
    /// Строковое представление экземпляра. Используется при сохранении / чтении строки формулы из расширенных данных элемента
    /// </summary>
    /// <returns></returns>
    internal string GetStringRepresent()
    {
        return string.Join("~%~", [Key, Value]);
    }

    /// <summary>
    /// Задать значения свойств из строкового представления
    /// </summary>
    /// <param name="str"></param>
    internal void SetFromStringRepresent(string str)
    {
        // For "k~%~v", Key becomes "k" and Value "v". Key goes through its setter, so any angle
        // brackets are stripped.
        var split = str.Split(["~%~"], StringSplitOptions.None);
        Key = split[0];
        Value = split[1];
    }
}
