/*
 * Search hit on one property of a Renga model object. It stores the property and a write-back
 * callback from the search scope. Replace derives the new value via the base class's GetNewValue
 * and applies it through that callback.
 */
namespace mrFindAndReplace.SearchResultItems
{
    using System;
    using Renga;

    /// <summary>
    /// Результат поиска свойства
    /// </summary>
    public class PropertySearchResultItem : SearchResultItem
    {
        private readonly IProperty _property;
        
        private readonly Action<IProperty, string> _replaceAction;

        /// <inheritdoc />
        public PropertySearchResultItem(
            IModelObject modelObject,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            IProperty property,
            Action<IProperty, string> replaceAction)
            : base(modelObject, displayName, searchResultValue, searchScopeDisplayName)
        {
            _property = property ?? throw new ArgumentNullException(nameof(property));
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
        }

        /// <summary>
        /// Выполняет замену и возвращает новое значение
        /// </summary>
        /// <inheritdoc />
        public override string Replace(string toReplace, SearchSettings searchSettings)
        {
            // A null replacement becomes empty text; the callback throws ArgumentException when
            // the property's type rejects the value, e.g. non-numeric text for a length.
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _replaceAction(_property, newValue);
            return newValue;
        }

        /// <summary>
        /// Проверяет соответствие на тот же объект, но не это же свойство
        /// </summary>
        /// <inheritdoc />
        public override bool IsOnSameTargetButNotTheSame(SearchResultItem result)
        {
            if (result is not PropertySearchResultItem propertySearchResultItem)
                return false;
            // Matches only another PropertySearchResultItem instance with the same object Id and
            // property Id, so two hits on one property are recognised while an item is never
            // matched with itself.
            return ObjectId == propertySearchResultItem.ObjectId &&
                   _property.Id == propertySearchResultItem._property.Id &&
                   !ReferenceEquals(this, propertySearchResultItem);
        }
    }
}
