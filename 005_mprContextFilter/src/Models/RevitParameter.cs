/*
 * Tree node for one parameter of a category, or for the synthetic "all" entry, whose children are
 * the distinct values found on the category's elements. Values are built when the node's selection
 * status changes. Each element is grouped by the kind and display text read from its own or its
 * type's parameter, and elements lacking the parameter go into a separate bucket. Checking the
 * parameter pushes the state down to its values, and a value's check change recomputes the
 * parameter's own state as true, false or indeterminate without triggering that push again. Both
 * directions end by raising OnParameterValueCheckedStatusChanged, which the parent category
 * relays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using mprContextFilter.Enums;
using mprContextFilter.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;

namespace mprContextFilter.Models;

public class RevitParameter : BaseTreeItem
{
    /// <summary>
    /// True while OnOnCheckedStatusChanged pushes a state to the values, so their change handlers
    /// do not recompute this parameter's state in the middle of the loop.
    /// </summary>
    private bool _isCheckStatusChangeInvoked;
    /// <summary>
    /// Hidden until at least one value has been added.
    /// </summary>
    private Visibility _checkBoxVisibility = Visibility.Hidden;

    /// <summary>
    /// Constructor for the "all" entry: there is no Revit parameter, so the Guid is empty and the
    /// entry is neither shared nor from the type.
    /// </summary>
    public RevitParameter(RevitCategory parentCategory, string name)
    {
        IsForSelectAllCategory = true;
        ParentCategory = parentCategory;
        ParameterName = name;
        Guid = System.Guid.Empty;
        IsShared = false;
        ParameterUpperName = name.ToUpper();
        FromType = false;
        UseThreeStateIsChecked = false;
        ParameterValues = new ObservableCollection<RevitParameterValue>();
        OnSelectedStatusChanged += (_, _) => FillParameterValues();
        OnCheckedStatusChanged += OnOnCheckedStatusChanged;
        OnParameterValuesFilled += (_, _) =>
        {
            if (IsSelected)
                IsExpanded = true;
        };
    }

    public RevitParameter(RevitCategory parentCategory, Parameter parameter, bool fromType)
    {
        IsForSelectAllCategory = false;
        ParentCategory = parentCategory;
        ParameterName = parameter.Definition.Name;
        // Only shared parameters keep their GUID; others get Guid.Empty, so SameTo effectively
        // compares them by name, origin and shared flag.
        Guid = parameter.IsShared ? parameter.GUID : System.Guid.Empty;
        IsShared = parameter.IsShared;
        ParameterUpperName = ParameterName.ToUpper();
        FromType = fromType;
        UseThreeStateIsChecked = false;
        ParameterValues = new ObservableCollection<RevitParameterValue>();
        OnSelectedStatusChanged += (_, _) => FillParameterValues();
        OnCheckedStatusChanged += OnOnCheckedStatusChanged;
        OnParameterValuesFilled += (_, _) =>
        {
            if (IsSelected)
                IsExpanded = true;
        };
    }

    public event EventHandler OnParameterValueCheckedStatusChanged;

    public event EventHandler OnParameterValuesFilled;
    
    public bool IsForSelectAllCategory { get; }
    public System.Windows.FontWeight FontWeight => IsForSelectAllCategory ? FontWeights.Bold : FontWeights.Normal;

    public string ParameterName { get; }
    public Guid Guid { get; }
    public bool IsShared { get; }
    public bool FromType { get; }

    // Для сортировки т.к. в ObservableCollection доступна только функция OrderBy,
    // а на экране мы видим не отсортированную коллекцию
    public string ParameterUpperName { get; }

    public RevitCategory ParentCategory { get; }

    public Visibility CheckBoxVisibility
    {
        get => _checkBoxVisibility;
        set
        {
            if (value == _checkBoxVisibility)
                return;
            _checkBoxVisibility = value;
            OnPropertyChanged("CheckBoxVisibility");
        }
    }

    public ObservableCollection<RevitParameterValue> ParameterValues { get; }

    /// <summary>
    /// Parameters from different categories count as the same when name, Guid, shared flag and
    /// instance or type origin all match; an instance and a type parameter with the same name do
    /// not match.
    /// </summary>
    public bool SameTo(RevitParameter otherRevitParameter)
    {
        return ParameterName == otherRevitParameter.ParameterName
               && Guid == otherRevitParameter.Guid
               && IsShared == otherRevitParameter.IsShared
               && FromType == otherRevitParameter.FromType;
    }

    public void FillParameterValues() => SafeExecute.Execute(() =>
    {
        // Already filled: values are not rebuilt, only the filled event is raised again.
        if (ParameterValues.Any())
        {
            OnParameterValuesFilled?.Invoke(this, EventArgs.Empty);
            return;
        }

        if (IsForSelectAllCategory)
        {
            // The "all" entry gets a single value, labelled with its own name, that holds every
            // element of the parent category.
            AddParameterValue(ParameterName, ParameterValueKind.AllElements, ParentCategory.Elements);
        }
        else
        {
            var groups = new Dictionary<(ParameterValueKind Kind, string Value), List<Element>>();
            var withOutParameters = new List<Element>();
            foreach (var element in ParentCategory.Elements)
            {
                Parameter parameter = null;
                if (!FromType)
                {
                    // Shared parameters are looked up by GUID; non-shared ones by name, taking the
                    // first non-shared match so that a shared parameter with the same name is not
                    // picked.
                    parameter = IsShared 
                        ? element.get_Parameter(Guid) 
                        : element.GetParameters(ParameterName).FirstOrDefault(p => !p.IsShared);
                }
                else
                {
                    // Type parameters are read from the element's type; an element whose type
                    // cannot be found ends up in the without-parameter bucket.
                    var type = element.Document.GetElement(element.GetTypeId());
                    if (type != null)
                    {
                        parameter = IsShared
                            ? type.get_Parameter(Guid)
                            : type.GetParameters(ParameterName).FirstOrDefault(p => !p.IsShared);
                    }
                }

                if (parameter == null)
                {
                    withOutParameters.Add(element);
                }
                else
                {
                    // The key includes the kind, so the same text with different kinds stays in
                    // separate groups.
                    var displayValue = RevitInterop.GetDisplayValue(parameter, out var kind);

                    var key = (kind, displayValue);
                    if (groups.TryGetValue(key, out var list))
                        list.Add(element);
                    else
                        groups.Add(key, new List<Element> { element });
                }
            }

            // Groups are added in the order given by OrdinalStringComparer on their display text;
            // the without-parameter bucket is appended after them.
            foreach (var values in groups.OrderBy(p => p.Key.Value, new OrdinalStringComparer()))
            {
                AddParameterValue(values.Key.Value, values.Key.Kind, values.Value);
            }

            if (withOutParameters.Count > 0)
            {
                AddParameterValue(Language.GetItem("h55"), ParameterValueKind.NoParameter, withOutParameters);
            }
        }

        // Stays hidden when no values were built, e.g. when the category has no elements.
        if (ParameterValues.Any())
            CheckBoxVisibility = Visibility.Visible;

        OnParameterValuesFilled?.Invoke(this, EventArgs.Empty);
    });

    private void AddParameterValue(string displayValue, ParameterValueKind kind, List<Element> elements)
    {
        var item = new RevitParameterValue(displayValue, kind, this, elements);
        item.OnCheckedStatusChanged += ParameterValueOnOnCheckedStatusChanged;
        ParameterValues.Add(item);
    }

    /// <summary>
    /// Согласно https://social.msdn.microsoft.com/Forums/vstudio/en-US/aead8af5-856c-4c9c-8625-f084c6316b71/the-triple-state-checkbox-in-wpf?forum=wpf
    /// при переходе из состояния true в false согласно настройкам "хардкодится" состояние indetrmined, но в данном случае нам это
    /// не подходит, поэтому это нужно обойти
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnOnCheckedStatusChanged(object sender, bool? e)
    {
        _isCheckStatusChangeInvoked = true;
        foreach (var value in ParameterValues)
        {
            // When checking, values of kind NoParameter are skipped and keep their state;
            // unchecking or an indeterminate state, where GetValueOrDefault gives false, reaches
            // every value.
            if (e.GetValueOrDefault() && !IsAffectedByParameterCheck(value))
                continue;
            value.IsChecked = e;
        }

        _isCheckStatusChangeInvoked = false;
        OnParameterValueCheckedStatusChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ParameterValueOnOnCheckedStatusChanged(object sender, bool? e)
    {
        if (_isCheckStatusChangeInvoked)
            return;

        // The handler is detached while this parameter's own state is set, so the downward push
        // does not run. Example: values A and B checked and a NoParameter value unchecked give
        // true, since NoParameter is excluded from the first test; all unchecked give false; A
        // checked and B unchecked give indeterminate.
        OnCheckedStatusChanged -= OnOnCheckedStatusChanged;
        if (ParameterValues.Where(IsAffectedByParameterCheck).All(v => v.IsChecked.GetValueOrDefault()))
            SetIsCheckedStateWithoutRaisingEvent(true);
        else if (ParameterValues.All(v => v.IsChecked == false))
            SetIsCheckedStateWithoutRaisingEvent(false);
        else
            SetIsCheckedStateWithoutRaisingEvent(null);
        OnCheckedStatusChanged += OnOnCheckedStatusChanged;

        OnParameterValueCheckedStatusChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Values of kind NoParameter are excluded from check propagation and from the fully-checked
    /// test.
    /// </summary>
    public static bool IsAffectedByParameterCheck(RevitParameterValue value)
        => value.Kind != ParameterValueKind.NoParameter;
}
