/*
 * Builds curtain walls with the CurtainWall helper in a fresh document, picks one, and lets
 * CurtainWallComparison narrow the project's walls by a growing list of criteria. It then writes
 * parameters into the checked matches through the comparison's ParameterService. In these cases
 * each added criterion only removes walls from the earlier result: size drops the 8000 mm wall,
 * the grid drops the wall whose upright sits elsewhere or that is flipped, and panels drop the
 * wall with one changed panel. The picked wall comes first in every expected list.
 */
namespace LanleTro.Tests.mprEqualCurtainWalls
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprEqualCurtainWalls;
    using global::mprEqualCurtainWalls.Enum;
    using global::mprEqualCurtainWalls.Model;
    using global::mprEqualCurtainWalls.Service;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Windows.Controls;
    using RenbeRia.Utils;
    using Xunit;

    /// <summary>
    /// mprEqualCurtainWalls on curtain walls 6000 x 3000 mm with a grid line across at 1000 mm and one upright at
    /// 2000 mm from the start. The command stops at its window (WPF), whose context takes the window; the job runs
    /// through the comparison service the context holds (pick the wall, find the equal ones) and the parameter service
    /// its "fill" command calls for each checked wall (the command itself takes the window for its results).
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class EqualCurtainWallsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own application,
        /// document, level and curtain wall type from the constructor.
        /// </summary>
        private readonly UIApplication _uiApp;
        private readonly Document _doc;
        private readonly Level _level;
        private readonly WallType _curtainType;

        public EqualCurtainWallsTests()
        {
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Facade" };
            _level = _doc.AddElement(new Level { Name = "L1" });
            _curtainType = _doc.AddElement(new WallType { Name = "Curtain", Kind = WallKind.Curtain });
            _uiApp.SetActiveDocument(_doc).ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            // The code under test reaches the application through this static, so it has to be set
            // before any command, context or service is made. The shared collection keeps tests
            // that set it from running in parallel.
            RenbeRia.ModPlus.UiApplication = _uiApp;
        }

        [Fact]
        public void CommandStopsAtItsWindowAndTheWallsEqualToThePickedOneAreFoundAndFilled()
        {
            // The four walls share length, height and grid except where named: turned runs along
            // Y, otherGrid has its upright at 3000 mm, and longer is 8000 mm long.
            var source = CurtainWall(new XYZ(0, 0, 0), new XYZ(6000, 0, 0), 2000);
            var turned = CurtainWall(new XYZ(10000, 0, 0), new XYZ(10000, 6000, 0), 2000);
            var otherGrid = CurtainWall(new XYZ(0, 10000, 0), new XYZ(6000, 10000, 0), 3000);
            var longer = CurtainWall(new XYZ(0, 20000, 0), new XYZ(8000, 20000, 0), 2000);
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            // Running the command must end in a FileNotFoundException. From there the test drives
            // the comparison service itself, as the window would.
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));

            // the wall is picked in the model, the search runs in the whole project
            var comparison = new CurtainWallComparison();
            // SelectCurtainWall takes the queued pick, so the id has to be queued before the call.
            _uiApp.ActiveUIDocument.Selection.Picks.Enqueue(source.Id);
            Assert.True(comparison.SelectCurtainWall());
            comparison.Criteria = new List<Criterion> { Criterion.Type, Criterion.OverallSize };
            comparison.FindEqualCurtainWalls(new ButtonWithOptionsArgs(ButtonOption.WholeProject), new ElementApplyFilter());
            // With type and overall size only, longer is left out by its 8000 mm length. Turned
            // matches although it runs along Y, so direction is not part of the size.
            Assert.Equal(new[] { source.Id, turned.Id, otherGrid.Id }, comparison.EqualCurtainWalls.Select(w => w.Wall.Id));

            comparison.Criteria.Add(Criterion.CurtainGrid);
            comparison.FindEqualCurtainWalls(new ButtonWithOptionsArgs(ButtonOption.WholeProject), new ElementApplyFilter());
            // The grid criterion drops otherGrid, whose upright at 3000 mm differs from the picked
            // wall's upright at 2000 mm.
            Assert.Equal(new[] { source.Id, turned.Id }, comparison.EqualCurtainWalls.Select(w => w.Wall.Id));

            // "fill": the mark written into the checked walls, the comment taken from the picked one
            var facade = new ParameterPreparing { ParameterDefinition = new ParameterDefinition("Facade", System.Guid.Empty), CustomTextValue = "F-1" };
            // FindParameter looks the definition up by name among the parameters the service
            // offers. If nothing matches, SelectedParameter stays null, which the next assertion
            // would catch.
            facade.FindParameter(comparison.ParameterService.AvailableParameters);
            Assert.Equal("Facade", facade.SelectedParameter?.Definition.Name);
            var comment = new ParameterPreparing { ParameterDefinition = new ParameterDefinition("Comment", System.Guid.Empty), IsToGetValueFromElement = true };
            comment.FindParameter(comparison.ParameterService.AvailableParameters);
            // Panel count, added with the extra true flag in CurtainWall, must not be offered for
            // filling.
            Assert.DoesNotContain(comparison.ParameterService.AvailableParameters, p => p.Definition.Name == "Panel count");
            // After the grid search the list is source then turned, so only turned is checked and
            // source must keep its empty Facade value.
            comparison.EqualCurtainWalls.Last().IsChecked = true;
            // SetValue changes the model, so both calls run inside one started transaction that is
            // committed afterwards.
            using (var t = new Transaction(_doc, "Fill"))
            {
                t.Start();
                foreach (var wall in comparison.EqualCurtainWalls.Where(w => w.IsChecked))
                {
                    comparison.ParameterService.SetValue(wall.Wall, facade);
                    comparison.ParameterService.SetValue(wall.Wall, comment);
                }

                t.Commit();
            }

            Assert.Equal("F-1", turned.LookupParameter("Facade").AsString());
            // Comment is read from an element rather than typed because IsToGetValueFromElement is
            // set; the expected text is the one CurtainWall gave every wall.
            Assert.Equal("north", turned.LookupParameter("Comment").AsString());
            Assert.Equal(string.Empty, source.LookupParameter("Facade").AsString());
        }

        [Fact]
        public void FlippedWallsAndWallsWithAnotherPanelAreNotEqual()
        {
            var source = CurtainWall(new XYZ(0, 0, 0), new XYZ(6000, 0, 0), 2000);
            var same = CurtainWall(new XYZ(0, 5000, 0), new XYZ(6000, 5000, 0), 2000);
            var flipped = CurtainWall(new XYZ(0, 10000, 0), new XYZ(6000, 10000, 0), 2000);
            // Flip keeps the wall's line, but as the result below requires, it makes the wall
            // unequal by grid.
            flipped.Flip();
            var otherPanel = CurtainWall(new XYZ(0, 15000, 0), new XYZ(6000, 15000, 0), 2000);
            var glass = _doc.AddElement(new PanelType { Name = "Glass" });
            var solid = _doc.AddElement(new PanelType { Name = "Solid" });
            foreach (var wall in new[] { source, same, flipped, otherPanel })
            {
                // Every panel starts as Glass, so the single change on otherPanel is the only
                // panel difference.
                foreach (var panel in wall.CurtainGrid.GetPanelIds())
                    _doc.GetElement(panel).ChangeTypeId(glass.Id);
            }

            // the upper panel after the upright line
            var u = otherPanel.CurtainGrid.GetUGridLineIds().Single();
            var v = otherPanel.CurtainGrid.GetVGridLineIds().Single();
            otherPanel.CurtainGrid.GetPanel(u, v).ChangeTypeId(solid.Id);

            var comparison = new CurtainWallComparison();
            _uiApp.ActiveUIDocument.Selection.Picks.Enqueue(source.Id);
            Assert.True(comparison.SelectCurtainWall());
            comparison.Criteria = new List<Criterion> { Criterion.Type, Criterion.OverallSize, Criterion.CurtainGrid };
            comparison.FindEqualCurtainWalls(new ButtonWithOptionsArgs(ButtonOption.WholeProject), new ElementApplyFilter());
            // Without the panel criterion otherPanel still counts as equal, while flipped is
            // already dropped by the grid.
            Assert.Equal(new[] { source.Id, same.Id, otherPanel.Id }, comparison.EqualCurtainWalls.Select(w => w.Wall.Id));

            comparison.Criteria.Add(Criterion.Panels);
            comparison.FindEqualCurtainWalls(new ButtonWithOptionsArgs(ButtonOption.WholeProject), new ElementApplyFilter());
            // The panel criterion drops otherPanel, whose one Solid panel differs from the
            // all-Glass source.
            Assert.Equal(new[] { source.Id, same.Id }, comparison.EqualCurtainWalls.Select(w => w.Wall.Id));
        }

        /// <summary>
        /// A curtain wall 3000 mm high with a grid line across at 1000 mm and one upright at the distance from its start
        /// </summary>
        private Wall CurtainWall(XYZ startMm, XYZ endMm, double uprightMm)
        {
            // Each wall is built and committed in its own transaction, which the using declaration
            // disposes when the method returns.
            using var t = new Transaction(_doc, "Curtain wall");
            t.Start();
            // Dividing by 304.8 turns millimetres into feet, Revit's internal length unit; a 6000
            // mm end lies at 19.69 ft.
            var start = startMm / 304.8;
            var end = endMm / 304.8;
            var wall = Wall.Create(_doc, Line.CreateBound(start, end), _curtainType.Id, _level.Id, 3000 / 304.8, 0, false, false);
            // The call with true sets the line across at 1000 mm height. The call with false sets
            // the upright at a point uprightMm along the wall's direction: 2000 mm from (0,0,0)
            // toward (6000,0,0) gives x = 6.56 ft.
            wall.CurtainGrid.AddGridLine(true, new XYZ(0, 0, 1000 / 304.8), false);
            wall.CurtainGrid.AddGridLine(false, start + (end - start).Normalize() * (uprightMm / 304.8), false);
            // Every wall gets the same three parameters: Facade empty, Comment north, and Panel
            // count 6 with the extra true flag.
            wall.AddParameter("Facade", StorageType.String, string.Empty, SpecTypeId.String.Text);
            wall.AddParameter("Comment", StorageType.String, "north", SpecTypeId.String.Text);
            wall.AddParameter("Panel count", StorageType.Integer, 6, SpecTypeId.Int.Integer, true);
            t.Commit();
            return wall;
        }
    }
}
