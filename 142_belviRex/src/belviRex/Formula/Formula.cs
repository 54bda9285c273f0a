/*
 * Models a formula: its text, its named fields, its comparison options and its write options, plus
 * a separate editing copy (EditValue and EditFields) that the editor window works on. The computed
 * properties are derived on every read from the text and fields, and are refreshed by raising
 * change notifications whenever their inputs change. Each field added to EditFields gets a
 * PropertyChanged handler. That handler recomputes duplicate keys, re-registers field names with
 * the editor's text box and refreshes the dependent properties. GetStringRepresent stores the
 * formula as text, and the GetExpressions methods build one Expression per expression line of the
 * expanded text, with options taken from this formula's settings.
 */
namespace belviRex.Formula;

using global::Expression.Core.Enums;
using global::Expression.Core.Expression;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using System.Xml.Serialization;
using View;
using View.Windows;

/// <summary>
/// Формула и её составные части
/// </summary>
[Serializable]
public class Formula : ObservableObject, ICloneable<Formula>
{
    private bool _caseSensitive;
    private bool _writeEmpty;
    private bool _diassociate;
    /// <summary>
    /// Default tolerance 0.001, which NumericMatchToleranceIconText shows as "T3".
    /// </summary>
    private double _numericMatchTolerance = 0.001;
    private string _editValue = string.Empty;
    private string _value = string.Empty;

    public Formula()
    {
        Fields = [];
        EditFields = [];
        // Only EditFields is watched. Fields added to it get the duplicate-tracking handler, while
        // Fields has no such hook.
        EditFields.CollectionChanged += FieldsOnCollectionChanged;
    }

    /// <summary>
    /// Editor window
    /// </summary>
    [XmlIgnore]
    public FormulaEditor? FormulaEditor { get; set; }

    /// <summary>
    /// Значение
    /// </summary>
    public string Value
    {
        get => _value;
        set
        {
            // Equal values return early with no notifications. Otherwise every property computed
            // from Value is notified, since none of them is cached.
            if (_value == value)
                return;
            _value = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ExpandedValue));
            OnPropertyChanged(nameof(HasValue));
            OnPropertyChanged(nameof(IsHighFormula));
            OnPropertyChanged(nameof(HasCheckOnlyExpressions));
            OnPropertyChanged(nameof(HasGroupFunctions));
            OnPropertyChanged(nameof(HasDataSourceFunctions));
        }
    }

    /// <summary>
    /// Есть ли проверочные выражения
    /// </summary>
    [XmlIgnore]
    public bool HasCheckOnlyExpressions
        => HasValue && FormulaText.GetExpressionLines(ExpandedValue).Any(ExpressionBase.IsCheckOnlyExpressionLine);

    /// <summary>
    /// Если строка не null и длина строки не равна нулю
    /// </summary>
    public bool HasValue => !string.IsNullOrEmpty(Value);

    /// <summary>
    /// Есть ли группирующие функции
    /// </summary>
    [XmlIgnore]
    public bool HasGroupFunctions => HasValue && ContainsAnyFunction(ExpandedValue, FormulaText.GroupFunctions);

    /// <summary>
    /// Есть ли функции, возвращающие значения из внешних источников
    /// </summary>
    [XmlIgnore]
    public bool HasDataSourceFunctions => HasValue && ContainsAnyFunction(ExpandedValue, FormulaText.DataSourceFunctions);

    /// <summary>
    /// Есть ли выражения обратной записи
    /// </summary>
    [XmlIgnore]
    public bool HasWriteBackFunctions => HasValue && FormulaText.GetExpressionLines(ExpandedValue).Any(ExpressionBase.IsWriteBackExpressionLine);

    /// <summary>
    /// Более 3-х выражений в формуле
    /// </summary>
    public bool IsHighFormula => HasValue && Value.Split(["\r\n", "\n"], StringSplitOptions.None).Length > 3;

    /// <summary>
    /// Копия значения для формулы в окне редактора
    /// </summary>
    [XmlIgnore]
    public string EditValue
    {
        get => _editValue;
        set
        {
            if (_editValue == value)
                return;

            // Only the editor-side derived properties are notified here; those computed from Value
            // are untouched.
            _editValue = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ExpandedEditValue));
            OnPropertyChanged(nameof(ExpressionLinesCount));
            OnPropertyChanged(nameof(HasCheckOnlyEditExpressions));
        }
    }

    /// <summary>
    /// Есть ли проверочные выражения в копии формулы
    /// </summary>
    [XmlIgnore]
    public bool HasCheckOnlyEditExpressions
        => !string.IsNullOrEmpty(EditValue) && FormulaText.GetExpressionLines(ExpandedEditValue).Any(ExpressionBase.IsCheckOnlyExpressionLine);

    /// <summary>
    /// Копия формулы, с параметрами, возвращающими их значения из свойств
    /// </summary>
    public string ExpandedValue
    {
        // Computed from the current Fields on every read, so a field value change alters the
        // result even while Value stays the same.
        get => GetExpandedValue(Value, Fields);
    }

    /// <summary>
    /// Копия формулы для редактора, с параметрами, возвращающими их значения из свойств
    /// </summary>
    public string ExpandedEditValue
    {
        get => GetExpandedValue(EditValue, EditFields);
    }

    /// <summary>
    /// Number of expression lines
    /// </summary>
    public int ExpressionLinesCount
    {
        // Counts the lines of the raw EditValue, not the expanded text.
        get => FormulaText.GetExpressionLines(EditValue).Count;
    }

    /// <summary>
    /// Должно ли пустое вычисленное выражение записываться в элемент
    /// </summary>
    public bool WriteEmpty
    {
        get => _writeEmpty;
        set
        {
            if (_writeEmpty == value)
                return;
            _writeEmpty = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OptionsDisplayString));
        }
    }

    /// <summary>
    /// Разобщать связи принадлежности при записи параметров
    /// </summary>
    public bool Diassociate
    {
        get => _diassociate;
        set
        {
            if (_diassociate == value)
                return;
            _diassociate = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OptionsDisplayString));
        }
    }

    /// <summary>
    /// Коллекция полей
    /// </summary>
    public ObservableCollection<Field> Fields { get; set; }

    /// <summary>
    /// Коллекция полей для редактора
    /// </summary>
    [XmlIgnore]
    public ObservableCollection<Field> EditFields { get; set; }

    /// <summary>
    /// Есть ли в коллекции полей дубликаты
    /// </summary>
    public bool HasDuplicateFields => EditFields.Any(f => f.Duplicate);

    /// <summary>
    /// Точность при сравнении значений как double два числа считаются равными если разница по модулю менее числа указанного в свойстве
    /// </summary>
    public double NumericMatchTolerance
    {
        get => _numericMatchTolerance;
        set
        {
            // Changes smaller than 1E-07 count as no change, the same margin the icon text uses to
            // match preset values.
            if (Math.Abs(_numericMatchTolerance - value) < 1E-07)
                return;

            _numericMatchTolerance = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OptionsDisplayString));
            OnPropertyChanged(nameof(NumericMatchToleranceIconText));
        }
    }

    /// <summary>
    /// Текст значка точности сравнения
    /// </summary>
    public string NumericMatchToleranceIconText
    {
        // Maps each preset from NumericMatchTolerances to "T" plus its number of decimal places;
        // for example 0.01 gives "T2". Zero is compared exactly, and any other value gives an
        // empty string.
        get
        {
            if (NumericMatchTolerance == 0)
                return "T0";
            if (Math.Abs(NumericMatchTolerance - 0.1) < 1E-07)
                return "T1";
            if (Math.Abs(NumericMatchTolerance - 0.01) < 1E-07)
                return "T2";
            if (Math.Abs(NumericMatchTolerance - 0.001) < 1E-07)
                return "T3";
            if (Math.Abs(NumericMatchTolerance - 0.0001) < 1E-07)
                return "T4";
            if (Math.Abs(NumericMatchTolerance - 0.00001) < 1E-07)
                return "T5";

            return string.Empty;
        }
    }

    /// <summary>
    /// Учитывать регистр при строковых сравнениях
    /// </summary>
    public bool CaseSensitive
    {
        get => _caseSensitive;
        set
        {
            if (_caseSensitive == value)
                return;
            _caseSensitive = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OptionsDisplayString));
        }
    }

    /// <summary>
    /// Строка отображения опций формулы для подсказки кнопки открытия расширенного редактора
    /// </summary>
    [XmlIgnore]
    public string OptionsDisplayString
    {
        get
        {
            // The "0.######" format prints up to six decimals without trailing zeros, so 0.001
            // shows as "0.001" and 0 as "0". Each enabled option then adds its localized text
            // after a blank line.
            var result = ModPlusAPI.Language.GetItem("t28") + ": " +
                   NumericMatchTolerance.ToString("0.######", CultureInfo.InvariantCulture);

            if (CaseSensitive)
                result += $"{Environment.NewLine}{Environment.NewLine}" + ModPlusAPI.Language.GetItem("t27");

            if (WriteEmpty)
                result += $"{Environment.NewLine}{Environment.NewLine}" + ModPlusAPI.Language.GetItem("t26");

            if (Diassociate)
                result += $"{Environment.NewLine}{Environment.NewLine}" + ModPlusAPI.Language.GetItem("t64");

            return result;
        }
    }

    /// <summary>
    /// Preset tolerances offered for selection; NumericMatchToleranceIconText recognises each of
    /// them.
    /// </summary>
    [XmlIgnore]
    public List<double> NumericMatchTolerances => [
        0,
        0.1,
        0.01,
        0.001,
        0.0001,
        0.00001
    ];

    /// <summary>
    /// Команда добавления нового пустого объекта после указанного объекта
    /// </summary>
    public ICommand AddNewFiledCommand => new RelayCommand<Field>(
        selectedField =>
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                // -1 covers both a null selection and one not found in EditFields. Either case,
                // like a selection in the last row, appends the new field; otherwise it goes right
                // after the selection.
                var selectedFieldIndex = -1;
                if (selectedField != null)
                {
                    selectedFieldIndex = EditFields.IndexOf(selectedField);
                }

                if (selectedFieldIndex == -1 || selectedFieldIndex == EditFields.Count - 1)
                    EditFields.Add(new());
                else
                    EditFields.Insert(selectedFieldIndex + 1, new());
            });
        });

    /// <summary>
    /// Удаление поля
    /// </summary>
    public ICommand RemoveFieldCommand => new RelayCommand<Field>(
        f =>
        {
            // The field's rule is removed from the editor text box before the field leaves the
            // collection. Remove also unhooks the property handler through
            // FieldsOnCollectionChanged. FormulaEditor must be set when this runs.
            FormulaEditor!.TbEditor.RemoveField(f.Key, f.Value);
            EditFields.Remove(f);
            OnPropertyChanged(nameof(HasDuplicateFields));
        });

    public ICommand AddFieldsFromFavoriteCommand => new RelayCommand<ModPlusWindow>(
        win =>
        {
            ModPlusAPI.SafeExecute.Execute(
                () =>
                {
                    // The overlay covers the owner while the modal favorites window is open, and
                    // HideOverlay is passed as the last callback to SafeExecute. The context
                    // receives the keys already present in EditFields.
                    win.ShowOverlay();
                    var context = new FavoriteFieldsContext([.. EditFields.Select(f => f.Key)]);
                    var favoriteFieldsWindow = new FavoriteFields(true)
                    {
                        DataContext = context,
                        Owner = win
                    };
                    context.FavoriteFieldsWindow = favoriteFieldsWindow;
                    favoriteFieldsWindow.ShowDialog();

                    if (context.IsAcceptClicked)
                    {
                        // Selected favorites are added only when the dialog was accepted, and each
                        // is also registered with the editor text box by key.
                        foreach (var selectedItem in favoriteFieldsWindow.LbFields.SelectedItems.OfType<Field>())
                        {
                            EditFields.Add(selectedItem);
                            FormulaEditor!.TbEditor.AddField(selectedItem.Key, null);
                        }
                    }

                    // Runs whether or not the dialog was accepted, so each row's Favorite flag
                    // matches the favorites list as it stands after the dialog closes.
                    foreach (Field field in EditFields)
                    {
                        field.CheckIsInFavoriteList();
                    }
                },
                () => { },
                win.HideOverlay);
        });

    /// <summary>
    /// Clone field command
    /// </summary>
    public ICommand CloneFieldCommand =>
        new RelayCommand<Field>(f =>
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                var newField = f.Clone();
                // Appends a space and the localized "t36" word until no row has the key. For key
                // "A" with "A" present, the copy becomes "A" plus that suffix, and the suffix is
                // added again if that key also exists.
                while (EditFields.Any(field => field.Key == newField.Key))
                {
                    newField.Key += $" {ModPlusAPI.Language.GetItem("t36")}";
                }

                var index = EditFields.IndexOf(f);
                // The copy goes right after the original, or at the end when the original is last.
                if (index == EditFields.Count - 1)
                    EditFields.Add(newField);
                else
                    EditFields.Insert(index + 1, newField);

                OnPropertyChanged(nameof(HasDuplicateFields));
            });
        });

    /// <summary>
    /// Keeps handler subscriptions in step with the collection: added fields are hooked and removed
    /// ones unhooked. Other actions, such as Reset or Replace, change no subscriptions here.
    /// </summary>
    private void FieldsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (var field in e.NewItems!.OfType<Field>())
            {
                field.PropertyChanged += FieldOnPropertyChanged;
            }
        }
        else if (e.Action == NotifyCollectionChangedAction.Remove)
        {
            foreach (var field in e.OldItems!.OfType<Field>())
            {
                field.PropertyChanged -= FieldOnPropertyChanged;
            }
        }
    }

    private void FieldOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A key change clears every Duplicate flag and recomputes them pairwise. Traced for two
        // fields with the same key: the earlier one is flagged on the first outer pass and cleared
        // on the second, so the later one ends flagged.
        if (e.PropertyName == nameof(Field.Key))
        {
            foreach (var field in EditFields)
            {
                field.Duplicate = false;
            }

            foreach (var firstField in EditFields)
            {
                foreach (var secondField in EditFields)
                {
                    if (firstField == secondField)
                    {
                        continue;
                    }

                    if (firstField.Key == secondField.Key)
                    {
                        firstField.Duplicate = true;
                        secondField.Duplicate = false;
                    }
                }
            }

            // The editor text box's field rules are then rebuilt, with one rule for each field not
            // flagged as duplicate.
            FormulaEditor!.TbEditor.RemoveAllFieldRules();
            foreach (var f in EditFields.Where(f => !f.Duplicate))
            {
                FormulaEditor!.TbEditor.AddField(f.Key, null);
            }
        }

        // Key and Value changes re-check favorite membership, since it matches on both.
        if (e.PropertyName is nameof(Field.Key) or nameof(Field.Value)
            && sender is Field fieldOwner)
        {
            fieldOwner.CheckIsInFavoriteList();
        }

        // Any property change of any edit field refreshes these three derived properties,
        // including the Duplicate flags set above, which re-enter this handler.
        OnPropertyChanged(nameof(ExpandedEditValue));
        OnPropertyChanged(nameof(HasCheckOnlyEditExpressions));
        OnPropertyChanged(nameof(HasDuplicateFields));
    }

    /// <summary>
    /// Копия экземпляра
    /// </summary>
    /// <returns></returns>
    public Formula Clone()
    {
        // Fields are deep-copied through Field.Clone. EditFields are copied with Add, so each copy
        // is hooked to the clone's own handler. FormulaEditor is not copied.
        var clone = new Formula
        {
            Value = Value,
            Fields = new(Fields.Select(f => f.Clone())),
            NumericMatchTolerance = NumericMatchTolerance,
            CaseSensitive = CaseSensitive,
            WriteEmpty = WriteEmpty,
            Diassociate = Diassociate
        };
        foreach (var f in EditFields)
        {
            clone.EditFields.Add(f.Clone());
        }

        return clone;
    }

    internal void RaiseValueChanged()
    {
        // Raises the same notifications as the Value setter without needing Value to change.
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(ExpandedValue));
        OnPropertyChanged(nameof(HasValue));
        OnPropertyChanged(nameof(IsHighFormula));
        OnPropertyChanged(nameof(HasCheckOnlyExpressions));
        OnPropertyChanged(nameof(HasGroupFunctions));
        OnPropertyChanged(nameof(HasDataSourceFunctions));
    }

    /// <summary>
    /// Строковое представление экземпляра. Используется при сохранении / чтении строки формулы из расширенных данных элемента
    /// </summary>
    /// <returns></returns>
    internal string GetStringRepresent()
    {
        // Layout: Value, then the tolerance in invariant culture, then CaseSensitive, WriteEmpty
        // and Diassociate as "True"/"False", then one "key~%~value" entry per field, all joined by
        // "~*~". For example: "x~*~0.001~*~False~*~False~*~True~*~k~%~v".
        var list = new List<string>
        {
            Value,
            NumericMatchTolerance.ToString(CultureInfo.InvariantCulture),
            CaseSensitive.ToString(),
            WriteEmpty.ToString(),
            Diassociate.ToString()
        };
        list.AddRange(Fields.Select(f => f.GetStringRepresent()));

        return string.Join("~*~", list);
    }

    /// <summary>
    /// Задать значения свойств из строкового представления
    /// </summary>
    /// <param name="str"></param>
    internal void SetFromStringRepresent(string str)
    {
        // The first five positions are read by index, so the string needs at least four
        // separators, and empty positions keep the current settings. Every later part becomes a
        // new Field appended to Fields, which is not cleared first.
        var split = str.Split(["~*~"], StringSplitOptions.None);
        Value = split[0];
        if (!string.IsNullOrEmpty(split[1]))
            NumericMatchTolerance = double.Parse(split[1], CultureInfo.InvariantCulture);
        if (!string.IsNullOrEmpty(split[2]))
            CaseSensitive = bool.Parse(split[2]);
        if (!string.IsNullOrEmpty(split[3]))
            WriteEmpty = bool.Parse(split[3]);
        if (!string.IsNullOrEmpty(split[4]))
            Diassociate = bool.Parse(split[4]);
        foreach (var f in split.Skip(5))
        {
            var field = new Field();
            field.SetFromStringRepresent(f);
            Fields.Add(field);
        }
    }

    /// <summary>
    /// Return all expressions
    /// </summary>
    /// <param name="hasSourceElement"></param>
    /// <param name="writePlayResults"></param>
    internal IEnumerable<Expression> GetExpressions(bool hasSourceElement, bool writePlayResults = false) => [..
        GetExpressions(ExpandedValue, hasSourceElement, writePlayResults)];

    /// <summary>
    /// Edit expression
    /// </summary>
    /// <param name="hasSourceElement"></param>
    /// <param name="writePlayResults"></param>
    internal IEnumerable<Expression> GetEditExpressions(bool hasSourceElement, bool writePlayResults) =>
        GetExpressions(ExpandedEditValue, hasSourceElement, writePlayResults);

    /// <summary>
    /// Lazy iterator: each enumeration re-reads the lines and builds new Expression objects, each
    /// with its own options and a 1-based PositionInFormula. GetExpressions materializes the
    /// sequence into a collection, while GetEditExpressions returns the iterator as is.
    /// </summary>
    private IEnumerable<Expression> GetExpressions(string? value, bool hasSourceElement, bool writePlayResults)
    {
        var lines = FormulaText.GetExpressionLines(value);
        for (int index = 0; index < lines.Count; index++)
        {
            yield return new(lines[index], GetExpressionOptions(), WriteEmpty, Diassociate, hasSourceElement, writePlayResults)
            {
                PositionInFormula = index + 1
            };
        }
    }

    /// <summary>
    /// Builds a fresh options object on each call, identical in content to the one each expression
    /// receives.
    /// </summary>
    internal ExpressionOptions CreateExpressionOptions() => GetExpressionOptions();

    /// <summary>
    /// Passes the function-name map entries to FormulaText, or null when the map itself is null.
    /// </summary>
    private static bool ContainsAnyFunction(string? value, IEnumerable<ExpressionFunction> functions)
        => FormulaText.ContainsAnyFunction(value, functions, Interop.FunctionNameMapEntries?.Select(e => e));

    private ExpressionOptions GetExpressionOptions()
    {
        // Combines this formula's tolerance and case setting with the shared number separator and
        // a copied list of function-name map entries.
        return new(
            NumericMatchTolerance,
            CaseSensitive,
            Interop.CommonSettings.NumberSeparator,
            [.. Interop.FunctionNameMapEntries.Select(e => e)],
            new LanguageProvider());
    }

    /// <summary>
    /// Each field becomes a key/value pair that FormulaText substitutes into the text. Both the
    /// saved pair (Value, Fields) and the editor pair (EditValue, EditFields) are expanded here.
    /// </summary>
    private static string GetExpandedValue(string? value, IList<Field> fields) => FormulaText.GetWithExpandedFields(
        value,
        fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));
}
