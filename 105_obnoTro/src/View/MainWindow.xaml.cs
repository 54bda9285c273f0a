namespace obnoTro.View;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI.Abstractions;
using Model;
using ModPlusStyle.Controls;
using ViewModel;

/// <inheritdoc cref="ModPlusWindow" />
public partial class MainWindow : ModPlusWindow, IClosable
{
    /// <summary>
    /// Инициализация нового экземпляра окна
    /// </summary>
    /// <param name="mainContext">Контекст окна</param>
    public MainWindow(MainContext mainContext)
    {
        InitializeComponent();
        Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
        DataContext = mainContext;

        // Subscribed only when a context exists; the handler is removed again in
        // MainWindow_Closing.
        if (mainContext is not null)
            mainContext.CloseRequested += MainContext_CloseRequested;

        Closing += MainWindow_Closing;
    }

    /// <summary>
    /// BeginInvoke queues Close on the UI dispatcher, so the request may come from another thread
    /// or from inside a binding update.
    /// </summary>
    private void MainContext_CloseRequested(object? sender, EventArgs e) => Dispatcher.BeginInvoke(Close);

    /// <summary>
    /// Обработка навигации в дереве: ↑ / ↓ переводят выделение по порядку видимых узлов.
    /// </summary>
    private void ClashTreeView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Up or Key.Down))
            return;

        // Does nothing when no node is selected, which leaves the default key handling in place.
        if (sender is not TreeView { SelectedItem: ClashNode selected } treeView)
            return;

        // нативная обработка TreeView отменяется и перемещение выделения выполняется вручную
        e.Handled = true;

        var visibleNodes = new List<ClashNode>();
        foreach (var item in treeView.Items)
        {
            CollectVisibleNodes(item, visibleNodes);
        }

        // A selection inside a collapsed group is missing from the list, so the key is swallowed
        // with no move.
        var currentIndex = visibleNodes.IndexOf(selected);
        if (currentIndex < 0)
            return;

        var targetIndex = e.Key == Key.Down ? currentIndex + 1 : currentIndex - 1;
        // No wrap-around: Up on the first node or Down on the last does nothing.
        if (targetIndex < 0 || targetIndex >= visibleNodes.Count)
            return;

        SelectTreeNode(treeView, visibleNodes[targetIndex]);
    }

    /// <summary>
    /// Собирает все видимые узлы дерева в порядке их отображения (рекурсивно).
    /// </summary>
    private static void CollectVisibleNodes(object? item, List<ClashNode> nodes)
    {
        // Anything that is not a ClashNode is skipped along with its children.
        if (item is not ClashNode node)
            return;

        nodes.Add(node);

        // раскрытые группы содержат видимых потомков
        if (node is ClashGroup { IsExpanded: true, ClashResults: not null } group)
        {
            foreach (var child in group.ClashResults)
            {
                CollectVisibleNodes(child, nodes);
            }
        }
    }

    /// <summary>
    /// Выделяет указанный узел в дереве и прокручивает его в видимую область.
    /// Если контейнер TreeViewItem ещё не создан, выделение синхронизируется через модель представления.
    /// </summary>
    private void SelectTreeNode(TreeView treeView, ClashNode node)
    {
        // Forces container generation after expand or scroll changes, so the lookup below can find
        // the item.
        treeView.UpdateLayout();
        var item = FindTreeViewItem(treeView, node);
        if (item is null)
        {
            // контейнер ещё не сгенерирован – выделение выполняется моделью представления
            if (DataContext is MainContext viewModel)
                viewModel.SelectedClashNode = node;
            return;
        }

        item.IsSelected = true;
        item.BringIntoView();
        // If the item cannot take focus, focus goes to the tree so the next arrow key still
        // arrives here.
        if (!item.Focus())
            treeView.Focus();
    }

    /// <summary>
    /// Рекурсивно находит TreeViewItem для указанного элемента данных.
    /// </summary>
    private static TreeViewItem? FindTreeViewItem(ItemsControl? parent, object item)
    {
        if (parent is null)
            return null;

        // Searches only realised containers; with virtualisation an off-screen node returns null.
        if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
            return container;

        foreach (var child in parent.Items)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(child) is not TreeViewItem item1)
                continue;

            var result = FindTreeViewItem(item1, item);
            if (result is not null)
                return result;
        }

        return null;
    }

    /// <summary>
    /// Синхронизирует выделенный узел дерева с моделью представления.
    /// </summary>
    private void ClashTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // A selection that is not a ClashNode, or a cleared one, sets the view model to null.
        if (DataContext is MainContext viewModel)
            viewModel.SelectedClashNode = e.NewValue as ClashNode;
    }

    /// <summary>
    /// Фиксирует введённый комментарий при потере фокуса поля ввода.
    /// </summary>
    private void UserCommentTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // The comment is saved only when focus leaves the box, not on each key press.
        if (DataContext is MainContext viewModel)
            viewModel.CommitSelectedNodeUserComment();
    }

    /// <summary>
    /// Выделяет элемент коллизии при нажатии любой кнопки мыши на его строке дерева,
    /// чтобы действия контекстного меню применялись к корректному объекту.
    /// </summary>
    private void ClashResult_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DependencyObject source)
            return;

        var container = source as TreeViewItem ?? ModPlusAPI.Windows.Helpers.VisualTreeHelpers.TryFindParent<TreeViewItem>(source);
        // Sets the selection only when it changes, to avoid a repeat SelectedItemChanged.
        if (container is not null && container.IsSelected is false)
            container.IsSelected = true;
    }

    private void MainWindow_Closing(object? sender, CancelEventArgs e)
    {
        if (DataContext is MainContext mc)
        {
            // Unsubscribes before Dispose so a late close request cannot reach a closing window.
            mc.CloseRequested -= MainContext_CloseRequested;
            // Exceptions from Dispose are swallowed so closing always finishes.
            try { mc.Dispose(); } catch { }
        }
        // Clears bindings so they stop touching the disposed context.
        DataContext = null;
    }

    /// <summary>
    /// Закрытие окна
    /// </summary>
    void IClosable.Close() => Close();
}
