/*
 * Drag-and-drop handler for the favorite commands list. A drag is accepted only when it carries a
 * CommandInfo and is dropped on the same control it started from. Each completed drop saves
 * App.CommandsCache so the new order is stored.
 */
extern alias DragDrop;
using System.Windows;
using mprCommands.Models;
using DragDrop::ModPlus.GongSolutions.Wpf.DragDrop;

namespace mprCommands.UI
{
    public class FavoriteCommandsDropHandler : DefaultDropHandler
    {
        public override void DragOver(IDropInfo dropInfo)
        {
            if (!(dropInfo.Data is CommandInfo)
                || dropInfo.DragInfo?.VisualSource != dropInfo.VisualTarget)
            {
                dropInfo.Effects = DragDropEffects.None;
                // Clearing the adorner hides the insertion marker while a drag is rejected.
                dropInfo.DropTargetAdorner = null;
            }
            else
            {
                base.DragOver(dropInfo);
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public override void Drop(IDropInfo dropInfo)
        {
            base.Drop(dropInfo);
            App.CommandsCache.Save();
        }
    }
}
