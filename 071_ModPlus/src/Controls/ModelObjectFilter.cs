/*
 * Decides whether a Renga model object passes a filter built from entity types and attribute
 * conditions, and lets users edit that filter in dialogs or exchange it as clipboard text. IsMatch
 * pads empty value lists, checks the type, then wraps the object in a ModelObjectWrapper that
 * collects its properties, parameters and quantities as AttributeInfo entries on first use. Each
 * condition is then routed to a comparison helper chosen by the attribute's value type.
 * TypesString and EqualityAttributesString produce the text form, and the two
 * Set...FromStringRepresentation methods parse it back. Collection-changed handlers re-raise
 * notifications for bound UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlus.Enums;
using ModPlus.Helpers;
using ModPlus.Interface.Windows;
using ModPlus.Services;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using ModPlusStyle.Helpers;
using ModPlusStyle.Messages;
using Renga;

namespace ModPlus.Controls
{
    /// <summary>
    /// Фильтр элементов модели (только для Renga API)
    /// </summary>
    public class ModelObjectFilter : ObservableObject, ModPlusAPI.Abstractions.ICloneable<ModelObjectFilter>
    {
        /// <summary>
        /// Operator tokens recognised when a condition is parsed from text.
        /// GetEqualityAttributeFromString tries them longest first, so "&lt;=", "&gt;=", "&lt;&gt;"
        /// and "!~" are found before "&lt;", "&gt;" or "~" can split them.
        /// </summary>
        private readonly string[] _equalityTypes = { "=", "<", ">", "<=", ">=", "<>", "~", "!~" };
        private ObservableCollection<RengaEntityType> _types;
        private ObservableCollection<EqualityAttribute> _equalityAttributes;
        private AndOr _andOr;
        private bool _disableAttributesEditIfNoTypes;
        /// <summary>
        /// Renga application object created in the constructor. Wrappers and attribute entries use
        /// it to resolve referenced objects and materials, and it is used to look up attribute
        /// items for the selected types.
        /// </summary>
        private Application _rengaApplication;
        /// <summary>
        /// The localized words below are read once by the static constructor and shared by every
        /// instance. Yes and no are accepted as Boolean values, no also serves as the reference
        /// name for id 0, and the unit texts are matched against the unit typed after a number in a
        /// Double condition.
        /// </summary>
        private static readonly string _yesString;
        private static readonly string _noString;
        private static readonly string _mString;
        private static readonly string _m2String;
        private static readonly string _m3String;
        private static readonly string _cmString;
        private static readonly string _cm2String;
        private static readonly string _cm3String;
        private static readonly string _mmString;
        private static readonly string _mm2String;
        private static readonly string _mm3String;
        private static readonly string _gString;
        private static readonly string _kgString;
        private static readonly string _tString;

        /// <summary>
        /// Squared and cubed unit texts are formed by appending "2" or "3" to the localized base
        /// unit, so a base unit text X becomes X2 and X3. A user must type the unit exactly in that
        /// form, case aside, for GetAreaUnit or GetVolumeUnit to recognise it.
        /// </summary>
        static ModelObjectFilter()
        {
            _yesString = Language.GetCommonItem("yes");
            _noString = Language.GetCommonItem("no");
            _mString = Language.GetCommonItem("m");
            _m2String = _mString + "2";
            _m3String = _mString + "3";
            _cmString = Language.GetCommonItem("cm");
            _cm2String = _cmString + "2";
            _cm3String = _cmString + "3";
            _mmString = Language.GetCommonItem("mm");
            _mm2String = _mmString + "2";
            _mm3String = _mmString + "3";
            _gString = Language.GetCommonItem("g");
            _kgString = Language.GetCommonItem("kg");
            _tString = Language.GetCommonItem("ton");
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ModelObjectFilter()
        {
            // Assigned through the property setters rather than the fields, so the
            // collection-changed handlers are attached from the start.
            Types = new ObservableCollection<RengaEntityType>();
            EqualityAttributes = new ObservableCollection<EqualityAttribute>();
            // Each filter instance, including every clone, creates its own Renga application
            // object here.
            _rengaApplication = new ApplicationClass();
        }

        /// <summary>
        /// Точность сравнения для дробных значений
        /// </summary>
        [XmlIgnore]
        public double Tolerance { get; set; } = 0.0001;

        /// <summary>
        /// Окно на котором работает фильтр
        /// </summary>
        [XmlIgnore]
        public ModPlusWindow ParentWindow { get; set; }

        /// <summary>
        /// Коллекция категорий проверки
        /// </summary>
        public ObservableCollection<RengaEntityType> Types
        {
            // The setter below moves the change handler from the old collection to the new one, so
            // a replaced collection stops raising TypesString and IsEnabledAttributesList
            // notifications for this filter.
            get => _types;
            set
            {
                // Detaching first ensures the old collection does not keep the handler after it is
                // replaced.
                if (_types != null)
                {
                    _types.CollectionChanged -= TypesOnCollectionChanged;
                }

                _types = value;
                // A null collection is stored as it is, with no handler attached.
                if (_types != null)
                {
                    _types.CollectionChanged += TypesOnCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Вручную установленные типы сущностей Renga
        /// </summary>
        [XmlIgnore]
        public List<Guid> TypesOverride { get; set; }

        /// <summary>
        /// Строковое представление (для сохранения в настройках и выгрузке в csv-файл: элементы сепарированы запятыми)
        /// </summary>
        public string TypesString => string.Join(", ", Types.Select(t => t.DisplayName));

        /// <summary>
        /// Способ проверки: удовлетворение всем или хотя бы одному из условий
        /// </summary>
        public AndOr AndOr
        {
            // The setter returns early on an equal value, so bindings are only notified of a real
            // change.
            get => _andOr;
            set
            {
                if (value == _andOr)
                    return;
                _andOr = value;
                OnPropertyChanged(nameof(AndOr));
            }
        }

        /// <summary>
        /// Способ проверки параметров: все или хотя бы один из заданных
        /// </summary>
        public AllAny EqualityAttributesMatchType { get; set; }

        /// <summary>
        /// Возможность редактировать список проверяемых параметров только если добавлен хотя бы один тип элементов
        /// </summary>
        public bool DisableAttributesEditIfNoTypes
        {
            // The setter notifies IsEnabledAttributesList rather than this property, because bound
            // UI reads the derived flag. It notifies even when the value does not change.
            get => _disableAttributesEditIfNoTypes;
            set
            {
                _disableAttributesEditIfNoTypes = value;
                OnPropertyChanged(nameof(IsEnabledAttributesList));
            }
        }

        /// <summary>
        /// Флаг редактируемости списка проверяемых параметров
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsEnabledAttributesList => !DisableAttributesEditIfNoTypes ||
                                               Types.Any();

        /// <summary>
        /// Отключить возможность создания вложенных условий
        /// </summary>
        public bool DisableGroupEqualityAttributes { get; set; }

        /// <summary>
        /// Коллекция параметров для проверки
        /// </summary>
        public ObservableCollection<EqualityAttribute> EqualityAttributes
        {
            // The setter below moves the change handler the same way as Types does, so only the
            // current collection updates EqualityAttributesString.
            get => _equalityAttributes;
            set
            {
                // Detaching from the old collection matters because EditEqualityAttributes
                // replaces this collection after every accepted edit.
                if (_equalityAttributes != null)
                {
                    _equalityAttributes.CollectionChanged -= EqualityAttributesOnCollectionChanged;
                }

                // A null value is stored with no handler attached.
                _equalityAttributes = value;

                if (_equalityAttributes != null)
                {
                    _equalityAttributes.CollectionChanged += EqualityAttributesOnCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Максимально разрешенное количество проверяемых параметров
        /// </summary>
        public int EqualityAttributesMaximumCount { get; set; }

        /// <summary>
        /// Дополнительный список параметров проверяемых объектов
        /// </summary>
        [XmlIgnore]
        public List<EntityTypeAttributesItem> EntityTypeAttributesItemsOverride { get; set; }

        /// <summary>
        /// Строка отображения условий фильтрации
        /// </summary>
        [XmlIgnore]
        public string EqualityAttributesString
        {
            get
            {
                // The localized words for and and or are upper-cased here.
                // SetEqualityAttributesFromStringRepresentation builds the same words with spaces
                // around them, so the text produced here can be parsed back.
                var and = Language.GetCommonItem("and").ToUpper();
                var or = Language.GetCommonItem("or").ToUpper();
                var conjunction = string.Empty;
                // The top-level conjunction follows EqualityAttributesMatchType. Subconditions
                // inside a group are always joined with the and word.
                if (EqualityAttributes.Any())
                    conjunction = EqualityAttributesMatchType == AllAny.All ? and : or;

                // Each condition is written in one of four forms: Presence as the bare name,
                // Absence as "!" plus the name, a group as "[...]" with its subconditions joined
                // by the and word, and any other condition as name, operator and values joined by
                // "|". For example, Name "H", type More and values "100" and "200" gives
                // "H>100|200". Values keep the "\," escaping added when they were parsed.
                return string.Join($" {conjunction} ", EqualityAttributes.Select(p =>

                     !p.IsGroup && p.EqualityType == ParameterEqualityType.Presence ? (p.Name ?? "")
                     : !p.IsGroup && p.EqualityType == ParameterEqualityType.Absence ? $"!{p.Name}"
                     : p.IsGroup ? $"[{string.Join($" {and} ", p.SubConditions.Select(c => c.Name + ConvertEqualityTypeToString(c.EqualityType) + string.Join("|", c.Values)))}]"
                     : p.Name + ConvertEqualityTypeToString(p.EqualityType) + string.Join("|", p.Values)
                     )
                    .ToList());
            }
        }

        /// <summary>
        /// Команда для вызова редактирования списка типов сущностей проверяемых элементов
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand EditTypesListCommand => new RelayCommand<ModPlusWindow>(EditTypesList);

        /// <summary>
        /// Команда для вызова редактирования списка проверяемых значений проверяемых параметров
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand EditEqualityAttributesCommand => new RelayCommand<ModPlusWindow>(EditEqualityAttributes);

        /// <summary>
        /// Команда для копирования строкового представления типов элементов в буфер обмена
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand CopyTypesToClipboardCommand => new RelayCommand<UserControl>(control =>
                SafeExecute.Execute(() =>
                {
                    // The clipboard is cleared before copying. The localized "copied" notice is
                    // shown for 1000 ms, and only when the copy succeeded and the control belongs
                    // to a ModPlusWindow.
                    Clipboard.Clear();
                    if (ClipboardUtils.CopyToClipboard(TypesString) && Window.GetWindow(control) is ModPlusWindow window)
                        window.ShowNotification(Language.GetCommonItem("copied"), default(NotificationPosition), 1000);
                }),
            _ => !string.IsNullOrEmpty(TypesString));

        /// <summary>
        /// Replaces Types with the names in the clipboard text. Every name that is not found
        /// becomes a warning, and all warnings are shown together joined by "; ". The command is
        /// enabled only while the clipboard holds text.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand PasteTypesFromClipboard => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Null or whitespace-only clipboard text makes the parser throw a UserException,
                // which is raised inside SafeExecute.Execute.
                SetTypesFromStringRepresentation(ClipboardUtils.GetFromClipboard(), out var errors);
                if (errors.Any())
                {
                    // A new ResultService collects the warnings for this one paste, so messages
                    // from earlier pastes are not shown again.
                    var resultService = new ResultService();
                    foreach (string error in errors)
                    {
                        resultService.Add(error, ModPlusAPI.Enums.ResultItemType.Warning);
                    }
                    resultService.Show(null, "; ");
                }
            }), 
            _ => Clipboard.ContainsText());

        /// <summary>
        /// Команда для копирования строкового представления параметров в буфер обмена
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand CopyEqualityParametersToClipboardCommand => new RelayCommand<UserControl>(control =>
                SafeExecute.Execute(() =>
                {
                    // Works like the type copy command, but copies the condition string. The
                    // command is disabled while that string is empty.
                    Clipboard.Clear();
                    if (ClipboardUtils.CopyToClipboard(EqualityAttributesString) && Window.GetWindow(control) is ModPlusWindow window)
                        window.ShowNotification(Language.GetCommonItem("copied"), default(NotificationPosition), 1000);
                }),
            _ => !string.IsNullOrEmpty(EqualityAttributesString));

        /// <summary>
        /// Вставка из буфера обмена проверяемых параметров (с проверкой)
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand PasteEqualityParametersFromClipboardCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Parses the clipboard into conditions. Earlier conditions are cleared even when
                // warnings result, because the parser clears first.
                SetEqualityAttributesFromStringRepresentation(ClipboardUtils.GetFromClipboard(), out var errors);
                if (errors.Any())
                {
                    // Parser warnings, such as missing types, rejected groups or an exceeded
                    // count, are collected here and shown together.
                    var resultService = new ResultService();
                    foreach (string error in errors)
                    {
                        resultService.Add(error, ModPlusAPI.Enums.ResultItemType.Warning);
                    }
                    resultService.Show(null, "; ");
                }
            }),
            _ => Clipboard.ContainsText());

        /// <summary>
        /// Фильтр пуст?
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // The filter is empty only when it has neither types nor conditions. Having either one
            // makes it non-empty.
            return EqualityAttributes.Count == 0 &&
                   Types.Count == 0;
        }

        /// <summary>
        /// Удовлетворяет ли элемент условиям фильтра
        /// </summary>
        /// <param name="modelObject">Элемент для проверки</param>
        /// <returns></returns>
        public bool IsMatch(IModelObject modelObject)
        {
            // An empty filter matches no object.
            if (IsEmpty())
                return false;

            // A local copy is used so the stored AndOr setting is never changed by the fallback
            // below.
            AndOr myAndOr = AndOr;
            List<Guid> typeIds = Types.Select(c => c.TypeId).ToList();
            // When either the types or the conditions are missing, And would let the empty side
            // veto every object, so Or is used instead. For example, with AndOr.And, Types holding
            // one type and no conditions, an object of that type returns true from the type
            // branch. An object of another type falls through to the condition check, which
            // returns false for an empty list.
            if (!EqualityAttributes.Any() || 
                !Types.Any())
                myAndOr = AndOr.Or;
            
            // Добавим в проверяемые значения параметров пустые значения (чтобы равноправно потом обработать их)
            foreach (var equalityAttribute in EqualityAttributes)
            {
                if (equalityAttribute.IsGroup)
                {
                    foreach (var childAttr in equalityAttribute.SubConditions)
                    {
                        if (childAttr.Values.Count == 0)
                            childAttr.Values.Add(string.Empty);
                    }
                }
                else
                {
                    if (equalityAttribute.Values.Count == 0)
                    {
                        equalityAttribute.Values.Add(string.Empty);
                    }
                }
            }

            // The type check runs first and is reused by both the And and the Or branch.
            var allByType = IsValidByType(modelObject, typeIds);
            
            // A new wrapper is made for each call. Attributes are loaded on the first lookup and
            // reused for later conditions on the same object.
            var wr = new ModelObjectWrapper(modelObject, _rengaApplication);

            // With And, the object must match a type and also pass the conditions. The conditions
            // are combined with Any or All according to EqualityAttributesMatchType.
            if (myAndOr == AndOr.And)
            {
                return allByType &&
                       (EqualityAttributesMatchType == AllAny.Any
                           ? IsValidObjectByAnyEqualityAttributes(wr, EqualityAttributes, Tolerance)
                           : IsValidObjectByAllEqualityAttributes(wr, EqualityAttributes, Tolerance));
            }

            // With Or, a type match alone is enough. Otherwise the conditions decide, combined the
            // same way as in the And branch.
            if (allByType)
                return true;

            return EqualityAttributesMatchType == AllAny.Any 
                ? IsValidObjectByAnyEqualityAttributes(wr, EqualityAttributes, Tolerance) 
                : IsValidObjectByAllEqualityAttributes(wr, EqualityAttributes, Tolerance);
        }

        /// <summary>
        /// Задает список категорий из строки сепарированной запятыми
        /// </summary>
        /// <param name="stringRepresentation">Строковое представление</param>
        /// <param name="errors">Содержит ошибки для тех категорий, которые не удалось найти</param>
        public void SetTypesFromStringRepresentation(string stringRepresentation, out List<string> errors)
        {
            // Null or whitespace-only input throws before anything is cleared, so the current
            // types are kept in that case.
            if (string.IsNullOrWhiteSpace(stringRepresentation))
                throw new UserException("String Representation is empty", true, false);

            // A fresh list is created on each call, so errors from earlier calls are not carried
            // over.
            errors = new List<string>();

            // Types is cleared before lookup, so names that are not found leave only the
            // recognised ones in the list.
            Types.Clear();
            // Candidates come from TypesOverride when it has entries, and otherwise from the full
            // list the factory returns.
            var allTypes = TypesOverride?.Select(c => new RengaEntityType(c)).ToList();
            if (allTypes == null || allTypes.Count == 0)
                allTypes = new RengaEntityTypeFactory().GetRengaEntityTypes().ToList();

            // The text is split on commas and each name is trimmed, so "A, b" gives "A" and "b".
            // Names are compared with display names ignoring case in the current culture. A name
            // that appears twice is added twice, and an unknown name adds a localized message that
            // contains it.
            foreach (var name in stringRepresentation.Split(',').Select(s => s.Trim()))
            {
                var entityType = allTypes.FirstOrDefault(c => c.DisplayName.Equals(name, StringComparison.CurrentCultureIgnoreCase));
                if (entityType != null)
                {
                    Types.Add(entityType);
                }
                else
                {
                    errors.Add(string.Format(Language.GetItem("RengaDlls", "ef3"), name));
                }
            }
        }

        /// <summary>
        /// Задает список проверяемых параметров из строки
        /// </summary>
        /// <param name="stringRepresentation">Строковое представление</param>
        /// <param name="errors">Содержит набор ошибок для проверяемых параметров в которых обнаружены ошибки</param>
        public void SetEqualityAttributesFromStringRepresentation(string stringRepresentation, out List<string> errors)
        {
            // Null or whitespace-only input throws before the current conditions are cleared.
            if (string.IsNullOrWhiteSpace(stringRepresentation))
                throw new UserException("String Representation is empty", true, false);

            errors = new List<string>();

            // Conditions are cleared before the type requirement is checked. When types are
            // required but none are set, the result is an empty list with a single error.
            EqualityAttributes.Clear();
            if (DisableAttributesEditIfNoTypes && !Types.Any())
            {
                errors.Add(Language.GetItem("RengaDlls", "ef4"));
                return;
            }

            // The words are padded with spaces to match the separators EqualityAttributesString
            // writes, so a name that merely contains the word is not split.
            var and = $" {Language.GetCommonItem("and").ToUpper()} ";
            var or = $" {Language.GetCommonItem("or").ToUpper()} ";

            var groupAttributes = new Dictionary<string, string>();

            // Сначала выделим все группы и искусственно создадим переменные с именами, для упрощения разбора значений
            stringRepresentation = Regex.Replace(stringRepresentation, @"\[.*?\]", match =>
            {
                // A repeated group text gets the placeholder it already has, so the dictionary
                // holds each distinct group only once.
                if (groupAttributes.ContainsValue(match.Value))
                    return groupAttributes.FirstOrDefault(p => p.Value == match.Value).Key;

                // Группе назначается временное название вида GROUP_PARAMETERi
                var nameOfGroup = string.Format("GROUP_PARAMETER{0}", groupAttributes.Count + 1);
                groupAttributes.Add(nameOfGroup, match.Value);
                return nameOfGroup;
            });
            
            // Placeholder separator used when the text contains neither conjunction, so the split
            // below yields the whole text as one condition. In that case
            // EqualityAttributesMatchType keeps its previous value.
            var currentConjunction = "ABRA-CADABRA";

            // The and word is checked first. When both words appear, the text is split on and
            // only, and every or stays inside the condition texts.
            if (stringRepresentation.Contains(and))
            {
                EqualityAttributesMatchType = AllAny.All;
                currentConjunction = and;
            }
            else if (stringRepresentation.Contains(or))
            {
                EqualityAttributesMatchType = AllAny.Any;
                currentConjunction = or;
            }

            // Splitting keeps empty pieces, so consecutive separators give empty condition texts.
            // Those are parsed as Presence conditions with an empty name.
            var attributesStrings = stringRepresentation.Split(new[] { currentConjunction }, StringSplitOptions.None);
            for (int i = 0; i < attributesStrings.Length; i++)
            {
                var att = attributesStrings[i];

                // Only a piece that equals a placeholder exactly is treated as a group. Its
                // bracketed text is looked up from the dictionary built above.
                if (groupAttributes.TryGetValue(att, out string group))
                {
                    // Если группа -> 
                    if (DisableGroupEqualityAttributes)
                    {
                        // Сообщим об отсутствии возможности использовать вложенные проверки
                        errors.Add(Language.GetItem("RengaDlls", "ef5"));
                        // A rejected group adds one message per group and is skipped. The loop
                        // counter still advances, so the group counts toward the maximum below.
                        continue;
                    }

                    // The outer brackets are stripped. Subconditions are split on the and word
                    // only, because groups are always conjunctions.
                    group = group.Substring(1, group.Length - 2);
                    var eqGroup = new EqualityAttribute() { IsGroup = true };
                    foreach (var s in group.Split(new[] { and }, StringSplitOptions.None))
                    {
                        // Each subcondition is parsed with the same rules as a top-level
                        // condition.
                        eqGroup.SubConditions.Add(GetEqualityAttributeFromString(s));
                    }

                    EqualityAttributes.Add(eqGroup);
                }
                else
                {
                    EqualityAttributes.Add(GetEqualityAttributeFromString(att));
                }

                // The limit counts the pieces processed so far. For example, with a maximum of 2
                // and three conditions, the first two are added, the message is added once i is 1,
                // and the third is never read. A maximum of 0 or less means no limit.
                if (EqualityAttributesMaximumCount > 0 && (i + 1) >= EqualityAttributesMaximumCount)
                {
                    errors.Add(Language.GetItem("RengaDlls", "ef6"));
                    break;
                }
            }
        }

        /// <summary>
        /// Копирует с новыми экземплярами
        /// </summary>
        /// <returns></returns>
        public ModelObjectFilter Clone()
        {
            // Types, conditions and override attribute items are copied through their own Clone
            // methods, and TypesOverride is copied as a new list. ParentWindow is shared with the
            // original. Assigning the collections through their setters attaches the clone's own
            // change handlers.
            var filter = new ModelObjectFilter
            {
                ParentWindow = ParentWindow,
                Tolerance = Tolerance,
                Types = new ObservableCollection<RengaEntityType>(Types.Select(t => t.Clone())),
                EqualityAttributes = new ObservableCollection<EqualityAttribute>(EqualityAttributes.Select(a => a.Clone())),
                EqualityAttributesMatchType = EqualityAttributesMatchType,
                EqualityAttributesMaximumCount = EqualityAttributesMaximumCount,
                AndOr = AndOr,
                DisableAttributesEditIfNoTypes = DisableAttributesEditIfNoTypes,
                DisableGroupEqualityAttributes = DisableGroupEqualityAttributes,
                TypesOverride = TypesOverride?.ToList(),
                EntityTypeAttributesItemsOverride = EntityTypeAttributesItemsOverride?.Select(t => t.Clone()).ToList(),
            };
            return filter;
        }

        /// <summary>
        /// Adding or removing types changes both the text form and whether the attribute list can
        /// be edited, so both are re-notified.
        /// </summary>
        private void TypesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TypesString));
            OnPropertyChanged(nameof(IsEnabledAttributesList));
        }

        /// <summary>
        /// Any change to the condition list re-notifies its display string.
        /// </summary>
        private void EqualityAttributesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(EqualityAttributesString));
        }

        /// <summary>
        /// Presence and Absence map to empty text because they are written as the bare name or as
        /// "!" plus the name. Any other value produces "&lt;undefined&gt;".
        /// </summary>
        private static string ConvertEqualityTypeToString(ParameterEqualityType parameterEqualityType)
        {
            switch (parameterEqualityType)
            {
                case ParameterEqualityType.Equal:
                    return "=";
                case ParameterEqualityType.Less:
                    return "<";
                case ParameterEqualityType.LessOrEqual:
                    return "<=";
                case ParameterEqualityType.More:
                    return ">";
                case ParameterEqualityType.MoreOrEqual:
                    return ">=";
                case ParameterEqualityType.NotEqual:
                    return "<>";
                case ParameterEqualityType.Contains:
                    return "~";
                case ParameterEqualityType.NotContains:
                    return "!~";
                case ParameterEqualityType.Presence:
                    return string.Empty;
                case ParameterEqualityType.Absence:
                    return string.Empty;
                default:
                    return "<undefined>";
            }
        }

        /// <summary>
        /// Reverses ConvertEqualityTypeToString for the eight operator tokens. Any other text
        /// throws, but the parser only passes tokens taken from _equalityTypes.
        /// </summary>
        private static ParameterEqualityType ConvertStringToParameterEqualityType(string s)
        {
            switch (s)
            {
                case "=":
                    return ParameterEqualityType.Equal;
                case "<":
                    return ParameterEqualityType.Less;
                case "<=":
                    return ParameterEqualityType.LessOrEqual;
                case ">":
                    return ParameterEqualityType.More;
                case ">=":
                    return ParameterEqualityType.MoreOrEqual;
                case "<>":
                    return ParameterEqualityType.NotEqual;
                case "~":
                    return ParameterEqualityType.Contains;
                case "!~":
                    return ParameterEqualityType.NotContains;
                default:
                    throw new ArgumentOutOfRangeException(nameof(s));
            }
        }

        /// <summary>
        /// Parses one condition such as "Width&lt;=300|400". The first operator token found,
        /// longest first, decides the comparison. Text without an operator is read as Absence when
        /// it starts with "!", and as Presence otherwise.
        /// </summary>
        private EqualityAttribute GetEqualityAttributeFromString(string value)
        {
            // Longest first means "A!~x" is read as NotContains with name "A", rather than as
            // Contains with name "A!". Tokens of the same length keep their array order.
            foreach (var s in _equalityTypes.OrderByDescending(s => s.Length))
            {
                if (!value.Contains(s))
                    continue;

                // Splitting removes every occurrence of the operator. The name is then built from
                // all pieces except the last, so "a=b=c" gives the name "ab" and the value "c".
                var splitted = value.Split(new[] { s }, StringSplitOptions.None);

                string name = string.Empty;
                for (int i = 0; i < splitted.Length - 1; i++)
                {
                    name += splitted[i];
                }

                string vv = splitted[splitted.Length - 1];
                // Values are separated by "|". Commas are escaped as "\," when stored, and each
                // comparison helper turns "\," back into "," before comparing.
                var values = vv.Split('|').ToList();
                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = values[i].Replace(",", "\\,");
                }

                return new EqualityAttribute
                {
                    Name = name,
                    Values = values,
                    EqualityType = ConvertStringToParameterEqualityType(s),
                    IsGroup = false
                };
            }

            // With no operator token present, a leading "!" marks the named attribute as one that
            // must be missing.
            if (value.StartsWith("!"))
            {
                return new EqualityAttribute
                {
                    Name = value.Substring(1),
                    EqualityType = ParameterEqualityType.Absence,
                    IsGroup = false
                };
            }

            // Any other text is read as a Presence condition on that exact name, including an
            // empty name.
            return new EqualityAttribute
            {
                Name = value,
                EqualityType = ParameterEqualityType.Presence,
                IsGroup = false
            };
        }

        /// <summary>
        /// Opens the type-selection dialog. It falls back to ParentWindow when the command passes
        /// no window.
        /// </summary>
        private void EditTypesList(ModPlusWindow window)
        {
            SafeExecute.Execute(() =>
            {
                if (window == null)
                    window = ParentWindow;

                var dialog = new CustomDialog();
                dialog.Title = Language.GetItem("RengaDlls", "ef7");

                // The candidate list comes from the same source as in
                // SetTypesFromStringRepresentation.
                var allTypes = TypesOverride?.Select(c => new RengaEntityType(c)).ToList();
                if (allTypes == null || allTypes.Count == 0)
                    allTypes = new RengaEntityTypeFactory().GetRengaEntityTypes().ToList();

                // On accept, Types is synced to the selected items by TypeId: types no longer
                // selected are removed, and newly selected ones are added. Types that were already
                // present keep their existing instances.
                var modelView = new TypesListEditContext(model =>
                {
                    window.HideMetroDialogAsync(dialog);
                    var addTypes = model.Types.Where(c => c.IsSelected).ToList();
                    // Iterating backwards keeps the remaining indexes valid while items are
                    // removed.
                    for (int i = Types.Count - 1; i >= 0; i--)
                    {
                        var entityType = Types[i];
                        if (addTypes.All(c => c.TypeId != entityType.TypeId))
                            Types.RemoveAt(i);
                    }
                    foreach (var category in addTypes.Where(category => Types.All(c => c.TypeId != category.TypeId)))
                    {
                        Types.Add(category);
                    }
                    // Raised in addition to the per-item collection events, so bindings to the
                    // Types property itself refresh as well.
                    OnPropertyChanged(nameof(Types));
                },
                model =>
                {
                    // Cancel only hides the dialog and leaves Types unchanged.
                    window.HideMetroDialogAsync(dialog);
                },
                    Types,
                    allTypes
                    );

                var typesView = new TypesListEdit();
                typesView.DataContext = modelView;
                dialog.Content = typesView;
                // The dialog task is not awaited, so this method returns before the user chooses.
                // The callbacks above apply the result later.
                window.ShowMetroDialogAsync(dialog);
            });
        }

        /// <summary>
        /// Edits the conditions in a modal window, then merges the result into EqualityAttributes
        /// by UniqName and keeps the order shown in the window.
        /// </summary>
        private void EditEqualityAttributes(ModPlusWindow window)
        {
            SafeExecute.Execute(() =>
           {
               if (window == null)
                   window = ParentWindow;

               // The window offers the override attribute items when any are set, and otherwise
               // the attributes found for the current Types. Groups are allowed unless
               // DisableGroupEqualityAttributes is set.
               var modelView = new EqualityAttributesEditContext(
                EqualityAttributes,
                EqualityAttributesMatchType,
                EntityTypeAttributesItemsOverride != null && EntityTypeAttributesItemsOverride.Count > 0
                    ? EntityTypeAttributesItemsOverride
                    : GetEntityTypeAttributeItemsByTypes(),
                EqualityAttributesMaximumCount,
                !DisableGroupEqualityAttributes);
               var view = new EqualityAttributesEditWindow
               {
                   Owner = window,
                   DataContext = modelView
               };

               // The overlay covers the owner while the modal window is open. The null-conditional
               // calls allow for window still being null when ParentWindow is also null.
               window?.ShowOverlay();
               var dialogResult = view.ShowDialog();
               window?.HideOverlay();
               // Only an explicit false counts as cancel. A null dialog result continues and
               // applies the edits.
               if (dialogResult == false)
                   return;

               var modelObjects = modelView.EqualityAttributes;

               // Удаляем свойства, отсутствующие в новом наборе
               for (int i = EqualityAttributes.Count - 1; i >= 0; i--)
               {
                   EqualityAttribute attribute = EqualityAttributes[i];
                   string uniqName = attribute.UniqName;
                   if (modelObjects.All(e => e.UniqName != uniqName))
                       EqualityAttributes.RemoveAt(i);
               }

               // Добавляем новые свойства, которых не было
               foreach (EqualityAttribute attribute in modelObjects)
               {
                   // Blank plain conditions, with no name and no values, are not added.
                   if (!attribute.IsGroup &&
                       string.IsNullOrEmpty(attribute.Name) &&
                       string.IsNullOrEmpty(attribute.StringValues))
                       continue;

                   // Groups with no subconditions are not added, since
                   // IsValidObjectByAllEqualityAttributes returns false for an empty list.
                   if (attribute.IsGroup && attribute.SubConditions.Count == 0)
                       continue;

                   string uniqName = attribute.UniqName;
                   // Only conditions with a new UniqName are added. A condition whose UniqName is
                   // already present keeps its existing instance.
                   if (EqualityAttributes.All(e => e.UniqName != uniqName))
                       EqualityAttributes.Add(attribute);
               }

               // Обновляем Indexes
               foreach (EqualityAttribute attribute in modelObjects)
               {
                   string uniqName = attribute.UniqName;
                   EqualityAttribute first = EqualityAttributes.FirstOrDefault(e => e.UniqName == uniqName);
                   if (first != null)
                       first.Index = modelObjects.IndexOf(attribute);
               }
               // The collection is rebuilt in Index order and assigned through the setter, which
               // moves the change handler onto the new collection.
               EqualityAttributes = new ObservableCollection<EqualityAttribute>(EqualityAttributes.OrderBy(p => p.Index));

               OnPropertyChanged(nameof(EqualityAttributes));

               // The match type chosen in the window is applied after the list, and the string
               // notification follows so it reflects both changes.
               EqualityAttributesMatchType = modelView.EqualityAttributesMatchType;
               OnPropertyChanged(nameof(EqualityAttributesString));
           });
        }

        /// <summary>
        /// Asks the factory for the attribute items of every selected type through the Renga
        /// application. With no types selected it is passed an empty id sequence.
        /// </summary>
        private List<EntityTypeAttributesItem> GetEntityTypeAttributeItemsByTypes()
        {
            return new RengaEntityTypeFactory()
                .SearchEntityTypeAttributesItems(_rengaApplication, Types.Select(t => t.TypeId)).ToList();
        }

        /// <summary>
        /// Проверка объекта по типу объекта
        /// </summary>
        /// <param name="modelObject">Проверяемый объект</param>
        /// <param name="typeIds"></param>
        /// <returns></returns>
        private bool IsValidByType(IModelObject modelObject, IEnumerable<Guid> typeIds)
        {
            // Delegates to the IsAnyOf extension with the TypeIds collected in IsMatch.
            return modelObject.IsAnyOf(typeIds);
        }

        /// <summary>
        /// Удовлетворяет ли объект условию
        /// </summary>
        /// <param name="modelObject">Проверяемый объект</param>
        /// <param name="equalityAttributes">Список проверяемых условий</param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private static bool IsValidObjectByAllEqualityAttributes(
            ModelObjectWrapper modelObject, IList<EqualityAttribute> equalityAttributes, double tolerance)
        {
            // An empty list fails, which also makes a group with no subconditions fail.
            if (equalityAttributes.Count == 0)
                return false;

            foreach (var attribute in equalityAttributes)
            {
                // isSatisfying records whether this condition passed, and isAny records whether
                // the named attribute exists on the object.
                bool isSatisfying = false; // равно ли значение атрибута заданному
                bool isAny = false; // есть ли атрибут вообще

                if (attribute.IsGroup)
                {
                    // A group passes only when all of its subconditions pass, whatever the
                    // top-level match type is.
                    isSatisfying = IsValidObjectByAllEqualityAttributes(modelObject, attribute.SubConditions, tolerance);
                }
                else
                {
                    // Names are looked up with the dictionary's default comparer, so the match is
                    // exact and case-sensitive.
                    var attributeInfo = modelObject.GetAttribute(attribute.Name);
                    if (attributeInfo != null)
                    {
                        isAny = true;
                        if (IsSuitableAttribute(attributeInfo, attribute, tolerance))
                            isSatisfying = true;
                    }
                }

                // Absence passes only when the attribute is not found. When it exists, none of the
                // comparison helpers handles Absence, so the condition fails.
                if (attribute.EqualityType == ParameterEqualityType.Absence && !isAny)
                    isSatisfying = true;

                // The first failing condition ends the check with false.
                if (!isSatisfying)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at the first condition that passes. A group inside still needs all of its
        /// subconditions, and an empty list returns false.
        /// </summary>
        private static bool IsValidObjectByAnyEqualityAttributes(ModelObjectWrapper modelObject,
            IList<EqualityAttribute> equalityParameterValues, double tolerance)
        {
            if (equalityParameterValues.Count == 0)
                return false;

            foreach (var attribute in equalityParameterValues)
            {
                if (attribute.IsGroup)
                {
                    if (IsValidObjectByAllEqualityAttributes(modelObject, attribute.SubConditions, tolerance))
                        return true;
                }
                else
                {
                    bool has = false;
                    var attributeInfo = modelObject.GetAttribute(attribute.Name);
                    if (attributeInfo != null)
                    {
                        has = true;
                        if (IsSuitableAttribute(attributeInfo, attribute, tolerance))
                            return true;
                    }

                    // As in the All check, a missing attribute satisfies an Absence condition.
                    if (attribute.EqualityType == ParameterEqualityType.Absence && !has)
                        return true;
                }
            }

            return false;
        }

        private static bool IsSuitableAttribute(
            AttributeInfo attributeInfo, EqualityAttribute equalityAttribute, double tolerance)
        {
            // Presence passes as soon as the attribute exists, even when it has no value.
            if (equalityAttribute.EqualityType == ParameterEqualityType.Presence)
                return true;

            // An attribute without a value fails every condition other than Presence, including
            // NotEqual.
            if (!attributeInfo.HasValue)
                return false;

            switch (attributeInfo.ValueType)
            {
                case ValueType.String:
                    if (IsSuitableAttributeValue_String(attributeInfo, equalityAttribute))
                        return true;
                    break;
                case ValueType.Boolean:
                    if (IsSuitableAttributeValue_Boolean(attributeInfo, equalityAttribute))
                        return true;
                    break;
                case ValueType.Integer:
                    if (IsSuitableAttributeValue_Integer(attributeInfo, equalityAttribute))
                        return true;
                    break;
                case ValueType.Double:
                    if (IsSuitableAttributeValue_Double(attributeInfo, equalityAttribute, tolerance))
                        return true;
                    break;
                // References are compared as text, using the name that GetStringValue resolves
                // from the referenced id.
                case ValueType.Reference:
                    if (IsSuitableAttributeValue_String(attributeInfo, equalityAttribute))
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// For positive operators, one matching value is enough. For NotEqual, the check fails if
        /// any value equals the attribute and passes otherwise. For example, values "A" and "B"
        /// with attribute "B" fail, while attribute "C" passes.
        /// </summary>
        private static bool IsSuitableAttributeValue_String(AttributeInfo attributeInfo, EqualityAttribute equalityAttribute)
        {
            string attributeValue = attributeInfo.GetStringValue();
            // A null string fails the check. This happens for property kinds that GetStringValue
            // does not read.
            if (attributeValue == null)
                return false;

            foreach (string v in equalityAttribute.Values)
            {
                var val = v.Replace("\\,", ",");
                switch (equalityAttribute.EqualityType)
                {
                    case ParameterEqualityType.Equal:
                        // Equality is ordinal and case-sensitive.
                        if (string.Equals(attributeValue, val))
                            return true;
                        break;
                    case ParameterEqualityType.NotEqual:
                        if (string.Equals(attributeValue, val))
                            return false;
                        break;
                    case ParameterEqualityType.Contains:
                        // A single "*" is treated as a literal. A leading "*" means "ends with"
                        // and a trailing "*" means "starts with". The rest of the text is matched
                        // literally, and the remaining values are still checked.
                        if (val.Length > 1 && val.Contains("*"))
                        {
                            // For example, "*beam" becomes the pattern "beam$" and matches text
                            // ending in "beam". Regex.Escape keeps characters such as "." literal.
                            // The break leaves the switch, so the next value is still tried.
                            if (val.StartsWith("*"))
                            {
                                if (Regex.IsMatch(attributeValue, Regex.Escape(val.Substring(1)) + "$"))
                                    return true;
                                break;
                            }
                            if (val.EndsWith("*"))
                            {
                                if (Regex.IsMatch(attributeValue, "^" + Regex.Escape(val.Substring(0, val.Length - 1))))
                                    return true;
                                break;
                            }
                        }
                        // A plain substring test, ordinal and case-sensitive. It is also used for
                        // a lone "*" and for a "*" inside the text.
                        if (attributeValue.Contains(val))
                            return true;
                        break;
                    case ParameterEqualityType.NotContains:
                        // NotContains mirrors Contains: any single value that is not found is
                        // enough. For example, values "x" and "y" against "x1" pass, because "y"
                        // is absent.
                        if (val.Length > 1 && val.Contains("*"))
                        {
                            if (val.StartsWith("*"))
                            {
                                if (!Regex.IsMatch(attributeValue, Regex.Escape(val.Substring(1)) + "$"))
                                    return true;
                                break;
                            }
                            if (val.EndsWith("*"))
                            {
                                if (!Regex.IsMatch(attributeValue, "^" + Regex.Escape(val.Substring(0, val.Length - 1))))
                                    return true;
                                break;
                            }
                        }
                        if (!attributeValue.Contains(val))
                            return true;
                        break;
                    case ParameterEqualityType.Less:
                        // Ordered comparisons on text need both the value and the attribute to
                        // parse as numbers. A value that does not parse is skipped.
                        if (val.TryToDouble(out double lessV) &&
                            attributeValue.TryGetNumericValue(out double lessA) && lessA < lessV)
                            return true;
                        break;
                    case ParameterEqualityType.LessOrEqual:
                        if (val.TryToDouble(out double lessOrEqualV) &&
                            attributeValue.TryGetNumericValue(out double lessOrEqualA) && lessOrEqualA <= lessOrEqualV)
                            return true;
                        break;
                    case ParameterEqualityType.More:
                        if (val.TryToDouble(out double moreV) &&
                            attributeValue.TryGetNumericValue(out double moreA) && moreA > moreV)
                            return true;
                        break;
                    case ParameterEqualityType.MoreOrEqual:
                        if (val.TryToDouble(out double moreOrEqualV) &&
                            attributeValue.TryGetNumericValue(out double moreOrEqualA) && moreOrEqualA >= moreOrEqualV)
                            return true;
                        break;
                }
            }

            // Reached only when no value equalled the attribute, so NotEqual passes at this point.
            // Every other operator fails here.
            if (equalityAttribute.EqualityType == ParameterEqualityType.NotEqual)
                return true;

            return false;
        }

        /// <summary>
        /// Only Equal and NotEqual are handled, so ordered and Contains operators never match a
        /// Boolean attribute.
        /// </summary>
        private static bool IsSuitableAttributeValue_Boolean(AttributeInfo attributeInfo, EqualityAttribute equalityAttribute)
        {
            bool? attributeValue = attributeInfo.GetBooleanValue();
            // An attribute with no Boolean reading, such as an undefined logical value, fails at
            // once.
            if (!attributeValue.HasValue)
                return false;

            foreach (string v in equalityAttribute.Values)
            {
                string val = v.Replace("\\,", ",");
                bool? v2 = null;
                // Accepted values are true or false as read by bool.TryParse, the integers 0 and
                // 1, and the localized yes and no words, ignoring case. Any other text, such as
                // "2", leaves v2 null and is skipped.
                if (bool.TryParse(val, out bool v2_b))
                {
                    v2 = v2_b;
                }
                else if (int.TryParse(val, out int v2_i))
                {
                    if (v2_i == 0) v2 = false;
                    else if (v2_i == 1) v2 = true;
                }
                else
                {
                    if (val.Equals(_yesString, StringComparison.OrdinalIgnoreCase))
                        v2 = true;
                    else if (val.Equals(_noString, StringComparison.OrdinalIgnoreCase))
                        v2 = false;
                }
                if (v2.HasValue)
                {
                    switch (equalityAttribute.EqualityType)
                    {
                        case ParameterEqualityType.Equal:
                            if (attributeValue == v2.Value)
                                return true;
                            break;
                        case ParameterEqualityType.NotEqual:
                            if (attributeValue == v2.Value)
                                return false;
                            break;
                    }
                }
            }

            // No value equalled the attribute, so NotEqual passes.
            if (equalityAttribute.EqualityType == ParameterEqualityType.NotEqual)
                return true;

            return false;
        }

        /// <summary>
        /// Values are parsed as long, so a number beyond the int range still compares correctly.
        /// For example, attribute 5 with values "3" and "7" and Less passes on "7". Unparsable
        /// values are skipped.
        /// </summary>
        private static bool IsSuitableAttributeValue_Integer(AttributeInfo attributeInfo, EqualityAttribute equalityAttribute)
        {
            int? attributeValue = attributeInfo.GetIntegerValue();
            // No integer reading means the condition fails.
            if (!attributeValue.HasValue)
                return false;

            foreach (string v in equalityAttribute.Values)
            {
                string val = v.Replace("\\,", ",");
                if (long.TryParse(val, out long iV))
                {
                    switch (equalityAttribute.EqualityType)
                    {
                        case ParameterEqualityType.Equal:
                            if (attributeValue == iV)
                                return true;
                            break;
                        case ParameterEqualityType.NotEqual:
                            if (attributeValue == iV)
                                return false;
                            break;
                        case ParameterEqualityType.Less:
                            if (attributeValue < iV)
                                return true;
                            break;
                        case ParameterEqualityType.LessOrEqual:
                            if (attributeValue <= iV)
                                return true;
                            break;
                        case ParameterEqualityType.More:
                            if (attributeValue > iV)
                                return true;
                            break;
                        case ParameterEqualityType.MoreOrEqual:
                            if (attributeValue >= iV)
                                return true;
                            break;
                    }
                }
            }

            // Reached only when no value equalled the attribute, so NotEqual passes here and all
            // other operators fail.
            if (equalityAttribute.EqualityType == ParameterEqualityType.NotEqual)
                return true;

            return false;
        }

        /// <summary>
        /// A value such as "2.5 m" takes the text after its first space as the unit. The attribute
        /// is read in that unit, or in the default unit when none is given. Readings are cached per
        /// unit text.
        /// </summary>
        private static bool IsSuitableAttributeValue_Double(
            AttributeInfo attributeInfo, EqualityAttribute equalityAttribute, double tolerance)
        {
            foreach (string v in equalityAttribute.Values)
            {
                string val = v.Replace("\\,", ",");
                string unit = string.Empty;
                if (val.Contains(' '))
                {
                    // Only the word right after the first space is taken as the unit.
                    unit = val.Split(' ')[1];
                }
                double? attributeValue = attributeInfo.GetDoubleValue(unit);
                if (!attributeValue.HasValue)
                    continue;
                // The number is read from the full text, unit included, by TryGetNumericValue.
                if (val.TryGetNumericValue(out double dV))
                {
                    switch (equalityAttribute.EqualityType)
                    {
                        case ParameterEqualityType.Equal:
                            // Equal and NotEqual use the tolerance. For example, with 0.0001, the
                            // values 2.50004 and 2.5 differ by 0.00004 and count as equal. Ordered
                            // comparisons use no tolerance, and a NaN reading fails them all.
                            if (Math.Abs(attributeValue.Value - dV) < tolerance)
                                return true;
                            break;
                        case ParameterEqualityType.NotEqual:
                            if (Math.Abs(attributeValue.Value - dV) < tolerance)
                                return false;
                            break;
                        case ParameterEqualityType.Less:
                            if (attributeValue < dV)
                                return true;
                            break;
                        case ParameterEqualityType.LessOrEqual:
                            if (attributeValue <= dV)
                                return true;
                            break;
                        case ParameterEqualityType.More:
                            if (attributeValue > dV)
                                return true;
                            break;
                        case ParameterEqualityType.MoreOrEqual:
                            if (attributeValue >= dV)
                                return true;
                            break;
                    }
                }
            }

            // NotEqual passes once no value came within the tolerance.
            if (equalityAttribute.EqualityType == ParameterEqualityType.NotEqual)
                return true;

            return false;
        }

        #region Internal Classes

        /// <summary>
        /// Declared inside the class, so within it the name ValueType refers to this enum rather
        /// than System.ValueType.
        /// </summary>
        private enum ValueType
        {
            String,
            Boolean,
            Integer,
            Double,
            Reference
        }

        /// <summary>
        /// Wraps one model object for a single IsMatch call, building its name-to-attribute map on
        /// the first lookup.
        /// </summary>
        private class ModelObjectWrapper
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IModelObject _modelObject;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IApplication _rengaApplication;

            /// <summary>
            /// Null until the first GetAttribute call, then reused for every later lookup on the
            /// same object.
            /// </summary>
            private Dictionary<string, AttributeInfo> _attributes;

            public ModelObjectWrapper(IModelObject element, IApplication rengaApplication)
            {
                _modelObject = element;
                _rengaApplication = rengaApplication;
            }

            public AttributeInfo GetAttribute(string identifier)
            {
                if (_attributes == null)
                {
                    // The attributes are built on first use. When several attributes share the
                    // same name, the first one is kept.
                    _attributes = GetAttributes(_modelObject).DistinctBy(a => a.Name).ToDictionary(a => a.Name);
                }

                // An unknown name returns null, which the callers treat as a missing attribute.
                return _attributes.TryGetValue(identifier, out AttributeInfo attr) ? attr : null;
            }

            /// <summary>
            /// Yields properties first, then parameters, then quantities. Because DistinctBy keeps
            /// the first entry per name, a property wins over a parameter or quantity with the same
            /// name.
            /// </summary>
            IEnumerable<AttributeInfo> GetAttributes(IModelObject modelObject)
            {
                // Get and read all properties
                var propertyContainer = modelObject.GetProperties();
                // Properties are read by index over the id collection and looked up one by one.
                var propertyIds = propertyContainer.GetIds();
                for (int j = 0; j < propertyIds.Count; ++j)
                {
                    var property = propertyContainer.Get(propertyIds.Get(j));
                    if (property == null || property.Type == PropertyType.PropertyType_Unknown)
                    {
                        // The property appears to be corrupted or unknown to this version of Renga API
                        continue;
                    }

                    // Properties are keyed by their own name.
                    yield return new AttributeInfo(modelObject, property.Name, property, _rengaApplication);
                }

                // Get and read all parameters
                var parameterContainer = modelObject.GetParameters();
                var parameterIds = parameterContainer.GetIds();
                for (int j = 0; j < parameterIds.Count; ++j)
                {
                    var parameter = parameterContainer.Get(parameterIds.Get(j));
                    if (parameter == null || parameter.ValueType == ParameterValueType.ParameterValueType_Unknown)
                    {
                        // The parameter appears to be corrupted or unknown to this version of Renga API
                        continue;
                    }

                    // Parameters are keyed by the text of their definition.
                    yield return new AttributeInfo(modelObject, parameter.Definition.Text, parameter, _rengaApplication);
                }

                // Extract all known quantity ids using reflection
                var quantityIds = new List<Guid>(
                    typeof(Quantities).GetProperties().Select(p => (Guid)p.GetValue(null))
                );

                // Quantities are probed by every id read from the static properties of Quantities,
                // rather than listed from the container. Ids that this object does not provide are
                // skipped below.
                var quantityContainer = modelObject.GetQuantities();
                foreach (var quantityId in quantityIds)
                {
                    var quantity = quantityContainer.Get(quantityId);
                    if (quantity == null || quantity.Type == QuantityType.QuantityType_Unknown)
                    {
                        // The quantity appears to be corrupted or unknown to this version of Renga API
                        continue;
                    }

                    // Quantities are keyed by the name the RengaQuantity extension gives for their
                    // id.
                    yield return new AttributeInfo(modelObject, quantityId.RengaQuantity(), quantity, _rengaApplication);
                }
            }

        }

        /// <summary>
        /// One attribute from a single source: each constructor sets exactly one of property,
        /// parameter or quantity. Values are read on first request and cached through the _has...
        /// flags, and doubles are cached per unit.
        /// </summary>
        private class AttributeInfo
        {
            private readonly IModelObject _modelObject;
            private readonly IProperty _property;
            private readonly IApplication _rengaApplication;
            private readonly IParameter _parameter;
            private readonly IQuantity _quantity;
            private string _stringValue;
            private bool _hasStringValue;
            /// <summary>
            /// Keyed by unit text, because the same length or area read in different units gives
            /// different numbers.
            /// </summary>
            private readonly Dictionary<string, double?> _doubleValues = new Dictionary<string, double?>();
            private int? _integerValue;
            private bool _hasIntegerValue;
            private bool? _booleanValue;
            private bool _hasBooleanValue;

            public AttributeInfo(IModelObject modelObject, string name, IProperty property, IApplication rengaApplication)
            {
                Name = name;
                _modelObject = modelObject;
                _property = property;
                _rengaApplication = rengaApplication;
                // HasValue and ValueType are fixed at construction. For an unsupported type,
                // GetValueType throws while the wrapper builds its dictionary.
                HasValue = property.HasValue();
                ValueType = GetValueType();
            }

            public AttributeInfo(IModelObject modelObject, string name, IParameter parameter, IApplication rengaApplication)
            {
                Name = name;
                _modelObject = modelObject;
                _parameter = parameter;
                _rengaApplication = rengaApplication;
                HasValue = parameter.HasValue;
                ValueType = GetValueType();
            }

            public AttributeInfo(IModelObject modelObject, string name, IQuantity quantity, IApplication rengaApplication)
            {
                Name = name;
                _modelObject = modelObject;
                _quantity = quantity;
                _rengaApplication = rengaApplication;
                HasValue = quantity.HasValue();
                ValueType = GetValueType();
            }

            public string Name { get; }
            public bool HasValue { get; }
            public ValueType ValueType { get; }

            /// <summary>
            /// Only string, enumeration and undefined logical properties, and string or int
            /// parameters, give text. For any other source the result is null.
            /// </summary>
            public string GetStringValue()
            {
                if (_hasStringValue)
                    return _stringValue;

                if (_property != null)
                {
                    if (_property.Type == PropertyType.PropertyType_String)
                    {
                        _stringValue = _property.GetStringValue();
                    }
                    else if (_property.Type == PropertyType.PropertyType_Enumeration)
                    {
                        _stringValue = _property.GetEnumerationValue();
                    }
                    else if (_property.Type == PropertyType.PropertyType_Logical)
                    {
                        // Only an undefined logical value gets text, namely the localized item
                        // named after that enum value. Defined values are typed Boolean and read
                        // by GetBooleanValue.
                        var logical = _property.GetLogicalValue();
                        if (logical == Logical.Logical_Undefined)
                        {
                            _stringValue = Language.GetItem("RengaDlls", logical.ToString());
                        }
                    }
                }

                if (_parameter != null)
                {
                    if (_parameter.ValueType == ParameterValueType.ParameterValueType_String)
                    {
                        _stringValue = _parameter.GetStringValue();
                    }
                    else if (_parameter.ValueType == ParameterValueType.ParameterValueType_Int)
                    {
                        // Int parameters are resolved to an object or material name on every call.
                        // The early return skips the cache flag, so the result is not cached.
                        return TryGetModelObjectName(_parameter.GetIntValue());
                    }
                }
                // The flag also caches a null result, so unsupported sources are not read again.
                _hasStringValue = true;
                return _stringValue;
            }

            public double? GetDoubleValue(string unit)
            {
                if (_doubleValues.TryGetValue(unit, out var value))
                    return value;

                // NaN stays the result for sources without a numeric reading, and it is cached
                // like any other value.
                double doubleValue = double.NaN;

                if (_property != null)
                {
                    if (_property.Type == PropertyType.PropertyType_Double)
                    {
                        // Plain double properties ignore the unit.
                        doubleValue = _property.GetDoubleValue();
                    }
                    else if (_property.Type == PropertyType.PropertyType_Angle)
                    {
                        // Angles are always read in degrees, whatever unit is given.
                        doubleValue = _property.GetAngleValue(AngleUnit.AngleUnit_Degree);
                    }
                    else if (_property.Type == PropertyType.PropertyType_Area)
                    {
                        doubleValue = _property.GetAreaValue(GetAreaUnit(unit));
                    }
                    else if (_property.Type == PropertyType.PropertyType_Length)
                    {
                        doubleValue = _property.GetLengthValue(GetLengthUnit(unit));
                    }
                    else if (_property.Type == PropertyType.PropertyType_Mass)
                    {
                        doubleValue = _property.GetMassValue(GetMassUnit(unit));
                    }
                    else if (_property.Type == PropertyType.PropertyType_Volume)
                    {
                        doubleValue = _property.GetVolumeValue(GetVolumeUnit(unit));
                    }
                }

                if (_parameter is { ValueType: ParameterValueType.ParameterValueType_Double })
                {
                    // Double parameters also ignore the unit.
                    doubleValue = _parameter.GetDoubleValue();
                }

                if (_quantity != null)
                {
                    if (_quantity.Type == QuantityType.QuantityType_Length)
                    {
                        doubleValue = _quantity.AsLength(GetLengthUnit(unit));
                    }
                    else if (_quantity.Type == QuantityType.QuantityType_Area)
                    {
                        doubleValue = _quantity.AsArea(GetAreaUnit(unit));
                    }
                    else if (_quantity.Type == QuantityType.QuantityType_Volume)
                    {
                        doubleValue = _quantity.AsVolume(GetVolumeUnit(unit));
                    }
                    else if (_quantity.Type == QuantityType.QuantityType_Mass)
                    {
                        doubleValue = _quantity.AsMass(GetMassUnit(unit));
                    }
                }

                // Add cannot collide, because the lookup at the start returned early when this
                // unit was already cached.
                _doubleValues.Add(unit, doubleValue);
                return doubleValue;
            }

            /// <summary>
            /// Reads integer properties, int parameters or count quantities. Other sources give
            /// null, and that result is cached too.
            /// </summary>
            public int? GetIntegerValue()
            {
                if (_hasIntegerValue)
                    return _integerValue;

                if (_property is { Type: PropertyType.PropertyType_Integer })
                {
                    _integerValue = _property.GetIntegerValue();
                }

                if (_parameter is { ValueType: ParameterValueType.ParameterValueType_Int })
                {
                    _integerValue = _parameter.GetIntValue();
                }

                if (_quantity is { Type: QuantityType.QuantityType_Count })
                {
                    _integerValue = _quantity.AsCount();
                }

                _hasIntegerValue = true;
                return _integerValue;
            }

            /// <summary>
            /// Reads Boolean properties, logical properties and bool parameters. An undefined
            /// logical value stays null, so Boolean comparisons fail for it.
            /// </summary>
            public bool? GetBooleanValue()
            {
                if (_hasBooleanValue)
                    return _booleanValue;

                if (_property != null)
                {
                    if (_property.Type == PropertyType.PropertyType_Boolean)
                    {
                        _booleanValue = _property.GetBooleanValue();
                    }

                    else if (_property.Type == PropertyType.PropertyType_Logical)
                    {
                        var logical = _property.GetLogicalValue();
                        if (logical != Logical.Logical_Undefined)
                        {
                            _booleanValue = logical == Logical.Logical_True;
                        }
                    }
                }

                if (_parameter is { ValueType: ParameterValueType.ParameterValueType_Bool })
                {
                    _booleanValue = _parameter.GetBoolValue();
                }

                _hasBooleanValue = true;
                return _booleanValue;
            }

            /// <summary>
            /// Maps the source's Renga type to a comparison kind. An undefined logical property
            /// becomes String so its text can be compared, and an int parameter that references a
            /// model object becomes Reference.
            /// </summary>
            private ValueType GetValueType()
            {
                if (_property != null)
                {
                    switch (_property.Type)
                    {
                        case PropertyType.PropertyType_String:
                        case PropertyType.PropertyType_Enumeration:
                            return ValueType.String;

                        case PropertyType.PropertyType_Double:
                        case PropertyType.PropertyType_Angle:
                        case PropertyType.PropertyType_Area:
                        case PropertyType.PropertyType_Length:
                        case PropertyType.PropertyType_Mass:
                        case PropertyType.PropertyType_Volume:
                            return ValueType.Double;

                        case PropertyType.PropertyType_Boolean:
                            return ValueType.Boolean;

                        case PropertyType.PropertyType_Integer:
                            return ValueType.Integer;

                        case PropertyType.PropertyType_Logical:
                            // The logical value is read once here. A later change between
                            // undefined and defined would not change the type of this entry.
                            return _property.GetLogicalValue() == Logical.Logical_Undefined ? ValueType.String : ValueType.Boolean;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(Type), string.Format("Unknown Property Type \"{0}\"", _property.Type));
                    }
                }

                if (_parameter != null)
                {
                    switch (_parameter.ValueType)
                    {
                        case ParameterValueType.ParameterValueType_Bool:
                            return ValueType.Boolean;

                        case ParameterValueType.ParameterValueType_Int:
                            // A reference parameter is compared by the name resolved in
                            // TryGetModelObjectName rather than by its number.
                            return _parameter.Definition.ParameterType == ParameterType.ParameterType_ModelObjectReference
                                ? ValueType.Reference
                                : ValueType.Integer;

                        case ParameterValueType.ParameterValueType_Double:
                            return ValueType.Double;

                        case ParameterValueType.ParameterValueType_String:
                            return ValueType.String;

                        case ParameterValueType.ParameterValueType_Unknown:
                            throw new ArgumentException("Undefined ParameterValueType");

                        default:
                            throw new ArgumentOutOfRangeException(nameof(ValueType), string.Format("Unknown Parameter ValueType \"{0}\"", _parameter.ValueType));
                    }
                }

                if (_quantity != null)
                {
                    switch (_quantity.Type)
                    {
                        case QuantityType.QuantityType_Count:
                            return ValueType.Integer;

                        case QuantityType.QuantityType_Length:
                        case QuantityType.QuantityType_Area:
                        case QuantityType.QuantityType_Volume:
                        case QuantityType.QuantityType_Mass:
                            return ValueType.Double;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(Type), string.Format("Unknown Quantity Type \"{0}\"", _quantity.Type));
                    }
                }

                // Reached only when no source was set, which none of the constructors allows.
                throw new ArgumentOutOfRangeException("No attribute!");
            }

            /// <summary>
            /// An empty or unrecognised unit falls back to square metres.
            /// </summary>
            private AreaUnit GetAreaUnit(string unit)
            {
                if (string.IsNullOrEmpty(unit))
                    return AreaUnit.AreaUnit_SquareMeter;
                if (unit.Equals(_m2String, StringComparison.OrdinalIgnoreCase))
                    return AreaUnit.AreaUnit_SquareMeter;
                if (unit.Equals(_cm2String, StringComparison.OrdinalIgnoreCase))
                    return AreaUnit.AreaUnit_SquareCentimeter;
                if (unit.Equals(_mm2String, StringComparison.OrdinalIgnoreCase))
                    return AreaUnit.AreaUnit_SquareMillimeter;
                return AreaUnit.AreaUnit_SquareMeter;
            }

            /// <summary>
            /// An empty or unrecognised unit falls back to millimetres. So "3" is read as 3 mm,
            /// while "3 m" with the localized metre text is read in metres.
            /// </summary>
            private LengthUnit GetLengthUnit(string unit)
            {
                if (string.IsNullOrEmpty(unit))
                    return LengthUnit.LengthUnit_Millimeter;
                if (unit.Equals(_mString, StringComparison.OrdinalIgnoreCase))
                    return LengthUnit.LengthUnit_Meter;
                if (unit.Equals(_cmString, StringComparison.OrdinalIgnoreCase))
                    return LengthUnit.LengthUnit_Centimeter;
                if (unit.Equals(_mmString, StringComparison.OrdinalIgnoreCase))
                    return LengthUnit.LengthUnit_Millimeter;
                return LengthUnit.LengthUnit_Millimeter;
            }

            /// <summary>
            /// An empty or unrecognised unit falls back to kilograms.
            /// </summary>
            private MassUnit GetMassUnit(string unit)
            {
                if (string.IsNullOrEmpty(unit))
                    return MassUnit.MassUnit_Kilogram;
                if (unit.Equals(_gString, StringComparison.OrdinalIgnoreCase))
                    return MassUnit.MassUnit_Gram;
                if (unit.Equals(_kgString, StringComparison.OrdinalIgnoreCase))
                    return MassUnit.MassUnit_Kilogram;
                if (unit.Equals(_tString, StringComparison.OrdinalIgnoreCase))
                    return MassUnit.MassUnit_Ton;
                return MassUnit.MassUnit_Kilogram;
            }

            /// <summary>
            /// An empty or unrecognised unit falls back to cubic metres.
            /// </summary>
            private VolumeUnit GetVolumeUnit(string unit)
            {
                if (string.IsNullOrEmpty(unit))
                    return VolumeUnit.VolumeUnit_CubicMeter;
                if (unit.Equals(_m3String, StringComparison.OrdinalIgnoreCase))
                    return VolumeUnit.VolumeUnit_CubicMeter;
                if (unit.Equals(_cm3String, StringComparison.OrdinalIgnoreCase))
                    return VolumeUnit.VolumeUnit_CubicCentimeter;
                if (unit.Equals(_mm3String, StringComparison.OrdinalIgnoreCase))
                    return VolumeUnit.VolumeUnit_CubicMillimeter;
                return VolumeUnit.VolumeUnit_CubicMeter;
            }

            /// <summary>
            /// Turns a referenced id into a display name. Id 0 gives the localized no word.
            /// Otherwise the object's layered material is tried first, then its material when the
            /// ids are equal, then a scan of all model objects. If none of these finds a name, the
            /// no word is returned.
            /// </summary>
            private string TryGetModelObjectName(int id)
            {
                if (id == 0)
                    return _noString;

                if (_modelObject is IObjectWithLayeredMaterial layeredMaterialObject)
                {
                    try
                    {
                        // For an object with a layered material, that material's name is returned
                        // whenever it can be read.
                        var rengaLMIdGroupPair = layeredMaterialObject.GetLayeredMaterialIdGroupPair();
                        ILayeredMaterial layeredMaterial =
                            _rengaApplication.Project.LayeredMaterialManager
                                .GetLayeredMaterialByIdGroupPair(rengaLMIdGroupPair);
                        if (layeredMaterial != null)
                            return layeredMaterial.Name;
                    }
                    catch (COMException)
                    {
                        // ignore
                    }
                }

                // The material is used only when its id equals the referenced id.
                if (_modelObject is IObjectWithMaterial materialObject &&
                    materialObject.MaterialId == id)
                {
                    IMaterial material = _rengaApplication.Project.MaterialManager.GetMaterial(id);
                    if (material != null)
                        return material.Name;
                }

                // Scans every model object from the application for the id, and returns the first
                // match's name.
                var modelObject = _rengaApplication.GetModelObjects().FirstOrDefault(o => o.Id == id);
                if (modelObject != null)
                    return modelObject.Name;

                return _noString;
            }
        }

        #endregion
    }
}
