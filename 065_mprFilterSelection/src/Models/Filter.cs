/*
 * A single selection filter: a name, an element-matching rule in ElementApplyFilter and an
 * optional background brush picked from a popup list. Each derived text and brush raises change
 * notification when a value it depends on changes. UI-only and derived members carry XmlIgnore.
 * Clone copies the rule through its own Clone along with the name and brush name.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mprFilterSelection.Models
{
    /// <summary>
    /// Фильтр для выбора и окрашивания элементов
    /// </summary>
    public class Filter : ObservableObject, ICloneable<Filter>
    {
        private string _name;
        private string _brushName;
        private bool _isOpenColorizePopup;

        /// <summary>
        /// Also raises HasName and DisplayName, because both are derived from the name.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(HasName));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public ElementApplyFilter ElementApplyFilter { get; set; } = new ElementApplyFilter();

        /// <summary>
        /// Also raises Background and HasBackground, because both depend on the brush name.
        /// </summary>
        public string BrushName
        {
            get => _brushName;

            set
            {
                if (_brushName == value)
                    return;
                _brushName = value;
                OnPropertyChanged(nameof(BrushName));
                OnPropertyChanged(nameof(Background));
                OnPropertyChanged(nameof(HasBackground));
            }
        }

        [XmlIgnore]
        public SolidColorBrush Background => HasBackground ? Interop.GetBrush(BrushName) : null;

        /// <summary>
        /// Example: null, empty or "Standard" all mean no custom background, so Background returns
        /// null.
        /// </summary>
        [XmlIgnore]
        public bool HasBackground => !string.IsNullOrEmpty(BrushName) && BrushName != "Standard";

        [XmlIgnore]
        public bool IsOpenColorizePopup
        {
            get => _isOpenColorizePopup;
            set
            {
                if (_isOpenColorizePopup == value)
                    return;
                _isOpenColorizePopup = value;
                OnPropertyChanged(nameof(IsOpenColorizePopup));
            }
        }

        [XmlIgnore]
        public bool HasName => !string.IsNullOrEmpty(Name);

        /// <summary>
        /// Returns the localized t3 text when the rule has neither categories nor parameters,
        /// otherwise the name if one is set, else the generated filter text.
        /// </summary>
        public string DisplayName
        {
            get
            {
                ElementApplyFilter.IsEmpty();
                if (IsFilterStringEmpty())
                    return Language.GetItem("t3");
                return HasName ? Name : FilterString;
            }
        }

        /// <summary>
        /// Example: categories "Walls", parameters "Mark = A" and AndOr set to And give three
        /// lines: Walls, the localized "and", Mark = A. When only one part is present, that part is
        /// returned alone.
        /// </summary>
        [XmlIgnore]
        public string FilterString
        {
            get
            {
                var categoriesString = ElementApplyFilter.CategoriesString;
                var parametersString = ElementApplyFilter.EqualityParametersString;

                if (string.IsNullOrEmpty(categoriesString) && string.IsNullOrEmpty(parametersString))
                    return Language.GetItem("t3");
                if (string.IsNullOrEmpty(parametersString))
                    return categoriesString;
                if (string.IsNullOrEmpty(categoriesString))
                    return parametersString;

                return categoriesString
                       + Environment.NewLine
                       + GetAndOrLocal()
                       + Environment.NewLine
                       + parametersString;
            }
        }

        [XmlIgnore]
        public ICommand ChangeColorizePopupOpenStateCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() => IsOpenColorizePopup = !IsOpenColorizePopup));
            }
        }

        [XmlIgnore]
        public ICommand SelectBackgroundColorCommand
        {
            get
            {
                // The ListBox comes in as the command parameter. The chosen item's brush name is
                // copied and the list's selection is cleared, and the popup closes even when no
                // list is passed.
                return new RelayCommand<ListBox>(
                    lb => SafeExecute.Execute(
                        () =>
                        {
                            if (lb != null)
                            {
                                if (lb.SelectedItem is ColorizeBackgroundItem item)
                                    BrushName = item.BrushName;
                                lb.SelectedIndex = -1;
                            }

                            IsOpenColorizePopup = false;
                        }));
            }
        }

        /// <summary>
        /// Обновление цвета фона
        /// </summary>
        public void RefreshBackground()
        {
            // Raises notification without changing BrushName so bindings fetch the brush again;
            // BaseContext.RefreshFilterBrushes calls this for every filter.
            OnPropertyChanged(nameof(Background));
            OnPropertyChanged(nameof(HasBackground));
        }

        public Filter Clone()
        {
            // The popup state is not copied, so a copy starts with its popup closed.
            return new Filter
            {
                ElementApplyFilter = ElementApplyFilter.Clone(),
                Name = Name,
                BrushName = BrushName
            };
        }

        private bool IsFilterStringEmpty()
        {
            return string.IsNullOrEmpty(ElementApplyFilter.CategoriesString) &&
                   string.IsNullOrEmpty(ElementApplyFilter.EqualityParametersString);
        }

        private string GetAndOrLocal()
        {
            // Chooses the common-language key "and" or "or" from AndOr and returns its localized
            // text.
            return Language.GetCommonItem(ElementApplyFilter.AndOr == RenbeRia.Enums.AndOr.And ? "and" : "or");
        }
    }
}
