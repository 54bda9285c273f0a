/*
 * View model for a dialog that picks families grouped by category. It turns the accept and cancel
 * actions into commands and keeps the given category list. It filters families by search text,
 * checks or unchecks visible categories in bulk, and copies a toggled item's check state to the
 * other items of the same kind in a list. The constructor subscribes to every family's
 * PropertyChanged so that SelectedFamiliesCount is raised again; families added to the categories
 * later are not subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using dalnoRex.Models;

namespace dalnoRex.ViewModels;

/// <summary>
/// Viewmodel для выбора семейств из списка
/// </summary>
public class ProjectBrowserSelectFamiliesContext : ObservableObject
{
    /// <summary>
    /// Null or empty means no filter, so every family is visible.
    /// </summary>
    private string? _searchValue;

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// <see cref="ProjectBrowserSelectFamiliesContext"/>
    /// </summary>
    /// <param name="acceptAction">Действие при нажатии на кнопку "Ок"</param>
    /// <param name="cancelAction">Действие при нажатии на кнопку "Отмена"</param>
    /// <param name="categories">Все категории семейств</param>
    public ProjectBrowserSelectFamiliesContext(
        Action acceptAction,
        Action cancelAction,
        List<ProjectBrowserCategory> categories)
    {
        // The actions are only invoked by the commands; this view model never calls them itself.
        AcceptCommand = new RelayCommand(acceptAction.Invoke);

        CancelCommand = new RelayCommand(cancelAction.Invoke);

        Categories = categories;

        foreach (var projectBrowserCategory in categories)
        {
            foreach (var projectBrowserFamily in projectBrowserCategory.Families)
            {
                // Any property change of a family raises the count again, including IsVisible
                // changes caused by Search.
                projectBrowserFamily.PropertyChanged += (_, _) => OnPropertyChanged(nameof(SelectedFamiliesCount));
            }
        }
    }

    public List<ProjectBrowserCategory> Categories { get; }

    public ICommand CheckAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        // Only categories whose IsVisible is true are changed.
        foreach (var projectBrowserCategory in Categories.Where(c => c.IsVisible))
        {
            projectBrowserCategory.IsChecked = true;
        }
    }));

    public ICommand UncheckAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        foreach (var projectBrowserCategory in Categories.Where(c => c.IsVisible))
        {
            projectBrowserCategory.IsChecked = false;
        }
    }));

    public ICommand AcceptCommand { get; }

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Values[0] is the toggled item and Values[1] is a list of items. If a toggled family is in
    /// the list, every other family in it takes its IsChecked value, and categories are handled the
    /// same way. For example, checking one of three listed families checks the other two. An item
    /// missing from the list changes nothing.
    /// </summary>
    public ICommand TreeItemCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(objects =>
    {
        if (objects.Values[0] is ProjectBrowserFamily family)
        {
            var allCategories = ((IList<object>)objects.Values[1]).OfType<ProjectBrowserFamily>().ToList();
            if (allCategories.Contains(family))
            {
                foreach (var siblingCategory in allCategories.Where(i => !ReferenceEquals(i, family)))
                {
                    siblingCategory.IsChecked = family.IsChecked;
                }
            }
        }
        else if (objects.Values[0] is ProjectBrowserCategory category)
        {
            var allCategories = ((IList<object>)objects.Values[1]).OfType<ProjectBrowserCategory>().ToList();
            if (allCategories.Contains(category))
            {
                foreach (var siblingCategory in allCategories.Where(i => !ReferenceEquals(i, category)))
                {
                    siblingCategory.IsChecked = category.IsChecked;
                }
            }
        }
    });

    /// <summary>
    /// Строка поиска
    /// </summary>
    public string? SearchValue
    {
        get => _searchValue;
        set
        {
            // Search runs only when the text actually changes.
            if (_searchValue == value)
                return;
            _searchValue = value;
            OnPropertyChanged();
            Search();
        }
    }

    /// <summary>
    /// Количество выбранных семейств
    /// </summary>
    public int SelectedFamiliesCount => Categories
        .SelectMany(c => c.Families.Where(f => f.IsChecked)
            .Select(f => f))
        .Count();

    /// <summary>
    /// Only IsVisible is set on families; categories are never hidden directly here.
    /// </summary>
    private void Search()
    {
        // Clearing the search makes every family visible again but leaves each category's
        // IsExpanded as it was.
        if (string.IsNullOrEmpty(SearchValue))
        {
            foreach (var category in Categories)
            {
                foreach (var family in category.Families)
                {
                    family.IsVisible = true;
                }
            }
        }
        else
        {
            foreach (var category in Categories)
            {
                foreach (var family in category.Families)
                {
                    // Case-insensitive substring match: "wall" matches "Basic Wall". Name is
                    // assumed to be non-null.
                    family.IsVisible = family.Name!.IndexOf(SearchValue!, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }

            // Runs after family visibility is set, so each category's IsExpanded follows its
            // IsVisible as it stands after the filter.
            foreach (var category in Categories)
            {
                category.IsExpanded = category.IsVisible;
            }
        }
    }
}
