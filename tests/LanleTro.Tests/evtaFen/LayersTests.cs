/*
 * Builds the text that the evtaFen commands write into a type parameter from a wall type's layers,
 * together with each layer's volume in a given wall. TypeStructureWrapper reads the template and
 * result parameters and then builds the text. It keeps the template's header line and lists the
 * chosen layers by 1-based index with letter or number prefixes. TypeVolumeWrapper multiplies each
 * layer's thickness by the wall's area. A wrapper's status shows changes that will be written only
 * once Update is set.
 */
namespace LanleTro.Tests.evtaFen
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::evtaFen.Enum;
    using global::evtaFen.Model;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// Both commands open their windows (WPF, which can't open here), and the windows' contexts keep the window and
    /// a WPF view of the types; the test builds the types' texts as the contexts do when they load the types.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class LayersTests
    {
        [Fact]
        public void LayersOfTheTypeAreListedByItsTemplateWithLetterNumbers()
        {
            var doc = new Document(new Application());
            var type = WallType(doc);
            // The text after "^" is the header, and [2,3,1] lists the layers by 1-based position
            // in that order: brick, film, plaster.
            type.AddParameter("Template", StorageType.String, "^Wall W1:\r\n[2,3,1]");
            type.AddParameter("Result", StorageType.String, string.Empty);
            var settings = new SettingsContext
            {
                TemplateParameter = "Template",
                ResultTypeParameter = "Result",
                UseNumbering = true,
                ListNumberFormat = ListNumberFormat.RusAlphabetLowerCase,
                ListNumberSeparator = ". ",
                FormatStandardLayer = "{0} - {1} mm",
                FormatZeroLayer = "{0}",
            };

            var wrapper = new TypeStructureWrapper(type, type.GetCompoundStructure(), 0);
            wrapper.ReadParameters(settings, true, true, true);
            wrapper.BuildData(settings, new Dictionary<ElementId, string>());

            Assert.True(wrapper.HasRequiredParameters);
            // The numbering uses lower-case Russian letters а, б, в with ". " between. The
            // zero-thickness film takes FormatZeroLayer and shows only its name.
            Assert.Equal("Wall W1:\r\nа. Brick - 250 mm\r\nб. Film\r\nв. Plaster - 20 mm", wrapper.NewResultParameterValue);
            Assert.Equal(TypeStatus.HasChangesAndNotBeUpdated, wrapper.Status);
            wrapper.Update = true;
            // The status moves from "not updated" to "will be updated" only once Update is set.
            Assert.Equal(TypeStatus.HasChangesAndWillBeUpdated, wrapper.Status);

            // without a template: every layer in order, numbered
            wrapper.TemplateParameterValue = string.Empty;
            settings.ListNumberFormat = ListNumberFormat.Number;
            wrapper.BuildData(settings, new Dictionary<ElementId, string>());
            // With no template every layer is listed in structure order, numbered 1, 2, 3.
            Assert.Equal("1. Plaster - 20 mm\r\n2. Brick - 250 mm\r\n3. Film", wrapper.NewResultParameterValue);
        }

        [Fact]
        public void VolumesOfTheLayersFollowTheAreaOfTheWallAndTheRoundedThickness()
        {
            var doc = new Document(new Application());
            var type = WallType(doc);
            var level = doc.AddElement(new Level { Name = "L1" });
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
            // The area is given in square feet, 10 / 0.3048², which is 10 m².
            wall.AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, 10 / (0.3048 * 0.3048), SpecTypeId.Area);
            var settings = new VolumeSettingsContext { Format = "{0}: {1} m3 ({2} mm)", RoundType = RoundType.Centimeter };

            var wrapper = new TypeVolumeWrapper(type, type.GetCompoundStructure(), 1);
            wrapper.ReadParameters(settings, true);
            wrapper.BuildData(settings, new Dictionary<ElementId, string>(), wall);

            // Volumes are thickness times area: 0.02 m × 10 m² = 0.2 m³ and 0.25 m × 10 m² = 2.5
            // m³, while the film gives 0. Replace makes the check independent of the culture's
            // decimal separator.
            Assert.Equal("Plaster: 0.2 m3 (20 mm)\r\nBrick: 2.5 m3 (250 mm)\r\nFilm: 0 m3 (0 mm)", wrapper.ResultExample.Replace(',', '.'));
        }

        private static WallType WallType(Document doc)
        {
            var plaster = doc.AddElement(new Material { Name = "Plaster" });
            var brick = doc.AddElement(new Material { Name = "Brick" });
            var film = doc.AddElement(new Material { Name = "Film" });
            var structure = new CompoundStructure();
            // The layers are plaster 20 mm, brick 250 mm and film 0 mm, in that order, converted
            // from millimetres to feet.
            structure.SetLayers(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer(20 / 304.8, MaterialFunctionAssignment.Finish1, plaster.Id),
                new CompoundStructureLayer(250 / 304.8, MaterialFunctionAssignment.Structure, brick.Id),
                new CompoundStructureLayer(0, MaterialFunctionAssignment.Membrane, film.Id),
            });
            var type = doc.AddElement(new WallType { Name = "W1" });
            type.SetCompoundStructure(structure);
            return type;
        }
    }
}
