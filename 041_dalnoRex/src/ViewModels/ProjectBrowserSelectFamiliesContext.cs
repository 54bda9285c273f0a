/*
 * Backs a dialog where the user ticks families grouped by category. The caller's accept and cancel
 * actions become commands, and a subscription to each family's PropertyChanged keeps
 * SelectedFamiliesCount up to date. Typing in the search box hides families whose name does not
 * contain the text and expands the categories that stay visible. The check-all and uncheck-all
 * commands act only on visible categories, and the tree command copies one item's check state to
 * the other selected items of the same kind.
 */
namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using Models;

/// <summary>
/// Контекст окна выбора семейств из дерева обозревателя проекта
/// </summary>
public class ProjectBrowserSelectFamiliesContext : ObservableObject
{
    private string _searchValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectBrowserSelectFamiliesContext"/> class.
    /// </summary>
    /// <param name="acceptAction">Действие при подтверждении выбора</param>
    /// <param name="cancelAction">Действие при отмене выбора</param>
    /// <param name="categories">Категории семейств</param>
    public ProjectBrowserSelectFamiliesContext(
        Action acceptAction,
        Action cancelAction,
        List<ProjectBrowserCategory> categories)
    {
        // The caller's actions are wrapped directly, so what accepting or cancelling does, such as
        // closing the dialog, is entirely up to the caller.
        AcceptCommand = new RelayCommand(acceptAction.Invoke);
        CancelCommand = new RelayCommand(cancelAction.Invoke);
        // The caller's list is kept as is, not copied.
        Categories = categories;

        foreach (var projectBrowserCategory in categories)
        {
            foreach (var family in projectBrowserCategory.Families)
            {
                // Every property change of a family raises the count, including IsVisible changes
                // during a search; the count is then recomputed when the view reads it.
                family.PropertyChanged += (_, _) => OnPropertyChanged(nameof(SelectedFamiliesCount));
            }
        }
    }

    /// <summary>
    /// Категории (скорее типы семейств)
    /// </summary>
    public List<ProjectBrowserCategory> Categories { get; }

    /// <summary>
    /// Команда для отметки всех видимых категорий и семейств
    /// </summary>
    public ICommand CheckAllCommand =>
        new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                // Categories whose IsVisible is false keep their current check state.
                foreach (var projectBrowserCategory in Categories.Where(c => c.IsVisible))
                {
                    projectBrowserCategory.IsChecked = true;
                }
            }));

    /// <summary>
    /// Команда для снятия отметки всех видимых категорий и семейств
    /// </summary>
    public ICommand UncheckAllCommand =>
        new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                // Mirrors the check-all command: only visible categories are set, here to false.
                foreach (var projectBrowserCategory in Categories.Where(c => c.IsVisible))
                {
                    projectBrowserCategory.IsChecked = false;
                }
            }));

    /// <summary>
    /// Команда подтверждения
    /// </summary>
    public ICommand AcceptCommand { get; }

    /// <summary>
    /// Команда отмены
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Команда изменения состояния по дереву
    /// </summary>
    public ICommand TreeItemCheckStatusChangedCommand =>
        new RelayCommand<MultiBindingValues>(objects =>
        {
            // The first bound value is the item whose box was toggled, and the second is cast to
            // IList<object> as the list of selected tree items. If the toggled item is among them,
            // every other selected item of the same type gets its state; for example, ticking one
            // of three selected families ticks the other two. Selected items of the other type are
            // left alone.
            if (objects.Values[0] is ProjectBrowserFamily family)
            {
                var families = ((IList<object>)objects.Values[1])
                    .OfType<ProjectBrowserFamily>()
                    .ToList();
                if (families.Contains(family))
                {
                    // This reference comparison skips the toggled item itself, since it already
                    // holds the new state.
                    foreach (var projectBrowserFamily in from i in families where i != family select i)
                    {
                        projectBrowserFamily.IsChecked = family.IsChecked;
                    }
                }
            }
            else if (objects.Values[0] is ProjectBrowserCategory category)
            {
                // Same as the family branch, but filtered to categories.
                var categories = ((IList<object>)objects.Values[1])
                    .OfType<ProjectBrowserCategory>()
                    .ToList();
                if (categories.Contains(category))
                {
                    foreach (var projectBrowserCategory in from i in categories where i != category select i)
                    {
                        projectBrowserCategory.IsChecked = category.IsChecked;
                    }
                }
            }
        });

    /// <summary>
    /// Искомое в названии семейства
    /// </summary>
    public string SearchValue
    {
        get => _searchValue;
        set
        {
            // Without this guard, setting the same text would re-run the search.
            if (_searchValue == value)
                return;
            _searchValue = value;
            OnPropertyChanged();
            // The search runs on every change of the text, right after the change is raised.
            Search();
        }
    }

    /// <summary>
    /// Число выбранных семейств
    /// </summary>
    public int SelectedFamiliesCount =>
        Categories.SelectMany(c => c.Families.Where(f => f.IsChecked)
            .Select(f => f)).Count();

    /// <summary>
    /// A null or empty search shows every family and leaves category expansion as it was. Any other
    /// text keeps only families whose name contains it, ignoring case, and then expands the visible
    /// categories and collapses the rest.
    /// </summary>
    private void Search()
    {
        if (string.IsNullOrEmpty(SearchValue))
        {
            // отобразить все найденные ранее
            foreach (var projectBrowserCategory in Categories)
            {
                foreach (var projectBrowserFamily in projectBrowserCategory.Families)
                {
                    projectBrowserFamily.IsVisible = true;
                }
            }
        }
        else
        {
            foreach (var projectBrowserCategory in Categories)
            {
                foreach (var projectBrowserFamily in projectBrowserCategory.Families)
                {
                    // This is an ordinal, case-insensitive substring match; for example, "door"
                    // matches "Single-Door" but not "Window".
                    projectBrowserFamily.IsVisible = projectBrowserFamily.Name
                        .IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }

            // развернуть все категории - искомое
            foreach (var projectBrowserCategory in Categories)
            {
                // Category visibility is read only after all families have been updated, so each
                // category's expansion reflects the new filter.
                projectBrowserCategory.IsExpanded = projectBrowserCategory.IsVisible;
            }
        }
    }
}
