namespace LanleTro.Tests.mprMaterialManager
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::mprMaterialManager.DataContexts;
    using global::mprMaterialManager.Utils;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command opens a modeless window (WPF, which doesn't run here), and the add-in's material wrapper, which its
    /// context, lists, property editing, replacing and presets all hold, keeps its colours as WPF colours, so it can't
    /// load here either (nor can a preset be written: the serializer looks at the preset's constructor that takes the
    /// wrapper): the tests reach the rules under it, which materials an element uses, and the saved presets with the
    /// dialog that picks one.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class MaterialManagerTests
    {
        [Fact]
        public void AnElementUsesItsOwnMaterialsAndThoseOfItsMaterialParametersOnce()
        {
            var doc = new Document(new Application());
            var brick = doc.GetElement(Material.Create(doc, "Brick"));
            var glass = doc.GetElement(Material.Create(doc, "Glass"));
            var wall = doc.AddElement(new Wall());
            wall.Materials[brick.Id] = (80, 20);
            wall.AddParameter("Finish", StorageType.ElementId, glass.Id, SpecTypeId.Reference.Material);
            wall.AddParameter("Core", StorageType.ElementId, brick.Id, SpecTypeId.Reference.Material);
            wall.AddParameter("Lining", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.Material);
            wall.AddParameter("Host", StorageType.ElementId, doc.AddElement(new Level()).Id);

            Assert.Equal(new[] { brick.Id, glass.Id }, MaterialUtils.GetAllMaterialIds(wall).OrderBy(i => i.Value));
            Assert.Equal(new[] { glass.Id, brick.Id }, MaterialUtils.GetMaterialIdsFromParameters(wall));
        }

        [Fact]
        public void SavedPresetsAreListedByNameAndTheLoadDialogFindsThemByText()
        {
            var presets = new PresetsContext();
            Directory.CreateDirectory(presets.StoragePath);
            var red = Path.Combine(presets.StoragePath, "Red brick.xml");
            var clear = Path.Combine(presets.StoragePath, "Clear glass.xml");
            File.WriteAllText(red, "<MaterialPreset><Name>Red brick</Name><Description>Facing</Description><MaterialClass>Masonry</MaterialClass></MaterialPreset>");
            File.WriteAllText(clear, "<MaterialPreset><Name>Clear glass</Name><MaterialClass>Glass</MaterialClass></MaterialPreset>");
            try
            {
                var infos = presets.GetPresetInfos().ToList();
                Assert.Equal(new[] { "Clear glass", "Red brick" }, infos.Select(p => p.Name));
                Assert.Equal(new[] { clear, red }, infos.Select(p => p.FileName));

                // the search looks in names and descriptions; a selection that it hides is dropped
                LoadPresetContext accepted = null;
                var context = new LoadPresetContext(c => accepted = c, () => { }, p => File.Delete(p.FileName), infos);
                context.SelectedPreset = context.Presets[0];
                context.SearchValue = "FACING";
                Assert.Equal(new[] { false, true }, context.Presets.Select(p => p.IsVisible));
                Assert.Null(context.SelectedPreset);
                Assert.False(context.AcceptCommand.CanExecute(null));
                context.SelectedPreset = context.Presets[1];
                context.AcceptCommand.Execute(null);
                Assert.Same(context, accepted);
            }
            finally
            {
                File.Delete(red);
                File.Delete(clear);
            }
        }
    }
}
