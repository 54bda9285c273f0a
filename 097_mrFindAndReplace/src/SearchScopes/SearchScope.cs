namespace mrFindAndReplace.SearchScopes
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ModPlus.Helpers;
    using ModPlusAPI.Mvvm;
    using Renga;
    using SearchAndReplaceCore;
    using SearchAndReplaceCore.ReplacementStrategies;
    using SearchResultItems;

    /// <summary>
    /// Область поиска
    /// </summary>
    public abstract class SearchScope : ObservableObject
    {
        /// <summary>
        /// Provide search result items
        /// </summary>
        /// <param name="application">Current Renga application</param>
        /// <param name="searchSettings">Search settings</param>
        /// <returns></returns>
        public abstract IEnumerable<SearchResultItem> Search(IApplication application, SearchSettings searchSettings);

        /// <summary>
        /// Получает все объекты
        /// </summary>
        protected static List<IModelObject> GetAllObjects(IApplication application, SearchSettings searchSettings)
        {
            var project = application.Project;
            var modelObjectCollection = project.Model.GetObjects();

            // Only the current selection is searched when that option is on; otherwise every model
            // object's id is used.
            var array = searchSettings.SearchInSelectedElements
                ? application.Selection.GetSelectedObjects()
                : application.GetModelObjects().Select(o => o.Id).ToArray();

            var result = new List<IModelObject>();
            foreach (int id in array)
            {
                // The result can be null for an unresolved id; the null is kept in the list and
                // rejected downstream.
                var modelObject = modelObjectCollection.TryGetModelObject(id, project);
                result.Add(modelObject);
            }

            return result;
        }

        /// <summary>
        /// Проверяет соответствует ли текст критериям поиска и возвращает текст с заменами при удовлетворении условий
        /// перебирая все критерии поиска и замены
        /// </summary>
        protected static string IsMatchSearchCriteria(string value, BaseSearchSettings searchSettings)
        {
            // The overload for callers that only need the replaced text and not the match list.
            return IsMatchSearchCriteria(value, searchSettings, out _);
        }

        /// <summary>
        /// Проверяет соответствует ли текст критериям поиска и возвращает текст с заменами при удовлетворении условий
        /// перебирая все критерии поиска и замены
        /// </summary>
        protected static string IsMatchSearchCriteria(
            string value, 
            BaseSearchSettings searchSettings, 
            out List<Match> matches)
        {
            // A new strategy is chosen on every call from the settings' comparison mode.
            IFindAndReplacementStrategy strategy = FindAndReplacementStrategyFactory.CreateStrategy(searchSettings);
            return strategy.IsMatch(value, searchSettings, out matches);
        }
    }
}
