/*
 * Gives built-in mode a lazily built view of all ribbon commands, sorted by descending weight.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using mprCommands.Models;

namespace mprCommands.Contexts;

public class BuiltInModeContext : BaseContext
{
    private ICollectionView _commands;

    /// <summary>
    /// The list is copied on first access, so commands added later are not included.
    /// </summary>
    public ICollectionView Commands => _commands ??= new ListCollectionView(App.RibbonManager.AllCommands.ToList())
    {
        CustomSort = new CommandWeightComparer()
    };
}
