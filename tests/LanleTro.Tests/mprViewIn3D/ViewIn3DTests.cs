namespace LanleTro.Tests.mprViewIn3D
{
    using System.Collections.Generic;
    using System.IO;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprViewIn3D.Model;
    using global::mprViewIn3D.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class ViewIn3DTests
    {
        /// <summary>
        /// The command builds the box around the elements selected before it starts and then opens its window (WPF,
        /// which doesn't run here, and the command's method makes it, so the command can't start here): the test does
        /// what the command does up to the window, then what the window's slider and switch do through the view
        /// model, which calls the section box model.
        /// </summary>
        [Fact]
        public void SelectedWallIsShownInTheUsersThreeDViewInsideASectionBox()
        {
            // the transactions are named from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "v3-D.xml"),
                "<ModPlus><mprViewIn3D><create3D>3D view</create3D><createbounds>Section box</createbounds>" +
                "<ResizeSectionBox>Resize</ResizeSectionBox><toggleSectionBox>Toggle</toggleSectionBox></mprViewIn3D></ModPlus>");
            Language.SetCurrentLanguage("v3-D");
            try
            {
                var uiApp = new UIApplication(new Application { Username = "Tester" });
                var doc = new Document(uiApp.Application);
                var level = doc.AddElement(new Level { Name = "L1" });
                doc.AddElement(new ViewFamilyType { Name = "3D", ViewFamily = ViewFamily.ThreeDimensional });
                var plan = doc.AddElement(new ViewPlan { Name = "Plan L1" });
                var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), level.Id, false);
                var footprint = CurveLoop.Create(new List<Curve>
                {
                    Line.CreateBound(new XYZ(0, -0.25, 0), new XYZ(10, -0.25, 0)),
                    Line.CreateBound(new XYZ(10, -0.25, 0), new XYZ(10, 0.25, 0)),
                    Line.CreateBound(new XYZ(10, 0.25, 0), new XYZ(0, 0.25, 0)),
                    Line.CreateBound(new XYZ(0, 0.25, 0), new XYZ(0, -0.25, 0)),
                });
                wall.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { footprint }, XYZ.BasisZ, 10));
                var uiDoc = uiApp.SetActiveDocument(doc);
                uiDoc.ActiveView = plan;
                uiDoc.Selection.SetElementIds(new List<ElementId> { wall.Id });
                RenbeRia.ModPlus.UiApplication = uiApp;

                // the command up to its window
                var sectionBox = new SectionBox();
                var selectionService = new ElementSelectionService();
                Assert.False(ElementSelectionService.IsUiSelectionEmpty());
                selectionService.GetElements(true, false);
                sectionBox.CreateSectionBox(selectionService.SelectedElements, selectionService.OrientElement);

                var view = Assert.IsType<View3D>(uiDoc.ActiveView);
                Assert.Equal("3D - Tester", view.Name);
                Assert.True(view.IsSectionBoxActive);
                Assert.True(sectionBox.IsSectionBoxActive);
                var box = view.GetSectionBox();
                AssertPoint(new XYZ(-1, -1.25, -1), box.Transform.OfPoint(box.Min));
                AssertPoint(new XYZ(11, 1.25, 11), box.Transform.OfPoint(box.Max));

                // the slider: two steps out grow the box by 2 feet on each side
                sectionBox.BoxScale = 2;
                sectionBox.ResizeSectionBox();
                box = view.GetSectionBox();
                AssertPoint(new XYZ(-3, -3.25, -3), box.Transform.OfPoint(box.Min));

                // the switch: off, then on again with the same box
                sectionBox.IsSectionBoxActive = false;
                sectionBox.ApplySectionBoxActive();
                Assert.False(view.IsSectionBoxActive);
                sectionBox.IsSectionBoxActive = true;
                sectionBox.ApplySectionBoxActive();
                Assert.True(view.IsSectionBoxActive);
                box = view.GetSectionBox();
                AssertPoint(new XYZ(13, 3.25, 13), box.Transform.OfPoint(box.Max));

                // a new box puts the slider back at 0: one step out then grows the new box by 1 foot
                sectionBox.CreateSectionBox(selectionService.SelectedElements, selectionService.OrientElement);
                sectionBox.BoxScale = 1;
                sectionBox.ResizeSectionBox();
                box = view.GetSectionBox();
                AssertPoint(new XYZ(-2, -2.25, -2), box.Transform.OfPoint(box.Min));
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        private static void AssertPoint(XYZ expected, XYZ actual)
        {
            Assert.Equal(expected.X, actual.X, 6);
            Assert.Equal(expected.Y, actual.Y, 6);
            Assert.Equal(expected.Z, actual.Z, 6);
        }
    }
}
