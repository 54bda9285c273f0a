/*
 * A report window tied to the Revit document that was active when it opened. It records that
 * document's hash, and on each view activation it enables the content grid only while that same
 * document is active. It subscribes to ViewActivated in the constructor and unsubscribes on
 * Closed. The tree views inside the grid share one selection handler. It passes the chosen item to
 * the Report data context and clears the selection in every other tree.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusStyle.Controls;
using belviRex.Models.Report;

namespace belviRex.View.Windows
{
    /// <summary>
    /// Окно отчета
    /// </summary>
    public partial class ReportWindow
    {
        /// <summary>
        /// Hash of the document that was active at construction, used to recognize that document in
        /// later view activations.
        /// </summary>
        private readonly int _docHash;

        /// <summary>
        /// Инициализация нового окна
        /// </summary>
        /// <param name="checkState">Если <see langword="True"/>, то окно отчета для проверки, 
        /// если <see langword="False"/> - то для поиска и выбора</param>
        public ReportWindow(bool checkState)
        {
            InitializeComponent();
            Title = checkState
                ? ModPlusAPI.Language.GetItem("t128")   // Check
                : ModPlusAPI.Language.GetItem("t79");   // Search
            _docHash = ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode();
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
            // Unsubscribing on close stops the application-level event from calling into a window
            // that has already closed.
            Closed += (sender, args) => ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // A null document disables the grid as well.
            if (e.Document == null ||
                _docHash != e.Document.GetHashCode())
                GridContent.IsEnabled = false;
            else 
                GridContent.IsEnabled = true;
        }

        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            foreach (var w in FindVisualChildren<TreeView>(GridContent))
            {
                if (w == sender)
                {
                    // Вряд ли тут будет что-то кроме Report
                    ((Report)DataContext).SelectedTreeItem = w.SelectedItem;
                }
                else
                {
                    // The handler is detached while clearing so that the deselection does not
                    // re-enter this method and wipe the sender's new selection.
                    w.SelectedItemChanged -= TreeView_OnSelectedItemChanged;
                    UnselectTreeViewItem(w);
                    w.SelectedItemChanged += TreeView_OnSelectedItemChanged;
                }
            }
        }

        /// <summary>
        /// Поиск внутренних элементов 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) yield break;

            if (depObj != null)
            {
                // Walks the visual tree depth-first and yields each match before its descendants;
                // the starting object itself is never yielded.
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var ithChild = VisualTreeHelper.GetChild(depObj, i);
                    if (ithChild is T t) yield return t;
                    foreach (var childOfChild in FindVisualChildren<T>(ithChild)) yield return childOfChild;
                }
            }
        }

        private void UnselectTreeViewItem(TreeView pTreeView)
        {
            if (pTreeView.SelectedItem == null) return;
            // A TreeViewItem selection is cleared directly, while data-bound items have no
            // container in SelectedItem and take the fallback below.
            if (pTreeView.SelectedItem is TreeViewItem tewi) tewi.IsSelected = false;
            else
            {
                if (pTreeView.ItemContainerGenerator.ContainerFromIndex(0) is TreeViewItem item)
                {
                    // Selecting the first root container moves the TreeView's single selection
                    // onto it, and deselecting it then leaves nothing selected. If that container
                    // isn't generated, nothing changes.
                    item.IsSelected = true;
                    item.IsSelected = false;
                }
            }
        }
    }
}
