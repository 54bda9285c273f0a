// Stand-in of AvalonDock: the docking manager, the control at the root of a docked layout.
namespace Xceed.Wpf.AvalonDock
{
    using System.Windows.Controls;

    /// <summary>
    /// The root control of a docked layout
    /// </summary>
    public class DockingManager : Control
    {
    }
}
