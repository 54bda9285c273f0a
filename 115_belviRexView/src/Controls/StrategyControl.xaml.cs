/*
 * Code-behind for a strategy's rule grid: it keeps theme-dependent layout in step, exposes
 * selection state to bindings and routes cell edits. When a cell edit starts, the match key, group
 * key and formula columns are taken out of inline editing and passed to editing methods on the
 * Strategy in DataContext. Other columns get parameter name lists collected from the current
 * document. Those lists last only for the edit: the begin-edit handler fills them and the
 * edit-ending handler clears them. Context menu handlers copy a rule's formula, id or name to the
 * clipboard.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle;
using ModPlusStyle.Controls;
using RenbeRia.Utils;
using belviRex.Formula;
using belviRex.Models;
using belviRex.Services;
using belviRex.ViewModels;
using Clipboard = System.Windows.Clipboard;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace belviRex.View.Controls;

public partial class StrategyControl : UserControl, INotifyPropertyChanged
{
    /// <summary>Выбраны-ли правила</summary>
    public bool IsRulesSelected => DgRuleItems.SelectedItems.Count > 0;

    /// <summary>Выбрано одно правило</summary>
    public bool IsRuleSelected => DgRuleItems.SelectedItems.Count == 1;

    public StrategyControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        SetExpandCollapseOffset();
        // The offset is reapplied whenever the theme changes, since it depends on compact mode.
        ThemeManager.IsThemeChanged += OnThemeChanged;
        // Unsubscribing on Unloaded stops the static ThemeManager event from keeping a reference
        // to this control.
        Unloaded += (_, _) => ThemeManager.IsThemeChanged -= OnThemeChanged;
    }

    private void SetExpandCollapseOffset()
    {
        // A negative top margin moves the button up: by 19 in compact mode, by 25 otherwise.
        var topOffset = ThemeManager.IsCompactMode ? -19 : -25;
        BtExpandCollapseRules.Margin = new Thickness(0, topOffset, 4, 0);
    }

    private void OnThemeChanged(object sender, OnThemeChangedEventArgs e)
    {
        SetExpandCollapseOffset();
    }

    private void DgRuleItems_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Both properties are computed from the grid's selection and have no setters, so bindings
        // refresh only when they are raised here.
        OnPropertyChanged(nameof(IsRulesSelected));
        OnPropertyChanged(nameof(IsRuleSelected));
    }

    private void DgRuleItems_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        SafeExecute.Execute(() =>
        {
            // Nothing happens unless the current cell holds a Rule and the control's DataContext
            // is a Strategy.
            if (!(DgRuleItems.CurrentCell.Item is Rule currentRule) ||
                DataContext is not Strategy strategy)
                return;

            if (e.Column == ColMatchKey)
            {
                // Cancelling stops the grid's own inline editor; the key is changed through
                // Strategy.EditMatchKey instead, which receives the main window.
                e.Cancel = true;
                strategy.EditMatchKey((MainWindow)Window.GetWindow(this), currentRule);
            }
            else if (e.Column == ColTargetGroupKey)
            {
                e.Cancel = true;
                strategy.EditGroupKey((MainWindow)Window.GetWindow(this), currentRule);
            }
            else if (e.Column.Header is System.Xml.XmlElement { LocalName: "rh3" or "rh4" })
            {
                // Columns whose header is an XML element named rh3 or rh4 are edited through
                // EditFormula rather than inline.
                e.Cancel = true;
                strategy.EditFormula((MainWindow)Window.GetWindow(this), currentRule);
                // обновление анализа
                try
                {
                    // To refresh the preview in the row details, the selected row's details
                    // presenter is found in the visual tree, and its FormulaPreview control gets
                    // the rule's expanded formula; any failure while locating it is swallowed.
                    if (DgRuleItems.ItemContainerGenerator.ContainerFromItem(DgRuleItems.SelectedItem) is DataGridRow row)
                    {
                        if (GetChildOfType<DataGridDetailsPresenter>(row) is { } presenter)
                        {
                            DataTemplate dataTemplate = presenter.ContentTemplate;
                            if (dataTemplate.FindName("FormulaPreview", presenter) is FormulaControl formulaPreview)
                            {
                                formulaPreview.Formula = currentRule.Formula.ExpandedValue;
                            }
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }
            else
            {
                // For any other column, parameter names found on instances of the rule's source
                // and target categories in the current document are set as the filters' overrides
                // for the length of the edit.
                var sourceRevitBuiltInCategories = currentRule.GetSourceCategories(strategy);
                currentRule.SourceElementFilter.ParameterNamesByCategoriesOverride =
                    ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(sourceRevitBuiltInCategories)
                        .ToList();

                var targetRevitBuiltInCategories = currentRule.GetTargetCategories(strategy);
                currentRule.TargetElementFilter.ParameterNamesByCategoriesOverride =
                    ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(targetRevitBuiltInCategories)
                        .ToList();
            }
        });
    }

    private void DgRuleItems_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (DgRuleItems.CurrentCell.Item is Rule currentRule)
        {
            // Removes the overrides set in DgRuleItems_OnBeginningEdit; this runs for both
            // committed and cancelled edits.
            currentRule.SourceElementFilter.ParameterNamesByCategoriesOverride = null;
            currentRule.TargetElementFilter.ParameterNamesByCategoriesOverride = null;
        }
    }

    private void MiCopyFormula_OnClick(object sender, RoutedEventArgs e) =>
        SafeExecute.Execute(() =>
        {
            // Nothing is copied when the menu item's DataContext is not a Rule or the rule has no
            // formula value.
            if (sender is FrameworkElement { DataContext: Rule rule } 
                && rule.Formula?.HasValue == true)
            {
                ClipboardUtils.CopyToClipboard(rule.Formula.Value);
                // No notification is shown when there is no main window.
                Command.MainWindow?.ShowNotification(
                    Language.GetCommonItem("copied"), NotificationPosition.BottomRight, 1000);
            }
        });

    private void MiCopyRuleId_OnClick(object sender, RoutedEventArgs e) =>
        SafeExecute.Execute(() =>
        {
            // The invariant culture keeps the copied id independent of the user's regional
            // settings.
            if (sender is FrameworkElement { DataContext: Rule rule })
                Utils.CopyToClipboard(rule.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        });

    private void MiCopyRuleName_OnClick(object sender, RoutedEventArgs e) =>
        SafeExecute.Execute(() =>
        {
            // Rules without a name are skipped.
            if (sender is FrameworkElement { DataContext: Rule rule } && rule.HasName)
                Utils.CopyToClipboard(rule.Name);
        });

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Depth-first, pre-order search: each child is tested before its own subtree and before later
    /// siblings, and the first match is returned. depObj itself is never tested. Returns null when
    /// depObj is null or no descendant is a T.
    /// </summary>
    private T GetChildOfType<T>(DependencyObject depObj)
        where T : DependencyObject
    {
        if (depObj == null) return null;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            var child = VisualTreeHelper.GetChild(depObj, i);

            var result = (child as T) ?? GetChildOfType<T>(child);
            if (result != null) return result;
        }

        return null;
    }
}
