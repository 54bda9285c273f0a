/*
 * A WPF control that edits one ParameterNamePattern. Dependency properties let the parent bind the
 * pattern, a hint, a flag for the parameter list and a sample element. One popup lists parameter
 * names, and picking one writes its text into the pattern and closes the popup. The other popup
 * picks the name match type and swaps the button icon between the equal and approximately-equal
 * resources. Both handlers read ParameterNamePattern, so a pattern must be bound before the popups
 * are used.
 */
using System.Windows;
using System.Windows.Controls;
using mprCopyParameterValues.Enums;
using mprCopyParameterValues.ViewModels;
using mprCopyParameterValues.ViewModels.Patterns;

namespace mprCopyParameterValues.View.Controls;

/// <summary>
/// Interaction logic for ParameterNamePatternControl.xaml
/// </summary>
public partial class ParameterNamePatternControl
{
    /// <summary>
    /// The default is null, so nothing is edited until the parent binds a pattern.
    /// </summary>
    public static readonly DependencyProperty ParameterNamePatternProperty =
        DependencyProperty.Register(
            "ParameterNamePattern",
            typeof(ParameterNamePattern),
            typeof(ParameterNamePatternControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
        "Hint",
        typeof(string),
        typeof(ParameterNamePatternControl),
        new PropertyMetadata(default(string)));

    /// <summary>
    /// The flag defaults to false.
    /// </summary>
    public static readonly DependencyProperty IsEnabledParametersListProperty = DependencyProperty.Register(
        "IsEnabledParametersList",
        typeof(bool),
        typeof(ParameterNamePatternControl),
        new PropertyMetadata(false));

    public static readonly DependencyProperty SampleElementProperty = DependencyProperty.Register(
        "SampleElement",
        typeof(RevitElementWrapper),
        typeof(ParameterNamePatternControl),
        new PropertyMetadata(default(RevitElementWrapper)));

    /// <summary>
    /// Styling and language providers are applied after InitializeComponent, because the resource
    /// dictionary is filled only then.
    /// </summary>
    public ParameterNamePatternControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }

    /// <summary>
    /// XAML bindings call GetValue and SetValue directly, so logic added to these CLR wrappers
    /// would not run for bound values.
    /// </summary>
    public ParameterNamePattern ParameterNamePattern
    {
        get => (ParameterNamePattern)GetValue(ParameterNamePatternProperty);
        set => SetValue(ParameterNamePatternProperty, value);
    }

    public string Hint
    {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }

    public bool IsEnabledParametersList
    {
        get => (bool)GetValue(IsEnabledParametersListProperty);
        set => SetValue(IsEnabledParametersListProperty, value);
    }

    public RevitElementWrapper SampleElement
    {
        get => (RevitElementWrapper)GetValue(SampleElementProperty);
        set => SetValue(SampleElementProperty, value);
    }

    private void BtParametersNames_OnClick(object sender, RoutedEventArgs e)
    {
        PopupParameters.IsOpen = true;
    }

    private void LbParametersNames_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox lb)
        {
            // The chosen list item's ToString text replaces the pattern string.
            ParameterNamePattern.Pattern = lb.SelectedItem.ToString();

            // The handler is detached while the selection is cleared. Setting the index to -1
            // would otherwise re-enter it with a null SelectedItem. Clearing the selection also
            // lets the same name be picked again later.
            lb.SelectionChanged -= LbParametersNames_OnSelectionChanged;
            lb.SelectedIndex = -1;
            lb.SelectionChanged += LbParametersNames_OnSelectionChanged;
        }

        // The popup closes even when the sender is not a ListBox.
        PopupParameters.IsOpen = false;
    }

    private void BtNameMatchType_OnClick(object sender, RoutedEventArgs e)
    {
        PopupNameMatchType.IsOpen = true;
    }

    private void SetNameMatchTypeButtonIcon()
    {
        // Only Equal gets the equal icon; any other match type shows the approximately-equal icon.
        if (ParameterNamePattern.NameMatchType == NameMatchType.Equal)
            BtNameMatchType.Content = Resources["EqualButtonIcon"];
        else
            BtNameMatchType.Content = Resources["ApproximatelyEqualButtonIcon"];
    }

    private void LbNameMatchType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The icon follows the pattern's current NameMatchType, then the popup closes.
        SetNameMatchTypeButtonIcon();
        PopupNameMatchType.IsOpen = false;
    }
}
