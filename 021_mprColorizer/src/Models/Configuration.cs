/*
 * Holds a plugin configuration: its colouring conditions and the settings that control mode,
 * templates, filters and selection. Conditions added to the collection are linked back to this
 * configuration through ParentConfiguration, which ByParameterValuesCondition needs to collect the
 * colours already used when it picks random ones. GetUsedColors gathers those colours from both
 * kinds of condition. Clone makes a deep copy and links the copied conditions to the new
 * configuration by hand, because filling a new collection raises no Add events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;
using mprColorizer.Enums;

namespace mprColorizer.Models
{
    /// <summary>
    /// Конфигурация плагина
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Configuration"/>.
        /// </summary>
        public Configuration()
        {
            // Assigned through the setter so the Add handler is attached from the start.
            Conditions = new ObservableCollection<BaseCondition>();
        }

        /// <summary> Условия раскраски </summary>
        public ObservableCollection<BaseCondition> Conditions
        {
            get => _conditions;
            // Swapping the collection moves the Add handler but does not set ParentConfiguration
            // on items already in the new collection; Clone sets it explicitly for that reason.
            set
            {
                if (_conditions != null)
                    _conditions.CollectionChanged -= ConditionsOnCollectionChanged;
                
                _conditions = value;
                
                if (_conditions != null)
                    _conditions.CollectionChanged += ConditionsOnCollectionChanged;
            }
        }

        /// <summary>
        /// Режим работы плагина
        /// </summary>
        public WorkMode WorkMode
        {
            get => _workMode;
            set
            {
                // Notifies even when the value is unchanged. The template block visibility and
                // column width both depend on WorkMode, so they are announced as well.
                _workMode = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsTemplateBlockVisible));
                OnPropertyChanged(nameof(TemplateBlockColumnWidth));
            } 
        }
        
        /// <summary>
        /// Режим обработки шаблона
        /// </summary>
        public TemplateMode TemplateMode
        {
            get => _templateMode;
            set
            {
                _templateMode = value;
                OnPropertyChanged();
            } 
        }

        /// <summary> Список видимых обработок шаблона </summary>
        public List<string> TemplateModes
        {
            get
            {
                // A new list of two localized labels is built on every read.
                return new List<string>
                {
                    Language.GetItem("c5"),
                    Language.GetItem("c4")
                };
            }
        }
        
        /// <summary> Изменять стиль отображения видов </summary>
        public bool ChangeViewDisplayStyle
        {
            get => _changeViewDisplayStyle;
            set
            {
                if (_changeViewDisplayStyle == value)
                    return;
                _changeViewDisplayStyle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Перезаписывать существующие фильтры видов
        /// </summary>
        public bool IsOverwriteExistingFilters
        {
            get => _isOverwriteExistingFilters;
            set
            {
                if (value == _isOverwriteExistingFilters) return;
                _isOverwriteExistingFilters = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Режим выбора элементов
        /// </summary>
        public SelectionMode SelectionMode
        {
            get => _selectionMode;
            set
            {
                if (value == _selectionMode) return;
                _selectionMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Признак шаблона со скоупами </summary>
        public bool IsTemplateBlockVisible => WorkMode == WorkMode.CreateTemplateWithFilters;

        /// <summary> Ширина колонки со списком для создания шаблонов с фильтрами </summary>
        public GridLength TemplateBlockColumnWidth => IsTemplateBlockVisible
            ? new GridLength(1, GridUnitType.Star)
            : GridLength.Auto;

        /// <summary>
        /// Все цвета из условий раскрасок
        /// </summary>
        public IEnumerable<Color> GetUsedColors()
        {
            // The colours are produced lazily; callers such as ByParameterValuesCondition call
            // ToList so they work on a fixed copy.
            foreach (var condition in Conditions)
            {
                if (condition is StandardCondition standardCondition)
                {
                    yield return standardCondition.Color;
                }
                else if (condition is ByParameterValuesCondition byParameterValuesCondition)
                {
                    foreach (var parameterColor in byParameterValuesCondition.ParameterColors)
                    {
                        // Only the shown face colours of parameter entries are included, not their
                        // edge colours.
                        yield return parameterColor.Color;
                    }
                }
            }
        }

        #region Insterface

        /// <summary>
        /// Create deep copy of object
        /// </summary>
        /// <returns></returns>
        public Configuration Clone()
        {
            // The conditions are passed to the constructor of a new collection, which raises no
            // CollectionChanged events, so the loop below has to set the parent links.
            var cfg = new Configuration
            {
                Id = Id,
                Name = Name,
                Description = Description,
                Conditions = new ObservableCollection<BaseCondition>(CloneConditions()),
                TemplateMode = TemplateMode,
                WorkMode = WorkMode,
                ChangeViewDisplayStyle = ChangeViewDisplayStyle,
                IsOverwriteExistingFilters = IsOverwriteExistingFilters,
                SelectionMode = SelectionMode
            };

            // Without this link, the random-colour command on a cloned condition would have no
            // parent configuration to read used colours from.
            foreach (var byParameterValuesCondition in cfg.Conditions.OfType<ByParameterValuesCondition>())
            {
                byParameterValuesCondition.ParentConfiguration = cfg;
            }

            return cfg;
        }

        #endregion

        #region Private

        private IEnumerable<BaseCondition> CloneConditions()
        {
            foreach (var baseCondition in Conditions)
            {
                // Only StandardCondition and ByParameterValuesCondition are copied; conditions of
                // any other type are left out of the clone.
                if (baseCondition is StandardCondition standardCondition)
                    yield return standardCondition.Clone();
                else if (baseCondition is ByParameterValuesCondition byParameterValuesCondition)
                    yield return byParameterValuesCondition.Clone();
            }
        }
        
        private void ConditionsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only added items are linked. Removing an item leaves its ParentConfiguration
                // unchanged.
                foreach (var byParameterValuesCondition in e.NewItems.OfType<ByParameterValuesCondition>())
                {
                    byParameterValuesCondition.ParentConfiguration = this;
                }
            }
        }

        #endregion

        #region fields
        
        private ObservableCollection<BaseCondition> _conditions;
        private WorkMode _workMode;
        private TemplateMode _templateMode;
        /// <summary>
        /// Changing the view display style is switched on by default for a new configuration.
        /// </summary>
        private bool _changeViewDisplayStyle = true;
        private bool _isOverwriteExistingFilters;
        private SelectionMode _selectionMode;

        #endregion
    }
}
