namespace LanleTro.Tests.mprCommands
{
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.UI;
    using Autodesk.Windows;
    using DotNetKit.Windows.Controls;
    using global::mprCommands.Models;
    using global::mprCommands.Services;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The panel, window and search box of the add-in are WPF, and so are its ribbon scan's shortcuts watcher and its
    /// cache of recent and favourite commands (they follow WPF's dispatcher and command manager): the test builds the
    /// commands from ribbon buttons as the scan does, then searches and runs them as the panel does.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class CommandsTests
    {
        [Fact]
        public void RibbonButtonsAreFoundByTheirNamesOrderedByUseAndPostedToRevit()
        {
            var uiApp = new UIApplication(new Application());
            RenbeRia.ModPlus.UiApplication = uiApp;
            var panel = new Autodesk.Windows.RibbonPanel { Source = { Title = "Build" } };
            var wall = new RibbonCommandItem { Id = "ID_OBJECTS_WALL", Text = "Wall", ToolTip = new RibbonToolTip { Title = "Wall (WA)" } };
            var wallByFace = new RibbonCommandItem { Id = "ID_OBJECTS_WALL_BY_FACE", Text = "Wall by\nFace", ToolTip = new RibbonToolTip { Title = "Wall by Face", Command = "Ctrl+F9" } };
            var properties = new RibbonCommandItem { Id = "ID_PROPERTIES", Text = "Properties", ToolTip = new RibbonToolTip { Title = "Properties (New)" } };
            var commands = new[] { wall, wallByFace, properties }
                .Select(b => new CommandInfo(new RibbonButtonInfo(b, panel, null), RevitCommandId.LookupCommandId(b.Id)))
                .ToList();

            // the search box: by name, in any case, texts of several lines as one
            var filter = AutoCompleteComboBoxSetting.Default.GetFilter("WALL B");
            Assert.Equal(new[] { "Wall by Face" }, commands.Where(c => filter(c)).Select(c => c.Button.Name));
            Assert.Equal(new[] { "Wall", "Wall by Face" }, commands.Where(c => c.CanShow("wa")).Select(c => c.Button.Name));
            Assert.True(commands[0].CanComplete("wa"));
            Assert.False(commands[0].CanComplete("wall"));

            // the shortcuts shown beside them, taken from the buttons' tool tips
            Assert.Equal(new[] { "WA", "Ctrl+F9", string.Empty }, new[] { wall, wallByFace, properties }.Select(ShortcutsService.GetShortcutFromToolTip));

            // the list: the most used first, then by name
            commands[2].Weight = 3;
            Assert.Equal(new[] { "Properties", "Wall", "Wall by Face" }, commands.OrderBy(c => c, new CommandWeightComparer()).Select(c => c.Button.Name));

            // only the commands that Revit lets post run
            commands[0].Run(false);
            commands[2].Run(false);
            Assert.Equal("ID_PROPERTIES", uiApp.PostedCommands.Single().Name);
        }
    }
}
