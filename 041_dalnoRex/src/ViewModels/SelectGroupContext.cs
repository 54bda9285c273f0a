/*
 * Backs a dialog for choosing a parameter group from a list filtered by a search string. Each
 * change to SearchString toggles every group's IsVisible flag. A selected group that the filter
 * hides is deselected, so a hidden group is not left selected.
 */
namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Models;
using ModPlusAPI.Mvvm;

public class SelectGroupContext : ObservableObject
{
    private ParameterGroupModel _selectedGroup;
    private string _searchString;

    public SelectGroupContext(
        Action<SelectGroupContext> acceptAction,
        Action cancelAction,
        List<ParameterGroupModel> groups,
        string selectedGroup,
        bool isVisibleMessageAboutDescriptionLost)
    {
        AcceptCommand = new RelayCommand(() => acceptAction(this));
        CancelCommand = new RelayCommand(cancelAction);

        Groups = groups;
        // The initial selection is matched by display name and stays null when nothing matches. It
        // is assigned to the field directly, so no change notification is raised during
        // construction.
        _selectedGroup = Groups.FirstOrDefault(g => g.DisplayName == selectedGroup);

        IsVisibleMessageAboutDescriptionLost = isVisibleMessageAboutDescriptionLost;
    }

    public List<ParameterGroupModel> Groups { get; }

    public ParameterGroupModel SelectedGroup
    {
        get => _selectedGroup;
        set
        {
            if (ReferenceEquals(_selectedGroup, value))
                return;
            _selectedGroup = value;
            OnPropertyChanged(nameof(SelectedGroup));
        }
    }

    public string SearchString
    {
        get => _searchString;
        set
        {
            if (_searchString == value)
                return;
            _searchString = value;
            OnPropertyChanged(nameof(SearchString));
            Search();
        }
    }

    public bool IsVisibleMessageAboutDescriptionLost { get; }

    public ICommand AcceptCommand { get; }

    public ICommand CancelCommand { get; }

    private void Search()
    {
        // Case sensitivity is read from the shared settings on each search, so a change to that
        // setting applies at the next edit of the search text.
        var caseSensitive = Interop.CommonSettings.CaseSensetiveSearch;
        // An empty or null search makes every group visible again.
        if (string.IsNullOrEmpty(SearchString))
        {
            foreach (var parameterGroup in Groups)
            {
                parameterGroup.IsVisible = true;
            }
        }
        else
        {
            foreach (var parameterGroup in Groups)
            {
                // Matching looks for the text anywhere in DisplayName. For example, "ext" matches
                // "Text" only when the search ignores case.
                if (caseSensitive)
                    parameterGroup.IsVisible = parameterGroup.DisplayName.IndexOf(SearchString, StringComparison.Ordinal) > -1;
                else
                    parameterGroup.IsVisible = parameterGroup.DisplayName.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1;
            }
        }

        // Clearing goes through the setter so that bound controls are notified.
        if (SelectedGroup is { IsVisible: false })
            SelectedGroup = null;
    }
}
