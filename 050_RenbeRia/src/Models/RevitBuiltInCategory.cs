using System;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace RenbeRia.Models
{
    /// <summary>
    /// Встроенная категория Revit с отображаемым именем
    /// </summary>
    public class RevitBuiltInCategory : ObservableObject, ModPlusAPI.Abstractions.ICloneable<RevitBuiltInCategory>
    {
        private bool _isSelected;
        private BuiltInCategory _sourceBuiltInCategory;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitBuiltInCategory"/> class (the settings serializer makes
        /// it so and then sets <see cref="SourceBuiltInCategory"/>).
        /// </summary>
        public RevitBuiltInCategory()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitBuiltInCategory"/> class.
        /// </summary>
        /// <param name="builtInCategory">Встроенная категория</param>
        public RevitBuiltInCategory(BuiltInCategory builtInCategory)
        {
            SourceBuiltInCategory = builtInCategory;
        }

        /// <summary>
        /// Встроенная категория
        /// </summary>
        public BuiltInCategory SourceBuiltInCategory
        {
            get => _sourceBuiltInCategory;
            set
            {
                _sourceBuiltInCategory = value;
                try
                {
                    DisplayName = LabelUtils.GetLabelFor(value);
                }
                catch (Exception)
                {
                    DisplayName = value.ToString();
                }
            }
        }

        /// <summary>
        /// Отображаемое имя категории (по <see cref="SourceBuiltInCategory"/>; не сохраняется)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DisplayName { get; private set; }

        /// <summary>
        /// Отмечена в списке категорий
        /// </summary>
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

        /// <inheritdoc />
        public RevitBuiltInCategory Clone() => new RevitBuiltInCategory(SourceBuiltInCategory) { IsSelected = IsSelected };

        /// <inheritdoc />
        public override string ToString() => DisplayName;
    }
}
