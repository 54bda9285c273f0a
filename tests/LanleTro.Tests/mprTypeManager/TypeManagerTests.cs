namespace LanleTro.Tests.mprTypeManager
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprTypeManager.Models;
    using global::mprTypeManager.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class TypeManagerTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) on a context that lists the types through the
        /// Revit service and, for the selected types, one row a parameter that they share, whose cell writes the
        /// value to each of them: the test goes through the service and the rows as the table does, then accepts.
        /// </summary>
        [Fact]
        public void SharedParameterOfSelectedTypesIsEditedInOneCellAndWrittenInDisplayUnits()
        {
            // the transaction is named from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "tm-TM.xml"),
                "<ModPlus><mprTypeManager><tr1>Type values</tr1><t4>*different*</t4></mprTypeManager></ModPlus>");
            Language.SetCurrentLanguage("tm-TM");
            try
            {
                Run();
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        private static void Run()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var family = doc.AddElement(new Family { Name = "Door" });
            var narrow = Type(doc, family, "900", 900);
            var wide = Type(doc, family, "1000", 1000);
            doc.Create.NewFamilyInstance(XYZ.Zero, narrow, StructuralType.NonStructural);
            doc.Create.NewFamilyInstance(new XYZ(5, 0, 0), narrow, StructuralType.NonStructural);
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            RenbeRia.ModPlus.UiApplication = uiApp;

            var service = new RevitServices();
            var types = service.GetTypesItems().Where(t => t.FamilyName == "Door").OrderBy(t => t.Id.Value).ToList();
            Assert.Equal(new[] { 2, 0 }, types.Select(t => t.CountInstance));

            // the rows of the selection: a parameter that all selected types have, with the values of each
            var rows = types[0].ParamItems.Select(p => new SummaryParameter(p)).ToList();
            foreach (var paramItem in types[1].ParamItems)
                Assert.Contains(rows, r => r.TryAdd(paramItem));
            var mark = rows.Single(r => r.Name == "Mark");
            Assert.False(mark.IsDifferent);
            Assert.Equal("D", mark.StringValue);
            var width = rows.Single(r => r.Name == "Width");
            Assert.True(width.IsDifferent);
            Assert.Equal(0, width.DoubleValue);
            Assert.Equal("*different*", width.DisplayValue);

            width.DoubleValue = 1200;
            Assert.False(width.IsDifferent);
            Assert.True(types.All(t => t.IsChanged));
            service.SetValuesFromParameters();

            Assert.Equal(1200 / 304.8, narrow.LookupParameter("Width").AsDouble(), 9);
            Assert.Equal(1200 / 304.8, wide.LookupParameter("Width").AsDouble(), 9);
            Assert.DoesNotContain(types, t => t.IsChanged);
        }

        private static FamilySymbol Type(Document doc, Family family, string name, double widthMm)
        {
            var symbol = doc.AddElement(new FamilySymbol
            {
                Name = name,
                FamilyId = family.Id,
                Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors),
            });
            symbol.AddParameter("Width", StorageType.Double, widthMm / 304.8, SpecTypeId.Length);
            symbol.AddParameter("Mark", StorageType.String, "D");
            return symbol;
        }
    }
}
