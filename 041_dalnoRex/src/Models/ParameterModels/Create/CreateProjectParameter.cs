/*
 * Models a project parameter awaiting creation, adding categories, a default value, group variance
 * and an existing-model link to the shared create-parameter state. Categories live in a private
 * list shown through a read-only wrapper and are replaced only via SetCategories, which rebuilds
 * the display strings. A second PropertyChanged handler, subscribed after the base one, reacts to
 * display string, data type and instance-or-type changes. It reruns the fill check, revalidates
 * the default value and recomputes whether group variance may be enabled. Several filter flags
 * further narrow visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using RenbeRia.Models;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using dalnoRex.Extensions;
using ModPlusAPI;

namespace dalnoRex.Models.ParameterModels.Create
{
    /// <summary>
    /// Параметра проекта для создания
    /// </summary>
    public class CreateProjectParameter : CreateBaseParameter
    {
        private bool _allowVaryBetweenGroup;
        private string _categoryDisplayString;
        private string _categoryToolTipDisplayString;
        private ElementId _existInModelId;
        private string _defaultValue;
        private readonly List<RevitBuiltInCategory> _categories;
        private bool _isVisibleByCategoryToolTipDisplayString = true;
        private bool _allowVaryBetweenGroupsIsEnable = true;
        private bool _isVisibleByAllowVaryBetweenGroups = true;
        private bool _isVisibleByDefaultValue = true;
        private bool _isDefaultValueValid = true;

        /// <inheritdoc />
        public CreateProjectParameter()
        {
            _categories = new List<RevitBuiltInCategory>();
            // Categories wraps the same list instance, so later changes through SetCategories
            // appear in it without reassigning the property.
            Categories = new ReadOnlyCollection<RevitBuiltInCategory>(_categories);
            
            // The base class already subscribes its own handler in its constructor; both run for
            // every property change, the base one first.
            base.PropertyChanged += OnPropertyChanged;
        }
        
        /// <summary>
        /// Параметр уже существует в модели
        /// </summary>
        public bool ExistInModel => ExistInModelId != null && ExistInModelId != ElementId.InvalidElementId;
        
        /// <summary>
        /// Идентификатор существующего параметра проекта в модели
        /// </summary>
        public ElementId ExistInModelId
        {
            get => _existInModelId;
            set
            {
                if (_existInModelId == value)
                    return;

                _existInModelId = value;

                OnPropertyChanged(nameof(ExistInModelId));
                OnPropertyChanged(nameof(ExistInModelToolTip));
                OnPropertyChanged(nameof(ExistInModel));
                // Once the parameter is linked to an existing model parameter, its data type
                // editor is disabled; clearing the id later does not re-enable it in this setter.
                if (ExistInModel)
                    IsEnabledDataType = false;
            }
        }

        /// <summary>
        /// Описание для построчного ToolTip для <see cref="ExistInModel"/>
        /// </summary>
        public string ExistInModelToolTip => ExistInModel ? Language.GetItem("t17") : Language.GetItem("t18");

        /// <summary>
        /// Доступность <see cref="AllowVaryBetweenGroups"/>
        /// </summary>
        public bool AllowVaryBetweenGroupsIsEnable
        {
            get => _allowVaryBetweenGroupsIsEnable;
            set
            {
                if (_allowVaryBetweenGroupsIsEnable == value)
                    return;
                _allowVaryBetweenGroupsIsEnable = value;
                OnPropertyChanged(nameof(AllowVaryBetweenGroupsIsEnable));
            }
        }

        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        public string DefaultValue
        {
            get => _defaultValue;
            set
            {
                if (_defaultValue == value)
                    return;
                _defaultValue = value;
                OnPropertyChanged(nameof(DefaultValue));
                // Each new default value is checked at once against the current data type; the
                // result goes to IsDefaultValueValid only and adds no reason to CantCreateReasons.
                ValidateDefaultValue();
            }
        }

        /// <summary>
        /// Видимость по значению по умолчанию
        /// </summary>
        public bool IsVisibleByDefaultValue
        {
            get => _isVisibleByDefaultValue;
            set
            {
                if (_isVisibleByDefaultValue == value)
                    return;

                _isVisibleByDefaultValue = value;

                OnPropertyChanged(nameof(IsVisibleByDefaultValue));
                // Changing this filter recomputes IsVisible through the override at the end of the
                // class.
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Значение по умолчанию верно
        /// </summary>
        public bool IsDefaultValueValid
        {
            get => _isDefaultValueValid;
            set
            {
                if (_isDefaultValueValid == value)
                    return;

                _isDefaultValueValid = value;
                OnPropertyChanged(nameof(IsDefaultValueValid));
            }
        }

        /// <summary>
        /// Строчное представление категорий для отображения в окне
        /// </summary>
        public string CategoryDisplayString
        {
            get => _categoryDisplayString;
            set
            {
                if (_categoryDisplayString == value)
                    return;
                _categoryDisplayString = value;
                OnPropertyChanged(nameof(CategoryDisplayString));
            }
        }

        /// <summary>
        /// Строчное представление категорий для отображения в окне
        /// </summary>
        public string CategoryToolTipDisplayString
        {
            get => _categoryToolTipDisplayString;
            set
            {
                if (_categoryToolTipDisplayString == value)
                    return;
                _categoryToolTipDisplayString = value;
                OnPropertyChanged(nameof(CategoryToolTipDisplayString));
            }
        }

        /// <summary>
        /// Видимость по ToolTip-представлению
        /// </summary>
        public bool IsVisibleByCategoryToolTipDisplayString
        {
            get => _isVisibleByCategoryToolTipDisplayString;
            set
            {
                if (_isVisibleByCategoryToolTipDisplayString == value)
                    return;

                _isVisibleByCategoryToolTipDisplayString = value;

                OnPropertyChanged(nameof(IsVisibleByCategoryToolTipDisplayString));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Категории
        /// </summary>
        public ReadOnlyCollection<RevitBuiltInCategory> Categories { get; }

        /// <summary>
        /// Может отличаться в группах 
        /// </summary>
        public bool AllowVaryBetweenGroups
        {
            get => _allowVaryBetweenGroup;
            set
            {
                if (_allowVaryBetweenGroup == value)
                    return;
                _allowVaryBetweenGroup = value;
                OnPropertyChanged(nameof(AllowVaryBetweenGroups));
                OnPropertyChanged(nameof(AllowVaryBetweenGroupsIndex));
                OnPropertyChanged(nameof(AllowVaryBetweenGroupsString));
                // Rechecking after every change reverts an illegal choice. For a type parameter,
                // setting true stores true, then the check finds variance disabled and sets false.
                // The setter runs once more, and the next check finds the value already false and
                // stops.
                CheckAllowVaryBetweenGroupsIsEnable();
            }
        }

        /// <summary>
        /// Индекс <see cref="AllowVaryBetweenGroups"/>. Используется для биндинга с элементами в окне
        /// </summary>
        [XmlIgnore]
        public int AllowVaryBetweenGroupsIndex
        {
            get => AllowVaryBetweenGroups ? 1 : 0;
            // Any index other than 1 maps to false.
            set => AllowVaryBetweenGroups = value == 1;
        }

        /// <summary>
        /// Строчное представление <see cref="AllowVaryBetweenGroups"/>
        /// </summary>
        [XmlIgnore]
        public string AllowVaryBetweenGroupsString => AllowVaryBetweenGroups
            ? Language.GetItem("t12")
            : Language.GetItem("t13");

        /// <summary>
        /// Видимость по <see cref="AllowVaryBetweenGroups"/>
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleByAllowVaryBetweenGroups
        {
            get => _isVisibleByAllowVaryBetweenGroups;
            set
            {
                if (_isVisibleByAllowVaryBetweenGroups == value)
                    return;

                _isVisibleByAllowVaryBetweenGroups = value;

                OnPropertyChanged(nameof(IsVisibleByAllowVaryBetweenGroups));
                UpdateVisibility();
            }
        }
        
        /// <summary>
        /// Можно ли установить описание параметра
        /// </summary>
        public bool IsEnabledDescription => CanSetDescription && !ExistInModel;

        /// <summary>
        /// Доступность копирования категорий (<see cref="Categories"/>) в буфер обмена
        /// </summary>
        public bool IsEnabledCopyCategoriesToClipboard => Categories.Any();

        /// <summary>
        /// Установить категории
        /// </summary>
        /// <param name="categories">Новые категории</param>
        public void SetCategories(IEnumerable<RevitBuiltInCategory> categories)
        {
            // The list is cleared and refilled in place so the read-only wrapper keeps pointing at
            // it; an empty sequence leaves no categories.
            _categories.Clear();
            foreach (var revitBuiltInCategory in categories)
            {
                _categories.Add(revitBuiltInCategory);
            }

            // Rebuilding the display string fires its PropertyChanged, which the handler below
            // turns into a new fill check.
            UpdateCategoryString();
            // IsEnabledCopyCategoriesToClipboard is computed from Categories, so its change is
            // raised by hand.
            OnPropertyChanged(nameof(IsEnabledCopyCategoriesToClipboard));
        }
        
        /// <inheritdoc />
        public override void CheckValidFill()
        {
            base.CheckValidFill();
            // An empty display string means no categories, which blocks creation.
            if (string.IsNullOrEmpty(CategoryDisplayString))
                CantCreateReasons.Add(Language.GetItem("err37"));
        }

        private void UpdateCategoryString()
        {
            // Up to two categories are listed by name, for example "Walls; Doors"; three or more
            // show the localized t129 format filled with the count, such as 5. The tooltip string
            // always lists every name.
            CategoryDisplayString = Categories.Count < 3
                ? string.Join("; ", Categories.Select(c => c.DisplayName))
                : string.Format(Language.GetItem("t129"), Categories.Count);
            CategoryToolTipDisplayString = string.Join("; ", Categories.Select(c => c.DisplayName));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler does not watch CategoryDisplayString, so the category rule is
            // rechecked here.
            if (e.PropertyName == nameof(CategoryDisplayString))
            {
                CheckValidFill();
            }
            else if (e.PropertyName == nameof(DataType))
            {
                // A new data type can change which default values parse and whether group variance
                // is allowed.
                ValidateDefaultValue();
                CheckAllowVaryBetweenGroupsIsEnable();
            }
            else if (e.PropertyName == nameof(IsCreateForInstance))
            {
                CheckAllowVaryBetweenGroupsIsEnable();
            }
        }

        private void CheckAllowVaryBetweenGroupsIsEnable()
        {
            // Variance is enabled only for instance parameters and, once a data type is chosen,
            // only if GuessCanChangeVaryByGroup allows it for that type; with no data type yet,
            // instance parameters keep it enabled.
            if (DataType is not null)
            {
                AllowVaryBetweenGroupsIsEnable =
                    IsCreateForInstance && DataType.DataType.GuessCanChangeVaryByGroup();
            }
            else
            {
                AllowVaryBetweenGroupsIsEnable = IsCreateForInstance;
            }

            // When variance becomes unavailable, the stored choice is reset to false so a disabled
            // option cannot stay on.
            if (!AllowVaryBetweenGroupsIsEnable)
                AllowVaryBetweenGroups = false;
        }

        private void ValidateDefaultValue()
        {
            // An empty default value, or one entered before a data type is chosen, counts as
            // valid.
            if (string.IsNullOrEmpty(DefaultValue))
            {
                IsDefaultValueValid = true;
            }
            else if (DataType is null)
            {
                IsDefaultValueValid = true;
            }
            else
            {
                var st = DataType.DataType.GuessStorageType();
                switch (st)
                {
                    case StorageType.String:
                        IsDefaultValueValid = true;
                        break;
                    case StorageType.Integer:
                        IsDefaultValueValid = int.TryParse(DefaultValue, out _);
                        break;
                    case StorageType.Double:
                        IsDefaultValueValid = double.TryParse(DefaultValue, out _);
                        break;
                }

                // Text, URL and multiline text accept any string. Integer and number-of-poles
                // specs need an int in the current culture. Yes/no needs the integer 0 or 1, so
                // "1" passes while "2" or "yes" fail.
                if (DataType.DataType == SpecTypeId.String.Text ||
                    DataType.DataType == SpecTypeId.String.Url ||
                    DataType.DataType == SpecTypeId.String.MultilineText)
                {
                    IsDefaultValueValid = true;
                }
                else if (DataType.DataType == SpecTypeId.Int.Integer ||
                         DataType.DataType == SpecTypeId.Int.NumberOfPoles)
                {
                    IsDefaultValueValid = int.TryParse(DefaultValue, out _);
                }
                else if (DataType.DataType == SpecTypeId.Boolean.YesNo)
                {
                    if (!int.TryParse(DefaultValue, out var yesNoValue))
                        IsDefaultValueValid = false;
                    else
                        IsDefaultValueValid = yesNoValue is 0 or 1;
                }
                else
                {
                    // Every other spec is read as a double with the invariant culture and
                    // NumberStyles.Any, so a point is the decimal separator and "2.5" passes. A
                    // comma is taken as a thousands separator, so "1,500" passes as 1500.
                    IsDefaultValueValid = double.TryParse(
                        DefaultValue,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out _);
                }
            }
        }

        /// <inheritdoc />
        protected override void UpdateVisibility()
        {
            // The base decision comes first, and each cleared filter flag can only hide the row,
            // never show it again.
            base.UpdateVisibility();
            if (!IsVisibleByDefaultValue)
                IsVisible = false;
            if (!IsVisibleByAllowVaryBetweenGroups)
                IsVisible = false;
            if (!IsVisibleByCategoryToolTipDisplayString)
                IsVisible = false;
        }
    }
}
