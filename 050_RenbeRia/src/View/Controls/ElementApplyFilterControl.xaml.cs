/*
 * Code-behind for a WPF user control that edits an ElementApplyFilter taken from its DataContext:
 * the filter's category list and its list of equality parameter conditions. Changes to Orientation
 * or Scope run ChangePositionAndVisibility, which rebuilds the rows and columns of Grid, places
 * Categories, AndOr, AndOrReadOnly and Parameters in them, and sets which of these is visible. The
 * categories button opens an in-window metro dialog, and the parameters button opens a modal
 * window. Each merges the user's result back into the filter's existing collection rather than
 * replacing it outright. The Include and Exclude flags are only read when the parameters window
 * opens, and are passed on to the view model or to the parameter search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using RenbeRia.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace RenbeRia.View.Controls;

/// <summary>
/// Interaction logic for ElementApplyFilterControl.xaml
/// </summary>
public partial class ElementApplyFilterControl
{
    #region Dependency properties

    /// <summary>
    /// Horizontal is the default. ChangePositionAndVisibility runs only on a change, so the markup
    /// gives the Grid the layout it computes for the defaults (Horizontal, CategoriesAndParameters,
    /// IsEnabledAndOrSelection true) until Orientation or Scope is set to another value.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(
            nameof(Orientation),
            typeof(ElementApplyFilterControlOrientation),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(ElementApplyFilterControlOrientation.Horizontal, Orientation_PropertyChangedCallback));

    /// <summary>
    /// Like Orientation, a change to this value rebuilds the grid layout and the visibility of the
    /// category and parameter parts; with the default, CategoriesAndParameters, both parts and one
    /// of the two AndOr elements are shown.
    /// </summary>
    public static readonly DependencyProperty ScopeProperty =
        DependencyProperty.Register(
            nameof(Scope),
            typeof(ElementApplyFilterControlScope),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(ElementApplyFilterControlScope.CategoriesAndParameters, Scope_PropertyChangedCallback));

    public static readonly DependencyProperty IsFloatingHintProperty =
        DependencyProperty.Register(
            nameof(IsFloatingHint),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    /// <summary>
    /// Only a change of value runs the callback, so with the default true the callback has not run
    /// and the two text blocks keep the wrapping they start with.
    /// </summary>
    public static readonly DependencyProperty IsWrappingTextProperty =
        DependencyProperty.Register(
            nameof(IsWrappingText),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true, IsWrappingText_PropertyChangedCallback));

    /// <summary>
    /// Read only inside ChangePositionAndVisibility, which runs when Orientation or Scope changes.
    /// Setting this on its own registers no callback, so the AndOr and AndOrReadOnly visibility
    /// follows it the next time that method runs.
    /// </summary>
    public static readonly DependencyProperty IsEnabledAndOrSelectionProperty =
        DependencyProperty.Register(
            nameof(IsEnabledAndOrSelection),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(
            nameof(IsReadOnly),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(false));

    /// <summary>
    /// First of ten Include flags, all defaulting to true. BtParameters_OnClick reads each one at
    /// click time and passes them positionally, in this declaration order, to the
    /// EqualityParametersEditViewModel constructor.
    /// </summary>
    public static readonly DependencyProperty IncludeIdAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeIdAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeZAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeZAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeParentGroupAndAssemblyAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeParentGroupAndAssemblyAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeCurtainWallAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeCurtainWallAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeNestedFamilyAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeNestedFamilyAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeParentFamilyAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeParentFamilyAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeAreaSchemeAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeAreaSchemeAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeInMEPSystemAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeInMEPSystemAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeInRebarSystemAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeInRebarSystemAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    public static readonly DependencyProperty IncludeDocumentTitleAsParameterProperty =
        DependencyProperty.Register(
            nameof(IncludeDocumentTitleAsParameter),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(true));

    /// <summary>
    /// First of four Exclude flags, all defaulting to false. They reach only
    /// GetParameterNamesByCategories, so they have no effect when the filter supplies a non-empty
    /// ParameterNamesByCategoriesOverride.
    /// </summary>
    public static readonly DependencyProperty ExcludeIntegerStorageTypeParametersProperty =
        DependencyProperty.Register(
            nameof(ExcludeIntegerStorageTypeParameters),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ExcludeDoubleStorageTypeParametersProperty =
        DependencyProperty.Register(
            nameof(ExcludeDoubleStorageTypeParameters),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ExcludeStringStorageTypeParametersProperty =
        DependencyProperty.Register(
            nameof(ExcludeStringStorageTypeParameters),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ExcludeElementIdStorageTypeParametersProperty =
        DependencyProperty.Register(
            nameof(ExcludeElementIdStorageTypeParameters),
            typeof(bool),
            typeof(ElementApplyFilterControl),
            new PropertyMetadata(false));

    #endregion

    public ElementApplyFilterControl()
    {
        // Loads the markup first, so the resource dictionary it fills exists before the style and
        // language providers below are attached to it.
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        // A second language provider on the same dictionary, for the "LangCommon" section, in
        // addition to the default one attached on the line above.
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources,"LangCommon");
    }

    public ElementApplyFilterControlOrientation Orientation
    {
        get => (ElementApplyFilterControlOrientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public ElementApplyFilterControlScope Scope
    {
        get => (ElementApplyFilterControlScope)GetValue(ScopeProperty);
        set => SetValue(ScopeProperty, value);
    }

    public bool IsFloatingHint
    {
        get => (bool)GetValue(IsFloatingHintProperty);
        set => SetValue(IsFloatingHintProperty, value);
    }

    public bool IsWrappingText
    {
        get => (bool)GetValue(IsWrappingTextProperty);
        set => SetValue(IsWrappingTextProperty, value);
    }

    public bool IsEnabledAndOrSelection
    {
        get => (bool)GetValue(IsEnabledAndOrSelectionProperty);
        set => SetValue(IsEnabledAndOrSelectionProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public bool IncludeIdAsParameter
    {
        get => (bool)GetValue(IncludeIdAsParameterProperty);
        set => SetValue(IncludeIdAsParameterProperty, value);
    }

    public bool IncludeZAsParameter
    {
        get => (bool)GetValue(IncludeZAsParameterProperty);
        set => SetValue(IncludeZAsParameterProperty, value);
    }

    public bool IncludeParentGroupAndAssemblyAsParameter
    {
        get => (bool)GetValue(IncludeParentGroupAndAssemblyAsParameterProperty);
        set => SetValue(IncludeParentGroupAndAssemblyAsParameterProperty, value);
    }

    public bool IncludeCurtainWallAsParameter
    {
        get => (bool)GetValue(IncludeCurtainWallAsParameterProperty);
        set => SetValue(IncludeCurtainWallAsParameterProperty, value);
    }

    public bool IncludeNestedFamilyAsParameter
    {
        get => (bool)GetValue(IncludeNestedFamilyAsParameterProperty);
        set => SetValue(IncludeNestedFamilyAsParameterProperty, value);
    }

    public bool IncludeParentFamilyAsParameter
    {
        get => (bool)GetValue(IncludeParentFamilyAsParameterProperty);
        set => SetValue(IncludeParentFamilyAsParameterProperty, value);
    }

    public bool IncludeAreaSchemeAsParameter
    {
        get => (bool)GetValue(IncludeAreaSchemeAsParameterProperty);
        set => SetValue(IncludeAreaSchemeAsParameterProperty, value);
    }

    public bool IncludeInMEPSystemAsParameter
    {
        get => (bool)GetValue(IncludeInMEPSystemAsParameterProperty);
        set => SetValue(IncludeInMEPSystemAsParameterProperty, value);
    }

    public bool IncludeInRebarSystemAsParameter
    {
        get => (bool)GetValue(IncludeInRebarSystemAsParameterProperty);
        set => SetValue(IncludeInRebarSystemAsParameterProperty, value);
    }

    public bool IncludeDocumentTitleAsParameter
    {
        get => (bool)GetValue(IncludeDocumentTitleAsParameterProperty);
        set => SetValue(IncludeDocumentTitleAsParameterProperty, value);
    }

    public bool ExcludeIntegerStorageTypeParameters
    {
        get => (bool)GetValue(ExcludeIntegerStorageTypeParametersProperty);
        set => SetValue(ExcludeIntegerStorageTypeParametersProperty, value);
    }

    public bool ExcludeDoubleStorageTypeParameters
    {
        get => (bool)GetValue(ExcludeDoubleStorageTypeParametersProperty);
        set => SetValue(ExcludeDoubleStorageTypeParametersProperty, value);
    }

    public bool ExcludeStringStorageTypeParameters
    {
        get => (bool)GetValue(ExcludeStringStorageTypeParametersProperty);
        set => SetValue(ExcludeStringStorageTypeParametersProperty, value);
    }

    public bool ExcludeElementIdStorageTypeParameters
    {
        get => (bool)GetValue(ExcludeElementIdStorageTypeParametersProperty);
        set => SetValue(ExcludeElementIdStorageTypeParametersProperty, value);
    }

    /// <summary>
    /// Shared by Orientation and Scope; the type check guards against the callback being invoked
    /// for some other DependencyObject.
    /// </summary>
    private static void Orientation_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ElementApplyFilterControl control)
            ChangePositionAndVisibility(control);
    }

    private static void Scope_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ElementApplyFilterControl control)
            ChangePositionAndVisibility(control);
    }

    /// <summary>
    /// Rebuilds the grid from scratch on each call: it clears rows and columns, adds fresh
    /// definitions, then sets attached Row and Column values. It ends by setting visibility, which
    /// depends only on Scope and IsEnabledAndOrSelection.
    /// </summary>
    private static void ChangePositionAndVisibility(ElementApplyFilterControl c)
    {
        if (c.Orientation == ElementApplyFilterControlOrientation.Horizontal)
        {
            // Horizontal always uses a single Auto-height row; only the column set depends on
            // Scope.
            c.Grid.RowDefinitions.Clear();
            c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            c.Grid.ColumnDefinitions.Clear();
            if (c.Scope == ElementApplyFilterControlScope.CategoriesAndParameters)
            {
                // Example: Horizontal with CategoriesAndParameters gives columns Star, Auto and
                // Star. Categories takes column 0, the AndOr pair takes the narrow column 1, and
                // Parameters takes column 2, so the two lists share the width equally around the
                // connector.
                c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Grid.SetColumn(c.Categories, 0);
                Grid.SetRow(c.Categories, 0);

                Grid.SetColumn(c.AndOr, 1);
                Grid.SetRow(c.AndOr, 0);

                // AndOr and AndOrReadOnly share the same cell. The visibility block below keeps at
                // most one of them visible, so they never overlap.
                Grid.SetColumn(c.AndOrReadOnly, 1);
                Grid.SetRow(c.AndOrReadOnly, 0);

                Grid.SetColumn(c.Parameters, 2);
                Grid.SetRow(c.Parameters, 0);
            }
            else
            {
                // With a single scope, all four elements go into cell (0,0). This works because
                // the visibility block leaves only Categories or only Parameters visible and
                // collapses both AndOr elements.
                c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Grid.SetColumn(c.Categories, 0);
                Grid.SetRow(c.Categories, 0);

                Grid.SetColumn(c.AndOr, 0);
                Grid.SetRow(c.AndOr, 0);

                Grid.SetColumn(c.AndOrReadOnly, 0);
                Grid.SetRow(c.AndOrReadOnly, 0);

                Grid.SetColumn(c.Parameters, 0);
                Grid.SetRow(c.Parameters, 0);
            }
        }
        else
        {
            c.Grid.RowDefinitions.Clear();
            c.Grid.ColumnDefinitions.Clear();
            // Vertical always uses one Star column, and the elements are stacked by rows instead.
            c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if (c.Scope == ElementApplyFilterControlScope.CategoriesAndParameters)
            {
                // Three Auto rows: Categories in row 0, the AndOr pair in row 1, Parameters in row
                // 2. Each row sizes to its content rather than sharing height.
                c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetColumn(c.Categories, 0);
                Grid.SetRow(c.Categories, 0);

                Grid.SetColumn(c.AndOr, 0);
                Grid.SetRow(c.AndOr, 1);

                Grid.SetColumn(c.AndOrReadOnly, 0);
                Grid.SetRow(c.AndOrReadOnly, 1);

                Grid.SetColumn(c.Parameters, 0);
                Grid.SetRow(c.Parameters, 2);
            }
            else
            {
                c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetColumn(c.Categories, 0);
                Grid.SetRow(c.Categories, 0);

                Grid.SetColumn(c.AndOr, 0);
                Grid.SetRow(c.AndOr, 0);

                Grid.SetColumn(c.AndOrReadOnly, 0);
                Grid.SetRow(c.AndOrReadOnly, 0);

                Grid.SetColumn(c.Parameters, 0);
                Grid.SetRow(c.Parameters, 0);
            }
        }

        // Visibility is set after placement, and any Scope other than CategoriesAndParameters or
        // Categories falls into the final branch, which shows only Parameters.
        if (c.Scope == ElementApplyFilterControlScope.CategoriesAndParameters)
        {
            c.Categories.Visibility = Visibility.Visible;
            c.Parameters.Visibility = Visibility.Visible;
            // With IsEnabledAndOrSelection true the editable AndOr is shown; otherwise
            // AndOrReadOnly is shown in the same cell.
            c.AndOr.Visibility = c.IsEnabledAndOrSelection ? Visibility.Visible : Visibility.Collapsed;
            c.AndOrReadOnly.Visibility = c.IsEnabledAndOrSelection ? Visibility.Collapsed : Visibility.Visible;
        }
        else if (c.Scope == ElementApplyFilterControlScope.Categories)
        {
            c.Categories.Visibility = Visibility.Visible;
            c.Parameters.Visibility = Visibility.Collapsed;
            c.AndOr.Visibility = Visibility.Collapsed;
            c.AndOrReadOnly.Visibility = Visibility.Collapsed;
        }
        else
        {
            c.Categories.Visibility = Visibility.Collapsed;
            c.Parameters.Visibility = Visibility.Visible;
            c.AndOr.Visibility = Visibility.Collapsed;
            c.AndOrReadOnly.Visibility = Visibility.Collapsed;
        }
    }

    private static void IsWrappingText_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ElementApplyFilterControl control)
        {
            // WrapWithOverflow lets long category and parameter summaries break across lines.
            // NoWrap keeps them on one line.
            if (control.IsWrappingText)
            {
                control.TbCategories.TextWrapping = TextWrapping.WrapWithOverflow;
                control.TbParameters.TextWrapping = TextWrapping.WrapWithOverflow;
            }
            else
            {
                control.TbCategories.TextWrapping = TextWrapping.NoWrap;
                control.TbParameters.TextWrapping = TextWrapping.NoWrap;
            }
        }
    }

    private void BtCategories_OnClick(object sender, RoutedEventArgs e)
    {
        SafeExecute.Execute(() =>
        {
            // Both buttons need the DataContext to be an ElementApplyFilter; with any other value
            // the handler throws inside the SafeExecute.Execute delegate before any dialog is
            // created.
            if (DataContext is not ElementApplyFilter filter)
                throw new ArgumentException("DataContext is not ElementApplyFilter");

            // Uses the enclosing window only when it is a ModPlusWindow; otherwise it falls back
            // to the filter's ParentWindow, and the dialog calls receive that window.
            var window = Window.GetWindow(this) as ModPlusWindow ?? filter.ParentWindow;
            var customDialog = new CustomDialog
            {
                Title = ModPlusAPI.Language.GetItem("RevitDlls", "h47")
            };

            // An override list is mapped into RevitBuiltInCategory items. A null override or an
            // empty one both fall through to the factory below, so an empty override never
            // produces an empty picker.
            List<RevitBuiltInCategory>? categories = filter.SourceCategoriesOverride?
                .Select(c => new RevitBuiltInCategory(c))
                .ToList();
            if (categories is null || categories.Count == 0)
            {
                var revitCatFactory = new RevitBuiltInCategoryFactory();
                // ShowHostObjectsCategories chooses between the host-object subset and the full
                // category list from the factory.
                categories = filter.ShowHostObjectsCategories
                    ? revitCatFactory.GetHostObjectsRevitBuiltInCategories()
                    : revitCatFactory.GetRevitBuiltInCategories();
            }

            // The first callback receives the edited model and merges the selection into
            // filter.Categories. The second callback ignores its argument and only hides the
            // dialog, leaving the filter unchanged.
            var categoriesListModel = new CategoriesListEditViewModel(
                model =>
                {
                    DialogManager.HideMetroDialogAsync(window, customDialog);
                    var selectedCategories = model.Categories.Where(c => c.IsSelected).ToList();
                    // Walks backwards so that RemoveAt(i) only shifts items already visited.
                    // Example: Categories [A, B, C] with selection [B, D] removes C at i=2, keeps
                    // B, and removes A at i=0, leaving [B].
                    for (int i = filter.Categories.Count - 1; i >= 0; i--)
                    {
                        var category = filter.Categories[i];
                        // Categories are matched by SourceBuiltInCategory, not by reference. A
                        // kept category therefore stays the instance the filter already held, not
                        // the one from the dialog model.
                        if (selectedCategories.All(c => c.SourceBuiltInCategory != category.SourceBuiltInCategory))
                            filter.Categories.RemoveAt(i);
                    }

                    // Appends only selected categories that are not yet present, in selection
                    // order. Continuing the example, D is added and the result is [B, D]; B keeps
                    // its place ahead of newly added items.
                    foreach (var category in selectedCategories.Where(category =>
                                 filter.Categories.All(c => c.SourceBuiltInCategory != category.SourceBuiltInCategory)))
                    {
                        filter.Categories.Add(category);
                    }
                },
                _ => { DialogManager.HideMetroDialogAsync(window, customDialog); },
                filter.Categories,
                categories)
            {
                // Opens the picker in the mode that is not for binding parameters, with the
                // check-all control enabled.
                IsSelectingCategoriesForBindParameters = false,
                IsEnabledCheckAll = true
            };

            // The list is given filter.Categories as the current set and the category source
            // chosen above as the full set of choices.
            customDialog.Content = new CategoriesListEdit { DataContext = categoriesListModel };

            // The dialog is shown inside the chosen window; the merge happens later, from the
            // callback, not after this line.
            DialogManager.ShowMetroDialogAsync(window, customDialog);
        });
    }

    private void BtParameters_OnClick(object sender, RoutedEventArgs e)
    {
        SafeExecute.Execute(() =>
        {
            if (DataContext is not ElementApplyFilter filter)
                throw new ArgumentException("DataContext is not ElementApplyFilter");

            var window = Window.GetWindow(this) as ModPlusWindow ?? filter.ParentWindow;
            EqualityParametersEditViewModel model;
            // A non-empty ParameterNamesByCategoriesOverride is used as the list of parameter
            // names. Otherwise the names are searched from instances of the filter's categories in
            // the current document, and only in that case do the Exclude flags apply.
            if (filter.ParameterNamesByCategoriesOverride is { Count: > 0 })
            {
                model = new EqualityParametersEditViewModel(filter,
                    filter.ParameterNamesByCategoriesOverride,
                    IncludeIdAsParameter,
                    IncludeZAsParameter,
                    IncludeParentGroupAndAssemblyAsParameter,
                    IncludeCurtainWallAsParameter,
                    IncludeNestedFamilyAsParameter,
                    IncludeParentFamilyAsParameter,
                    IncludeAreaSchemeAsParameter,
                    IncludeInMEPSystemAsParameter,
                    IncludeInRebarSystemAsParameter,
                    IncludeDocumentTitleAsParameter);
            }
            else
            {
                model = new EqualityParametersEditViewModel(filter, GetParameterNamesByCategories(filter),
                    IncludeIdAsParameter,
                    IncludeZAsParameter,
                    IncludeParentGroupAndAssemblyAsParameter,
                    IncludeCurtainWallAsParameter,
                    IncludeNestedFamilyAsParameter,
                    IncludeParentFamilyAsParameter,
                    IncludeAreaSchemeAsParameter,
                    IncludeInMEPSystemAsParameter,
                    IncludeInRebarSystemAsParameter,
                    IncludeDocumentTitleAsParameter);
            }

            var dialog = new EqualityParametersEditWindow
            {
                Owner = window,
                DataContext = model
            };
            // The overlay is shown only while the modal window is open, and both overlay calls are
            // skipped when no window was found.
            window?.ShowOverlay();
            bool? res = dialog.ShowDialog();
            window?.HideOverlay();
            // Only an explicit false result returns early, leaving the filter untouched. Any other
            // result goes on to merge the model's conditions.
            if (res == false)
                return;

            var equalParameters = model.EqualityParameterValues;
            // Reverse loop, as in the categories handler: drops every existing condition whose
            // UniqName no longer appears in the model's list, without skipping items as indices
            // shift.
            for (int i = filter.EqualityParameters.Count - 1; i >= 0; i--)
            {
                var equalityParameterValue = filter.EqualityParameters[i];
                var uniqName = equalityParameterValue.UniqName;
                if (equalParameters.All(ep => ep.UniqName != uniqName))
                    filter.EqualityParameters.RemoveAt(i);
            }

            foreach (var equalityParameterValue in equalParameters)
            {
                // A plain condition with neither a Name nor StringValues is not added. Such an
                // entry already in the filter under the same UniqName survived the removal loop
                // above, so this check applies only to new entries.
                if (!equalityParameterValue.IsGroup && string.IsNullOrEmpty(equalityParameterValue.Name) &&
                    string.IsNullOrEmpty(equalityParameterValue.StringValues))
                    continue;

                // A group with no SubConditions is likewise not added as a new condition.
                if (equalityParameterValue.IsGroup && equalityParameterValue.SubConditions.Count == 0)
                    continue;

                var uniqName = equalityParameterValue.UniqName;
                // Identity is by UniqName, so an entry already in the filter is not added a second
                // time and the filter keeps the instance it already holds.
                if (filter.EqualityParameters.All(ep => ep.UniqName != uniqName))
                    filter.EqualityParameters.Add(equalityParameterValue);
            }

            // Gives every kept or added condition the position of its UniqName in the model's
            // list. Example: the model has [P, Q, R], and the filter holds [R, P] plus the newly
            // added Q, which gives R=2, P=0, Q=1.
            foreach (var equalityParameterValue in equalParameters)
            {
                var uniqName = equalityParameterValue.UniqName;
                var paramValue = filter.EqualityParameters.FirstOrDefault(t => t.UniqName == uniqName);
                if (paramValue != null)
                    paramValue.Index = equalParameters.IndexOf(equalityParameterValue);
            }

            // Sorting by those indices turns the example into [P, Q, R], the model's order. A new
            // collection instance is assigned rather than reordering the existing one in place.
            filter.EqualityParameters = new ObservableCollection<EqualityParameterValue>(
                filter.EqualityParameters.OrderBy(p => p.Index));

            // The match type is copied only after the conditions are final, and the string-changed
            // notification is raised last so that it sees both.
            filter.EqualityParametersMatchType = model.EqualityParametersMatchType;

            filter.RiseEqualityParametersStringChanged();
        });
    }

    /// <summary>
    /// Searches parameter names from element instances of the filter's current categories in the
    /// current document, using the four Exclude flags, and turns the result into a list for the
    /// view model.
    /// </summary>
    private List<CategoryParameterNamesItem> GetParameterNamesByCategories(ElementApplyFilter filter)
        => ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(
            filter.Categories,
            ExcludeIntegerStorageTypeParameters,
            ExcludeDoubleStorageTypeParameters,
            ExcludeStringStorageTypeParameters,
            ExcludeElementIdStorageTypeParameters).ToList();
}
