using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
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
        /// Встроенная категория (то же, что <see cref="SourceBuiltInCategory"/>)
        /// </summary>
        public BuiltInCategory BuiltInCategory => SourceBuiltInCategory;

        /// <summary>
        /// Имя встроенной категории в перечислении (для сохранения)
        /// </summary>
        public string BuiltInCategoryName => SourceBuiltInCategory.ToString();

        /// <summary>
        /// К категории можно привязать параметр (по категории активного документа)
        /// </summary>
        public bool AllowsBoundParameters =>
            ModPlus.GetCurrentDocument()?.Settings.Categories.get_Item(SourceBuiltInCategory)?.AllowsBoundParameters == true;

        /// <summary>
        /// Отображаемое имя категории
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

        /// <summary>
        /// Эта категория и ее встроенные подкатегории в активном документе
        /// </summary>
        public IEnumerable<RevitBuiltInCategory> GetMeAndSubCategories()
        {
            yield return this;
            var category = ModPlus.GetCurrentDocument()?.Settings.Categories.get_Item(SourceBuiltInCategory);
            if (category == null)
                yield break;
            foreach (var subCategory in category.SubCategories.OfType<Category>()
                         .Select(c => c.Id.ToBuiltInCategory())
                         .Where(c => c != BuiltInCategory.INVALID))
            {
                yield return new RevitBuiltInCategory(subCategory);
            }
        }

        /// <inheritdoc />
        public RevitBuiltInCategory Clone() => new RevitBuiltInCategory(SourceBuiltInCategory) { IsSelected = IsSelected };

        /// <inheritdoc />
        public override string ToString() => DisplayName;
    }
}
