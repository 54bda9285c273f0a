// Stand-in of ModPlusStyle: a tree view whose items the add-ins bind; a plain WPF tree view here.
namespace ModPlusStyle.Controls.MultiSelectTreeView
{
    using System.Windows.Controls;

    /// <summary>
    /// Дерево с множественным выбором
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
    }
}
