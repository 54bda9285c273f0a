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

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitBuiltInCategory"/> class.
        /// </summary>
        /// <param name="builtInCategory">Встроенная категория</param>
        public RevitBuiltInCategory(BuiltInCategory builtInCategory)
        {
            SourceBuiltInCategory = builtInCategory;
            try
            {
                DisplayName = LabelUtils.GetLabelFor(builtInCategory);
            }
            catch (Exception)
            {
                DisplayName = builtInCategory.ToString();
            }
        }

        /// <summary>
        /// Встроенная категория
        /// </summary>
        public BuiltInCategory SourceBuiltInCategory { get; }

        /// <summary>
        /// Отображаемое имя категории
        /// </summary>
        public string DisplayName { get; }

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
