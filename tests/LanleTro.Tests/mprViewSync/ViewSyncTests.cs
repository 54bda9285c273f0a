/*
 * Tests the view wrapper XView on a single document in two steps. First, CopyCropBox copies one
 * plan's crop shape and annotation offset to a second plan whose crop box is hidden and whose
 * temporary view properties are on. Second, SetSectionBb copies one 3D view's section box to
 * another. Plan gives each plan its own annotation crop flag, so the checks can show that the
 * target keeps its own value. The section box call needs its transaction name from a language
 * file, so the language is switched around that call only and restored in finally.
 */
namespace LanleTro.Tests.mprViewSync
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprViewSync;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// The add-in's part in the first commit is its view wrapper (the synchronizing that would use it isn't there):
    /// the crop of one view copied to another keeps the other's crop visibility unless asked, and the section box of
    /// a 3D view goes to another 3D view.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ViewSyncTests
    {
        [Fact]
        public void CropShapeAndSectionBoxAreCopiedToTheOtherView()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            // The source plan's annotation crop is on (1) and the target's is off (0); with false
            // passed to the copy, the target should still show 0 afterwards.
            var source = Plan(doc, "Source", 1);
            var target = Plan(doc, "Target", 0);
            // The target starts with its crop box hidden and with a template in temporary mode,
            // and the checks after the copy look for both of these.
            target.CropBoxVisible = false;
            var template = doc.AddElement(new ViewPlan { Name = "Template", IsTemplate = true });
            target.EnableTemporaryViewPropertiesMode(template.Id);
            var shape = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(30, 0, 0)),
                Line.CreateBound(new XYZ(30, 0, 0), new XYZ(30, 20, 0)),
                Line.CreateBound(new XYZ(30, 20, 0), new XYZ(0, 20, 0)),
                Line.CreateBound(new XYZ(0, 20, 0), new XYZ(0, 0, 0)),
            });
            var sourceShape = source.GetCropRegionShapeManager();
            sourceShape.SetCropShape(shape);
            sourceShape.TopAnnotationCropOffset = 0.5;
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = target;
            RenbeRia.ModPlus.UiApplication = uiApp;

            // Single throws unless exactly one open UI view has the target's id; the wrapper is
            // disposed right after the copy.
            using (var xView = new XView(uiDoc.GetOpenUIViews().Single(v => v.ViewId == target.Id), target))
                xView.CopyCropBox(source, target, false);

            var targetShape = target.GetCropRegionShapeManager();
            // Assert.Same requires the target to hold the very same CurveLoop instance, not an
            // equal copy.
            Assert.Same(shape, targetShape.GetCropShape().Single());
            Assert.Equal(0.5, targetShape.TopAnnotationCropOffset);
            Assert.False(target.CropBoxVisible);
            Assert.Equal(0, target.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).AsInteger());
            // the temporary view properties come back with the template they had
            Assert.True(target.IsTemporaryViewPropertiesModeEnabled());
            Assert.Equal(template.Id.Value, target.GetTemporaryViewPropertiesId().Value);

            // the section box transaction is named from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "vs-VS.xml"),
                "<ModPlus><mprViewSync><h7>Section box</h7></mprViewSync></ModPlus>");
            Language.SetCurrentLanguage("vs-VS");
            // The box runs from (-1,-2,-3) to (4,5,6), and only its Max is compared at the end.
            var box = new BoundingBoxXYZ { Min = new XYZ(-1, -2, -3), Max = new XYZ(4, 5, 6) };
            var source3D = doc.AddElement(new View3D { Name = "3D 1" });
            source3D.SetSectionBox(box);
            var target3D = doc.AddElement(new View3D { Name = "3D 2" });
            uiDoc.ActiveView = target3D;
            var xTarget = new XView(uiDoc.GetOpenUIViews().Single(v => v.ViewId == target3D.Id), target3D);
            try
            {
                xTarget.SetSectionBb(new XView(uiDoc.GetOpenUIViews().Single(v => v.ViewId == target.Id), source3D));
            }
            finally
            {
                // Resetting the language in finally keeps other tests in the collection on the
                // default language even if the copy throws.
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }

            // IsAlmostEqualTo compares the corners with a tolerance instead of requiring exact
            // equality.
            Assert.True(target3D.GetSectionBox().Max.IsAlmostEqualTo(box.Max));
        }

        /// <summary>
        /// The annotation crop flag is added as an integer parameter: 1 means on and 0 means off.
        /// </summary>
        private static ViewPlan Plan(Document doc, string name, int annotationCrop)
        {
            var view = doc.AddElement(new ViewPlan { Name = name });
            view.AddParameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE, StorageType.Integer, annotationCrop);
            return view;
        }
    }
}
