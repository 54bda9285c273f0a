/*
 * Builds two in-memory documents under one Application and compares their materials, wall types
 * and view templates through the norroLio services. Each comparison shares a DataCache that
 * supplies the per-document data. Pivot results key their columns and values by each document's
 * GetHashCode.
 */
namespace LanleTro.Tests.norroLio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::norroLio.Enums;
    using global::norroLio.Services;
    using global::norroLio.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which can't open here), whose view models keep the window; the window's
    /// tabs compare through the services and the data cache, as here.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class CompareDocumentsTests
    {
        [Fact]
        public void MaterialsOfTwoDocumentsAreComparedAndTheMissingOnesListed()
        {
            var app = new Application();
            var left = new Document(app) { Title = "Left" };
            var right = new Document(app) { Title = "Right" };
            left.AddElement(new Material { Name = "Concrete", Color = new Color(200, 200, 200) });
            left.AddElement(new Material { Name = "Steel", Color = new Color(50, 50, 50) });
            right.AddElement(new Material { Name = "Concrete", Color = new Color(180, 180, 180) });
            var docs = new List<Document> { left, right };
            var cache = new DataCache();

            var pivot = new MaterialPivotGridService().Build(docs, cache);
            // Columns follow the order of the docs list, one per document, keyed by GetHashCode.
            Assert.Equal(new[] { left.GetHashCode(), right.GetHashCode() }, pivot.Columns.Select(c => c.DocId));
            // Only Concrete exists in both documents, so it is the only row.
            Assert.All(pivot.Rows, r => Assert.Equal("Concrete", r.Name));
            // Its colours, 200 grey against 180 grey, mark that row as differing.
            var differing = Assert.Single(pivot.Rows, r => r.IsDiff);
            Assert.NotEqual(differing.Values[left.GetHashCode()], differing.Values[right.GetHashCode()]);

            var missing = new MissingItemsService().Build(docs, cache, MissingItemType.Material);
            // Missing-item rows cover every material name found in either document.
            Assert.Equal(new[] { "Concrete", "Steel" }, missing.Rows.Select(r => r.Name));
            // For Steel the values are present in left (true) and absent in right (false), in
            // document order.
            Assert.Equal(new[] { true, false }, missing.Rows[1].Values.Values);
        }

        [Fact]
        public void TypesInEveryDocumentAreComparedByTheirParameters()
        {
            var app = new Application();
            var left = new Document(app);
            var right = new Document(app);
            WallType(left, "W1", 0.5, "A");
            WallType(left, "W2", 0.5, "A");
            WallType(right, "W1", 0.75, "A");
            var cache = new DataCache();

            // Only W1 exists in both documents, so W2, which is only in left, gives no compare
            // item.
            var items = CompareTypeItemsViewModel.CreateCompareTypeItems(new[] { cache.GetElementTypes(left), cache.GetElementTypes(right) });

            var w1 = Assert.Single(items);
            Assert.Equal("W1", w1.TypeName);
            // Width 0.5 against 0.75 is the single difference, while Mark is "A" in both.
            Assert.Equal(1, w1.CountDifferences);
            var width = Assert.Single(w1.CompareParameters, p => p.IsDifferent);
            Assert.Equal("Width", width.Name);
            Assert.False(w1.CompareParameters.Single(p => p.Name == "Mark").IsDifferent);
        }

        [Fact]
        public void ViewTemplatesDifferWhenAWorksetUsesTheGlobalSettingInOneAndIsVisibleInTheOther()
        {
            // the language file that ships with the API library names the workset visibilities
            var languageFile = Path.Combine(Constants.LanguagesDirectory, Language.DefaultLanguageName + ".xml");
            // The shipped language file is copied over any existing one and deleted in finally.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Languages", Language.DefaultLanguageName + ".xml"), languageFile, true);
            try
            {
                var app = new Application();
                var docs = new List<Document> { new Document(app) { IsWorkshared = true }, new Document(app) { IsWorkshared = true } };
                // Document i's template gets visibilities[i] for its "Walls" workset.
                var visibilities = new[] { WorksetVisibility.UseGlobalSetting, WorksetVisibility.Visible };
                for (var i = 0; i < docs.Count; i++)
                {
                    var workset = Workset.Create(docs[i], "Walls");
                    docs[i].AddElement(new ViewPlan { Name = "Plan template", IsTemplate = true }).SetWorksetVisibility(workset.Id, visibilities[i]);
                }

                var pivot = new ViewTemplatePivotGridService().Build(docs, new DataCache());

                // UseGlobalSetting in one template against Visible in the other makes the
                // workset-visibility row differ.
                Assert.True(Assert.Single(pivot.Rows, r => r.RowsFilter == RowsFilter.WorksetVisibility).IsDiff);
            }
            finally
            {
                File.Delete(languageFile);
            }
        }

        /// <summary>
        /// Adds a wall type carrying a Double Width and a String Mark parameter, which are the
        /// values the type comparison reads.
        /// </summary>
        private static void WallType(Document doc, string name, double width, string mark)
        {
            var type = doc.AddElement(new WallType { Name = name });
            type.AddParameter("Width", StorageType.Double, width);
            type.AddParameter("Mark", StorageType.String, mark);
        }
    }
}
