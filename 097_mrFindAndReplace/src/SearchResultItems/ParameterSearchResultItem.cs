/*
 * Search hit on one parameter of a Renga model object. It keeps the parameter and a write-back
 * callback supplied by the search scope. Replace turns the given replacement text into the new
 * value with the base class's GetNewValue and pushes it through that callback.
 */
namespace mrFindAndReplace.SearchResultItems
{
    using System;
    using Renga;

    /// <summary>
    /// Результат поиска параметра
    /// </summary>
    public class ParameterSearchResultItem : SearchResultItem
    {
        private readonly IParameter _parameter;
        
        private readonly Action<IParameter, string> _replaceAction;

        /// <inheritdoc />
        public ParameterSearchResultItem(
            IModelObject modelObject,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            IParameter parameter,
            Action<IParameter, string> replaceAction)
            : base(modelObject, displayName, searchResultValue, searchScopeDisplayName)
        {
            _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
        }

        /// <summary>
        /// Выполняет замену и возвращает новое значение
        /// </summary>
        /// <inheritdoc />
        public override string Replace(string toReplace, SearchSettings searchSettings)
        {
            // Null replacement text is treated as empty; the callback may throw ArgumentException
            // when the new value cannot be converted to the parameter's type.
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _replaceAction(_parameter, newValue);
            return newValue;
        }

        /// <summary>
        /// Проверяет соответствие на тот же объект, но не этот же параметр
        /// </summary>
        /// <inheritdoc />
        public override bool IsOnSameTargetButNotTheSame(SearchResultItem result)
        {
            if (result is not ParameterSearchResultItem parameterSearchResultItem)
                return false;
            // True only for a different instance of the same type pointing at the same object and
            // the same parameter Id, i.e. a second hit on an identical target.
            return ObjectId == parameterSearchResultItem.ObjectId &&
                   _parameter.Id == parameterSearchResultItem._parameter.Id &&
                   !ReferenceEquals(this, parameterSearchResultItem);
        }
    }
}
