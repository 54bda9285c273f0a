/*
 * Represents one Revit category, paired with a system type name, as a tree node that collects its
 * elements and parameters only when its selection status changes or it is checked. The filter
 * option decides where elements come from: all elements, elements on the active graphical view, or
 * the given scope of already selected elements. Loading adds a name-only "all" parameter first,
 * then one RevitParameter per parameter found on those elements. Check changes on any parameter's
 * values are passed upward through OnSubParameterCheckedStatusChanged, and OnParametersFilled
 * expands the node when it is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using mprContextFilter.Enums;
using mprContextFilter.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mprContextFilter.Models;

public class RevitCategory : BaseTreeItem
{
    private readonly CategoryWrapper _category;
    /// <summary>
    /// Chooses the collection path in FillParameters; any value other than AllElements and
    /// AllElementsOnCurrentView falls through to the selected-elements path that uses
    /// _elementsScope.
    /// </summary>
    private readonly FilterOption _filterOption;
    private readonly IEnumerable<Element> _elementsScope; // Используется для случаев, когда в контексте находятся уже выбранные элементы 
    
    public RevitCategory(
        CategoryElementTypePair categoryElementTypePair,
        FilterOption filterOption,
        IEnumerable<Element> elementsScope = null)
    {
        _category = categoryElementTypePair.Category;
        _filterOption = filterOption;
        _elementsScope = elementsScope;
        SystemTypeName = categoryElementTypePair.SystemTypeName;
        // Category name followed by the system type in brackets, e.g. name "Walls" and type "Wall"
        // give "Walls [Wall]"; the upper-cased copy is computed once here.
        DisplayName = _category.Name + " [" + SystemTypeName + "]";
        DisplayUpperName = DisplayName.ToUpper();
        Id = _category.Id;
        // Both start empty and are filled on the first FillParameters call.
        Elements = new List<Element>();
        Parameters = new ObservableCollection<RevitParameter>();
        // Each selection status change runs FillParameters, which loads only once, and refreshes
        // the element count binding.
        OnSelectedStatusChanged += (_, _) =>
        {
            FillParameters();
            OnPropertyChanged("ElementsCountDisplay");
        };

        OnParametersFilled += OnOnParametersFilled;

        // Checking the box also loads parameters, but the expand handler is detached around the
        // call so that checking alone does not expand the node; it is re-attached right after.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == "IsChecked")
            {
                OnParametersFilled -= OnOnParametersFilled;
                InvokeOnSelectedStatusChanged();
                OnParametersFilled += OnOnParametersFilled;
            }
        };
    }

    /// <summary>
    /// The sender is this category and the argument is the parameter whose values changed their
    /// check state.
    /// </summary>
    public event EventHandler<RevitParameter> OnSubParameterCheckedStatusChanged;

    public event EventHandler OnParametersFilled;

    public string DisplayName { get; }
    public string DisplayUpperName { get; }

    public ElementId Id { get; }
    public string SystemTypeName { get; }

    public ObservableCollection<RevitParameter> Parameters { get; }

    public List<Element> Elements { get; private set; }

    public string ElementsCountDisplay { get; private set; }

    /// <summary>
    /// A category without an Id matches only a preset id of -1; otherwise the numeric value of the
    /// ElementId must equal the preset id.
    /// </summary>
    public bool Match(PreSetCategory preSetCategory)
    {
        if (Id == null)
        {
            if (preSetCategory.Id == -1)
                return true;
            return false;
        }

        return Id.Value == preSetCategory.Id;
    }

    private void FillParameters()
    {
        try
        {
            // Once parameters exist, elements are not collected again, so Elements and the count
            // stay from the first load; only the filled event is raised again.
            if (Parameters.Any())
            {
                OnParametersFilled?.Invoke(this, EventArgs.Empty);
                return;
            }

            switch (_filterOption)
            {
                case FilterOption.AllElements:
                    FillParametersByAllElements();
                    break;
                case FilterOption.AllElementsOnCurrentView:
                    FillParametersByElementsOnCurrentView();
                    break;
                default:
                    FillParametersBySelectedElements();
                    break;
            }

            // Not reached when loading throws; the exception is shown in an exception box and the
            // filled event is not raised.
            OnParametersFilled?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
        }
    }

    private void FillParametersByAllElements()
    {
        // The null is cast so the call binds to the GetElements overload taking an ElementId
        // rather than the one taking an element scope; no view id is passed here, unlike the
        // current-view variant.
        Elements = CollectorUtils.GetElements(_category, SystemTypeName, (ElementId)null).ToList();
        SetDisplayElementsCount(Elements);
        // The synthetic "all" entry always comes first and uses the name-only constructor.
        var all = new RevitParameter(this, Language.GetCommonItem("all"));
        all.OnParameterValueCheckedStatusChanged += RevitParameterOnOnParameterValueCheckedStatusChanged;
        Parameters.Add(all);
        foreach (var pair in CollectorUtils.GetParametersForCategory(Elements))
        {
            var revitParameter = new RevitParameter(this, pair.Parameter, pair.FromType);
            revitParameter.OnParameterValueCheckedStatusChanged += RevitParameterOnOnParameterValueCheckedStatusChanged;
            Parameters.Add(revitParameter);
        }
    }

    private void FillParametersByElementsOnCurrentView()
    {
        var activeView = RevitInterop.ActiveGraphicalView;
        // Without an active graphical view, nothing is collected and Parameters stays empty, so
        // the next selection status change tries to load again.
        if (activeView == null)
            return;
        Elements = CollectorUtils.GetElements(_category, SystemTypeName, activeView.Id).ToList();
        SetDisplayElementsCount(Elements);
        var all = new RevitParameter(this, Language.GetCommonItem("all"));
        all.OnParameterValueCheckedStatusChanged += RevitParameterOnOnParameterValueCheckedStatusChanged;
        Parameters.Add(all);
        foreach (var pair in CollectorUtils.GetParametersForCategory(Elements))
        {
            var revitParameter = new RevitParameter(this, pair.Parameter, pair.FromType);
            revitParameter.OnParameterValueCheckedStatusChanged += RevitParameterOnOnParameterValueCheckedStatusChanged;
            Parameters.Add(revitParameter);
        }
    }

    private void FillParametersBySelectedElements()
    {
        Elements = CollectorUtils.GetElements(_category, SystemTypeName, _elementsScope).ToList();
        SetDisplayElementsCount(Elements);
        var all = new RevitParameter(this, Language.GetCommonItem("all"));
        all.OnParameterValueCheckedStatusChanged += RevitParameterOnOnParameterValueCheckedStatusChanged;
        Parameters.Add(all);
        foreach (var pair in CollectorUtils.GetParametersForCategory(Elements))
        {
            var revitParameter = new RevitParameter(this, pair.Parameter, pair.FromType);
            revitParameter.OnParameterValueCheckedStatusChanged += RevitParameterOnOnParameterValueCheckedStatusChanged;
            Parameters.Add(revitParameter);
        }
    }

    private void SetDisplayElementsCount(IEnumerable<Element> elements)
    {
        // Counts the collected elements for display, e.g. 12 elements give "12".
        ElementsCountDisplay = elements.Count().ToString();
        OnPropertyChanged("ElementsCountDisplay");
    }

    private void RevitParameterOnOnParameterValueCheckedStatusChanged(object sender, EventArgs e)
    {
        // Relays the parameter that raised the change as the event argument.
        OnSubParameterCheckedStatusChanged?.Invoke(this, (RevitParameter)sender);
    }

    private void OnOnParametersFilled(object sender, EventArgs e)
    {
        if (IsSelected)
            IsExpanded = true;
    }
}
