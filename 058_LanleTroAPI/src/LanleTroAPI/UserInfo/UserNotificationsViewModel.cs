/*
 * Builds the news notification choices: an "all" entry with scope id -1, then ten numbered scopes,
 * each checked when its id is among the saved ids in Variables. One PropertyChanged handler keeps
 * "all" and the individual scopes exclusive and writes the checked ids back after every change.
 * The close command writes them once more.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace ModPlusAPI.UserInfo
{
    internal class UserNotificationsViewModel : ObservableObject
    {
        private const string LangItem = "LanleTroAPI";

        public UserNotificationsViewModel()
        {
            NewsItemNotificationStates = GetItemNotificationStates();
        }

        public List<NewsItemNotificationState> NewsItemNotificationStates { get; }

        public ICommand OnClosedCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                Variables.NewsItemNotificationStateIds = NewsItemNotificationStates
                    .Where(i => i.IsChecked)
                    .Select(i => i.ScopeId).ToList();
            }));

        private List<NewsItemNotificationState> GetItemNotificationStates()
        {
            var savedIds = Variables.NewsItemNotificationStateIds;
            // The array order is the display order, so scope 8 comes last. Each id also forms its
            // language keys, e.g. 3 gives "nn3" and "nnd3".
            int[] ids = { 1, 2, 3, 4, 5, 6, 7, 9, 10, 8 };

            var result = new List<NewsItemNotificationState>
            {
                new NewsItemNotificationState(-1, GetLangItem("nnAll"), GetLangItem("nndAll"), savedIds.Contains(-1))
            };

            result.AddRange(ids.Select(id => new NewsItemNotificationState(
                id,
                GetLangItem($"nn{id}"),
                GetLangItem($"nnd{id}"),
                savedIds.Contains(id))));

            // The handler reads NewsItemNotificationStates, which is assigned only after this
            // method returns, so it depends on changes arriving after construction.
            foreach (var newsItemNotificationState in result)
            {
                newsItemNotificationState.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
            }

            return result;
        }

        private void NewsItemNotificationStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is NewsItemNotificationState itemNotificationState)
            {
                if (itemNotificationState.ScopeId == -1)
                {
                    if (itemNotificationState.IsChecked)
                    {
                        foreach (var state in NewsItemNotificationStates.Where(i => i.ScopeId != -1))
                        {
                            // Detaching the handler while clearing each scope keeps these changes
                            // from re-entering it and re-checking the "all" entry for every
                            // cleared scope.
                            state.PropertyChanged -= NewsItemNotificationStateOnPropertyChanged;
                            state.IsChecked = false;
                            state.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
                        }
                    }
                    else
                    {
                        // Unchecking "all" checks scope 1, so the list does not end with nothing
                        // checked.
                        NewsItemNotificationStates.First(i => i.ScopeId == 1).IsChecked = true;
                    }
                }
                else
                {
                    var allState = NewsItemNotificationStates.First(i => i.ScopeId == -1);
                    if (itemNotificationState.IsChecked)
                    {
                        allState.PropertyChanged -= NewsItemNotificationStateOnPropertyChanged;
                        allState.IsChecked = false;
                        allState.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
                    }
                    else
                    {
                        // Unchecking the last individual scope checks "all" again. For example,
                        // with only scope 5 checked, clearing it leaves none checked, so "all"
                        // becomes true.
                        if (NewsItemNotificationStates.Where(i => i.ScopeId != -1).All(i => !i.IsChecked))
                        {
                            allState.PropertyChanged -= NewsItemNotificationStateOnPropertyChanged;
                            allState.IsChecked = true;
                            allState.PropertyChanged += NewsItemNotificationStateOnPropertyChanged;
                        }
                    }
                }

                // Saving here means the stored ids follow every change, not only the close
                // command.
                Variables.NewsItemNotificationStateIds = NewsItemNotificationStates
                    .Where(i => i.IsChecked)
                    .Select(i => i.ScopeId).ToList();
            }
        }

        private string GetLangItem(string key)
        {
            return Language.GetItem(LangItem, key);
        }
    }
}
