/*
 * Code-behind for a grid of the rules that belong to the Strategy set as DataContext. Editing the
 * match-key, group-key and formula columns is cancelled in the grid and handed to the strategy's
 * dialog editors. For any other column, the source and target parameter-name lists are narrowed
 * while the edit is open and reset when it ends. Selection changes are republished through
 * INotifyPropertyChanged for bindings, context-menu handlers copy rule data to the clipboard, and
 * a theme subscription keeps the expand/collapse button positioned for compact mode.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using RenbeRia.Models;
using RenbeRia.Utils;
using belviRex.Models;
using belviRex.Services;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle;

namespace belviRex.View.Controls
{
    /// <summary>
    /// The strategy control
    /// </summary>
    public partial class StrategyControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StrategyControl"/> class.
        /// </summary>
        public StrategyControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // Sets the offset once at construction; later changes come through the theme event.
            SetExpandCollapseOffset();

            ThemeManager.IsThemeChanged += OnThemeChanged;
            // ThemeManager.IsThemeChanged is static, so the handler is removed on Unloaded;
            // otherwise the static event would keep this control reachable.
            Unloaded += (_, _) => ThemeManager.IsThemeChanged -= OnThemeChanged;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Both properties are recomputed on every read and carry no stored state, so they change
        /// only when the selection handler raises their notifications.
        /// </summary>
        public bool IsRulesSelected => DgRuleItems.SelectedItems.Count > 0;

        public bool IsRuleSelected => DgRuleItems.SelectedItems.Count == 1;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the expand-collapse button offset
        /// </summary>
        private void SetExpandCollapseOffset()
        {
            // The button is pulled upward by a negative top margin, 19 in compact mode and 25
            // otherwise.
            double buttonOffset = ThemeManager.IsCompactMode ? -19 : -25; 
            BtExpandCollapseRules.Margin = new Thickness(0, buttonOffset, 4, 0);
        }

        private void OnThemeChanged(object? sender, OnThemeChangedEventArgs e)
        {
            SetExpandCollapseOffset();
        }

        private void DgRuleItems_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsRulesSelected));
            OnPropertyChanged(nameof(IsRuleSelected));
        }

        private void DgRuleItems_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (DgRuleItems.CurrentCell.Item is Rule rule &&
                    DataContext is Strategy strategy)
                {
                    // Setting Cancel stops the grid's inline editor, so the only way to change
                    // this column is through the strategy's editor, opened with the owning
                    // MainWindow.
                    if (e.Column == ColMatchKey)
                    {
                        e.Cancel = true;
                        strategy.EditMatchKey((MainWindow)Window.GetWindow(this), rule);
                    }
                    else if (e.Column == ColTargetGroupKey)
                    {
                        e.Cancel = true;
                        strategy.EditGroupKey((MainWindow)Window.GetWindow(this), rule);
                    }
                    else if (e.Column.Header is System.Xml.XmlElement headerPanel &&
                             headerPanel.LocalName is "rh3" or "rh4")
                    {
                        e.Cancel = true;
                        strategy.EditFormula((MainWindow)Window.GetWindow(this), rule);

                        #region try to set FormulaPreview

                        // After the formula dialog closes, this pushes the expanded formula into
                        // the FormulaPreview control inside the selected row's details template;
                        // if the row, its details presenter or the template part is missing, the
                        // exception is swallowed and only the preview stays stale.
                        try
                        {
                            var row = (DataGridRow)DgRuleItems.ItemContainerGenerator.ContainerFromItem(DgRuleItems.SelectedItem);
                            var descriptionPanel = GetChildOfType<DataGridDetailsPresenter>(row);
                            var template = descriptionPanel.ContentTemplate;
                            var previewControl = (FormulaControl)template.FindName("FormulaPreview", descriptionPanel);
                            previewControl.Formula = rule.Formula.ExpandedValue;
                        }
                        catch
                        {
                            // ignore
                        }

                        #endregion
                    }
                    else
                    {
                        // For the remaining columns, the parameter-name lists are replaced with
                        // names found on instances of the rule's source and target categories in
                        // the current document; DgRuleItems_OnCellEditEnding sets them back to
                        // null.
                        var categories = rule.GetSourceCategories(strategy);
                        rule.SourceElementFilter.ParameterNamesByCategoriesOverride =
                            ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(categories).ToList();
                        categories = rule.GetTargetCategories(strategy);
                        rule.TargetElementFilter.ParameterNamesByCategoriesOverride =
                            ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(categories).ToList();
                    }
                }
            });
        }

        private void DgRuleItems_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (DgRuleItems.CurrentCell.Item is Rule rule)
            {
                // Clears the overrides set when editing began, so the filters fall back to their
                // default name lists outside of an edit.
                rule.SourceElementFilter.ParameterNamesByCategoriesOverride = null;
                rule.TargetElementFilter.ParameterNamesByCategoriesOverride = null;
            }
        }

        private void MiCopyFormula_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (sender is FrameworkElement fe &&
                    fe.DataContext is Rule rule &&
                    rule.Formula?.HasValue == true)
                {
                    ModPlusAPI.IO.ClipboardUtils.CopyToClipboard(rule.Formula.Value);
                    Command.MainWindow?.ShowNotification(
                        ModPlusAPI.Language.GetCommonItem("copied"),
                        ModPlusStyle.Controls.NotificationPosition.Bottom,
                        1000);
                }
            });
        }

        private void MiCopyRuleId_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (sender is FrameworkElement fe &&
                    fe.DataContext is Rule rule)
                {
                    // The invariant culture keeps the copied id free of culture-specific
                    // formatting.
                    Utils.CopyToClipboard(rule.Id.ToString(CultureInfo.InvariantCulture));
                }
            });
        }

        private void MiCopyRuleName_OnClick(object sender, RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (sender is FrameworkElement fe &&
                    fe.DataContext is Rule { HasName: true } rule)
                {
                    Utils.CopyToClipboard(rule.Name);
                }
            });
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T,
        /// checking each child before its own subtree; it returns null for a null start or when
        /// nothing matches.
        /// </summary>
        private T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                if (child is T rs)
                    return rs;

                var result = GetChildOfType<T>(child);
                if (result != null) return result;
            }

            return null;
        }
    }
}
