/*
 * Builds the preview of how elements are grouped for matching under one strategy, rule and match
 * key. Each refresh asks the match service for fresh data, fills the groups and a text summary, or
 * records the exception message, and then notifies the view. The linked-files flag starts from the
 * configuration and can be changed in the window, which triggers a new collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ModPlusAPI.Mvvm;
using belviRex.Models;
using belviRex.Services;

namespace belviRex.View
{
    /// <summary>
    /// Контекст окна предварительного просмотра группировки связок
    /// </summary>
    public class MatchPreviewContext : ObservableObject
    {
        private readonly Strategy _strategy;
        private readonly Rule _rule;
        private readonly MatchKey _matchKey;
        /// <summary>
        /// Starts from the configuration setting and is then owned by this window.
        /// </summary>
        private bool _isCollectFromLinks;

        public MatchPreviewContext(Strategy strategy, Rule rule, MatchKey matchKey)
        {
            _strategy = strategy;
            _rule = rule;
            _matchKey = matchKey;
            _isCollectFromLinks = MatchService.IsCollectFromLinksByConfiguration();
            // Runs in the constructor so the bound properties already hold data when the window
            // opens.
            Refresh();
        }

        /// <summary>
        /// Флаг поиска элементов в связанных файлах. Доступен для редактирования в окне
        /// </summary>
        public bool IsCollectFromLinks
        {
            get => _isCollectFromLinks;
            set
            {
                // Setting the same value again does not collect the data a second time.
                if (_isCollectFromLinks == value)
                    return;
                _isCollectFromLinks = value;
                OnPropertyChanged();
                Refresh();
            }
        }

        public ObservableCollection<MatchGroupInfo> Groups { get; private set; }
        
        public string Summary { get; private set; }
        
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Empty and failed results are kept apart, so the view can show different messages for
        /// them.
        /// </summary>
        public bool IsEmptyResult => Groups.Count == 0 && string.IsNullOrEmpty(ErrorMessage);

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        private void Refresh()
        {
            try
            {
                var data = MatchService.Collect(_strategy, _rule, _matchKey, _isCollectFromLinks);
                Groups = new ObservableCollection<MatchGroupInfo>(data.Groups);
                Summary = BuildSummary(data);
                ErrorMessage = null;
            }
            catch (Exception ex)
            {
                // On failure the groups are replaced with an empty list, not left null, so
                // IsEmptyResult can still read Count.
                Groups = new ObservableCollection<MatchGroupInfo>();
                Summary = null;
                ErrorMessage = ex.Message;
            }

            // These properties have private setters that do not notify, and the two flags are
            // derived from them, so all five are raised here after every refresh.
            OnPropertyChanged(nameof(Groups));
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(ErrorMessage));
            OnPropertyChanged(nameof(IsEmptyResult));
            OnPropertyChanged(nameof(HasError));
        }

        private static string BuildSummary(MatchPreviewData data)
        {
            // The first line gives the number of groups without errors, the number of matched
            // groups, and the source and target totals.
            var parts = new System.Collections.Generic.List<string>
            {
                string.Format(
                    ModPlusAPI.Language.GetItem("t203"),
                    data.Groups.Count(g => !g.HasError),
                    data.Groups.Count(g => g.IsMatched),
                    data.SourceTotal,
                    data.TargetTotal)
            };

            // The second line is added only when some source or target elements have no value, for
            // example 3 source and 0 target.
            if (data.SourceWithoutValue > 0 || data.TargetWithoutValue > 0)
            {
                parts.Add(string.Format(
                    ModPlusAPI.Language.GetItem("t204"),
                    data.SourceWithoutValue,
                    data.TargetWithoutValue));
            }

            return string.Join(Environment.NewLine, parts);
        }
    }
}
