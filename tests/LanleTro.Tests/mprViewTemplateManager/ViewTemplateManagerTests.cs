namespace LanleTro.Tests.mprViewTemplateManager
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprViewTemplateManager.Models;
    using global::mprViewTemplateManager.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class ViewTemplateManagerTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) on a context whose panel shows one value for
        /// the selected templates (a hint where they differ) and writes an edited value to each; its "apply" button
        /// writes the changed templates to the model in one transaction: the test goes through the common value and
        /// the templates as the panel and the button do.
        /// </summary>
        [Fact]
        public void ValueEditedForTheSelectedTemplatesIsWrittenToEachOfThem()
        {
            var doc = Model();
            var first = Template(doc, "Plan A", cutOffsetMm: 1200);
            var second = Template(doc, "Plan B", cutOffsetMm: 1500);
            var data = new DocumentData(doc);
            var templates = new List<ViewTemplateWrapper> { new (first, data), new (second, data) };

            var cutOffset = new CommonValue<double?>(t => t.CutPlaneOffset, (t, v) => t.CutPlaneOffset = v, null, () => false);
            cutOffset.Refresh(templates);
            Assert.True(cutOffset.IsDifferent);
            cutOffset.Value = 1100;
            templates[1].SetParamControlled(new ElementId(BuiltInParameter.VIEW_DETAIL_LEVEL), false);
            Assert.True(templates.All(t => t.IsChanged));

            using (var transaction = new Transaction(doc, "Apply"))
            {
                transaction.Start();
                foreach (var template in templates.Where(t => t.IsChanged))
                    template.SetValue(new ResultService());
                transaction.Commit();
            }

            Assert.All(new[] { first, second }, v => Assert.Equal(1100 / 304.8, v.GetViewRange().GetOffset(PlanViewPlane.CutPlane), 9));
            Assert.Equal(new[] { new ElementId(BuiltInParameter.VIEW_DETAIL_LEVEL) }, second.GetNonControlledTemplateParameterIds());
            Assert.DoesNotContain(templates, t => t.IsChanged);

            // a change rejected before "apply" comes back to the model's value
            templates[0].Name = "Plan C";
            templates[0].RejectChanges();
            Assert.Equal("Plan A", templates[0].Name);
            Assert.False(templates[0].IsChanged);
        }

        /// <summary>
        /// "Paste settings" copies the chosen parameters of the copied template to the selected ones, with the
        /// source's controlled flags, and leaves the source's own flags as they were.
        /// </summary>
        [Fact]
        public void PastedSettingsCopyTheChosenParametersAndFlags()
        {
            var doc = Model();
            var source = Template(doc, "Source", 1200);
            source.Scale = 50;
            source.SetNonControlledTemplateParameterIds(new List<ElementId> { new (BuiltInParameter.VIEW_DETAIL_LEVEL) });
            var target = Template(doc, "Target", 1200);
            var data = new DocumentData(doc);
            var scale = new ElementId(BuiltInParameter.VIEW_SCALE);
            var detailLevel = new ElementId(BuiltInParameter.VIEW_DETAIL_LEVEL);

            var count = CopySettingsService.Apply(
                new ViewTemplateWrapper(source, data),
                new[] { new ViewTemplateWrapper(target, data) },
                new[] { scale, detailLevel },
                true,
                new ResultService());

            Assert.Equal(1, count);
            Assert.Equal(50, target.Scale);
            Assert.Equal(new[] { detailLevel }, target.GetNonControlledTemplateParameterIds());
            Assert.Equal(new[] { detailLevel }, source.GetNonControlledTemplateParameterIds());
        }

        private static Document Model()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            RenbeRia.ModPlus.UiApplication = uiApp;
            return doc;
        }

        private static ViewPlan Template(Document doc, string name, double cutOffsetMm)
        {
            var view = doc.AddElement(new ViewPlan { Name = name, IsTemplate = true });
            view.AddParameter(BuiltInParameter.VIEW_SCALE, StorageType.Integer, 100);
            var range = view.GetViewRange();
            range.SetOffset(PlanViewPlane.CutPlane, cutOffsetMm / 304.8);
            view.SetViewRange(range);
            return view;
        }
    }
}
