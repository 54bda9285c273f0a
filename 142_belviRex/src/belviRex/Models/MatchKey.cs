/*
 * Combines a source and a target GroupKey into one matching rule. It subscribes to both sides'
 * PropertyChanged, so its own IsEmpty, IsPartial, DisplayValue and ToolTipValue notify whenever
 * either side changes. IgnoreCase is written to both sides, while Sort, SortDescending and
 * SortValue read and write only the target. GetStringRepresent and SetFromStringRepresent nest the
 * two sides' own strings around a second separator.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace belviRex.Models;

/// <summary>
/// Пара выражений сопоставления (источник — приёмник), по которым создаются группы для сопоставления объектов.
/// </summary>
[System.Serializable]
public class MatchKey : ModPlusAPI.Mvvm.ObservableObject, ModPlusAPI.Abstractions.ICloneable<MatchKey>
{
    /// <summary>
    /// Must differ from GroupKey's inner separator, so splitting here leaves each side's fields
    /// intact.
    /// </summary>
    private const string Separator = "~%~";
    private GroupKey _source;
    private GroupKey _target;

    public MatchKey()
    {
        // Assigning through the setters attaches the change handlers from the start.
        Source = new GroupKey();
        Target = new GroupKey();
    }

    // подписка на PropertyChanged боковых ключей, чтобы DisplayValue/ToolTipValue обновлялись сразу
    public GroupKey Source
    {
        get => _source;
        set
        {
            // Detaching from the old key first stops a replaced key from still refreshing this
            // instance.
            if (_source != null)
                _source.PropertyChanged -= SideOnPropertyChanged;
            _source = value;
            if (_source != null)
                _source.PropertyChanged += SideOnPropertyChanged;
            OnPropertyChanged(nameof(Source));
            RaiseComputedChanged();
        }
    }

    public GroupKey Target
    {
        get => _target;
        set
        {
            if (_target != null)
                _target.PropertyChanged -= SideOnPropertyChanged;
            _target = value;
            if (_target != null)
                _target.PropertyChanged += SideOnPropertyChanged;
            OnPropertyChanged(nameof(Target));
            RaiseComputedChanged();
        }
    }

    /// <summary>Не различать регистр (только для текстовых значений)</summary>
    [XmlIgnore]
    public bool IgnoreCase
    {
        get => Target.IgnoreCase;
        set
        {
            // Returns early only when both sides already match. The getter reads the target alone,
            // so a differing source still gets aligned.
            if (Target.IgnoreCase == value && Source.IgnoreCase == value)
                return;
            Target.IgnoreCase = value;
            Source.IgnoreCase = value;
            OnPropertyChanged(nameof(IgnoreCase));
        }
    }

    /// <summary>Сортировать значения по группе</summary>
    [XmlIgnore]
    public bool Sort
    {
        get => Target.Sort;
        set
        {
            // Only this property is raised here. The target's own notification reaches
            // SideOnPropertyChanged, which refreshes the computed properties.
            if (Target.Sort == value)
                return;
            Target.Sort = value;
            OnPropertyChanged(nameof(Sort));
        }
    }

    /// <summary>Порядок сортировки по убыванию</summary>
    [XmlIgnore]
    public bool SortDescending
    {
        get => Target.SortDescending;
        set
        {
            if (Target.SortDescending == value)
                return;
            Target.SortDescending = value;
            OnPropertyChanged(nameof(SortDescending));
        }
    }

    /// <summary>Необязательное выражение сортировки как текст (по умолчанию — значение выражения)</summary>
    [XmlIgnore]
    public string SortValue
    {
        get => Target.SortValue;
        set
        {
            if (Target.SortValue == value)
                return;
            Target.SortValue = value;
            OnPropertyChanged(nameof(SortValue));
        }
    }

    /// <summary>Пусты ли оба выражения группы</summary>
    [XmlIgnore]
    public bool IsEmpty => Source.IsEmpty && Target.IsEmpty;

    /// <summary>
    /// Задана ли только одна сторона выражений.
    /// </summary>
    [XmlIgnore]
    public bool IsPartial => Source.IsEmpty != Target.IsEmpty;

    /// <summary>
    /// Shows the source value, then the target prefixed with the arrow, then the target's flags;
    /// unlike GroupKey.DisplayValue, it omits SortValue.
    /// </summary>
    [XmlIgnore]
    public string DisplayValue
    {
        get
        {
            if (IsEmpty)
                return string.Empty;

            var value = new List<string>() { Source.Value, "↔ " + Target.Value };
            var flags = new List<string>();
            if (IgnoreCase)
                flags.Add(Language.GetItem("t189"));
            if (Sort)
                flags.Add(Language.GetItem(SortDescending ? "t191" : "t190"));
            if (flags.Count > 0)
                value.Add(string.Join(", ", flags));
            return string.Join("\n", value);
        }
    }

    /// <summary>
    /// The sort line falls back to the target's Value when SortValue is blank.
    /// </summary>
    [XmlIgnore]
    public string ToolTipValue
    {
        get
        {
            if (IsEmpty)
                return Language.GetItem("t188");

            var yes = Language.GetCommonItem("yes");
            var no = Language.GetCommonItem("no");
            var parts = new List<string>
            {
                $"{Language.GetItem("t175")}: {Source.Value}",
                $"{Language.GetItem("t176")}: {Target.Value}",
                $"{Language.GetItem("t168")}: {(IgnoreCase ? yes : no)}",
                $"{Language.GetItem("t169")}: {(Sort ? yes : no)}"
            };
            if (Sort)
            {
                parts.Add($"{Language.GetItem("t170")}: {(SortDescending ? yes : no)}");
                parts.Add($"{Language.GetItem("t178")}: {(string.IsNullOrWhiteSpace(SortValue) ? Target.Value : SortValue)}");
            }

            return string.Join("\n", parts);
        }
    }

    /// <inheritdoc />
    public MatchKey Clone()
    {
        // Each side is cloned, so the copy subscribes to its own keys and changes to it never
        // notify the original. The default keys made by the constructor are detached when they are
        // replaced.
        return new MatchKey()
        {
            Source = Source.Clone(),
            Target = Target.Clone()
        };
    }

    internal string GetStringRepresent()
    {
        // Produces the source string, the separator, then the target string.
        return $"{Source.GetStringRepresent()}{Separator}{Target.GetStringRepresent()}";
    }

    internal void SetFromStringRepresent(string str)
    {
        if (string.IsNullOrEmpty(str))
            return;

        // A missing second part leaves Target unchanged; each side then parses its own fields.
        var s = str.Split(new[] { Separator }, StringSplitOptions.None);
        Source.SetFromStringRepresent(s[0]);
        if (s.Length > 1)
            Target.SetFromStringRepresent(s[1]);
    }

    private void SideOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        RaiseComputedChanged();

    /// <summary>
    /// Called for any change on either side, whatever the property, since these values depend on
    /// both sides.
    /// </summary>
    private void RaiseComputedChanged()
    {
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(IsPartial));
        OnPropertyChanged(nameof(DisplayValue));
        OnPropertyChanged(nameof(ToolTipValue));
    }
}
