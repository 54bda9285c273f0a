/*
 * Posts three warnings on four walls and reads them back through WarningsService.Read into one
 * messages collection and one categories collection. The filter, the exception and the later reads
 * all reuse those same two collections. Each step checks what a fresh read or filter pass leaves
 * in them. The language file and current language are set first and reset in the finally block.
 */
namespace LanleTro.Tests.mprWarningViewer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::mprWarningViewer.Models;
    using global::mprWarningViewer.Services;
    using global::mprWarningViewer.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here), whose context keeps its settings' colours as WPF
    /// colours: the test reads the warnings as the context does, with its exceptions and filter, and deletes an
    /// element through the service its delete button calls.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class WarningViewerTests
    {
        /// <summary>
        /// Each posted warning carries one of these two distinct definition ids; nothing here
        /// depends on their values.
        /// </summary>
        private static readonly FailureDefinitionId Overlap = new FailureDefinitionId(new Guid("9d6ac6b6-5c5a-4a7e-9c54-0c1a2f1f0001"));
        private static readonly FailureDefinitionId Duplicate = new FailureDefinitionId(new Guid("9d6ac6b6-5c5a-4a7e-9c54-0c1a2f1f0002"));

        [Fact]
        public void WarningsAreGroupedByTextLeftOutByExceptionsFilteredAndGoneWithTheirElements()
        {
            // A small language file with a single t0 entry is written and made current, so text
            // lookups during the run resolve from it.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "wv-WV.xml"), "<ModPlus><mprWarningViewer><t0>Delete</t0></mprWarningViewer></ModPlus>");
            Language.SetCurrentLanguage("wv-WV");
            try
            {
                var doc = new Document(new Application());
                var level = doc.AddElement(new Level { Name = "L1" });
                var walls = Enumerable.Range(0, 4)
                    .Select(i => Wall.Create(doc, Line.CreateBound(new XYZ(0, i, 0), new XYZ(10, i, 0)), level.Id, false))
                    .ToList();
                // The warnings are posted inside a committed transaction so that they stay in the
                // document for WarningsService.Read to find.
                using (var t = new Transaction(doc, "Model"))
                {
                    t.Start();
                    doc.PostFailure(Warning(Overlap, "Walls overlap", walls[0], walls[1]));
                    doc.PostFailure(Warning(Overlap, "Walls overlap", walls[2], walls[3]));
                    doc.PostFailure(Warning(Duplicate, "Identical marks", walls[1], walls[3]));
                    t.Commit();
                }

                // The exception context starts from a new ExceptionData, so the first read keeps
                // all three warnings.
                var exceptions = new ExceptionContext(new ExceptionData());
                var messages = new ObservableCollection<FailureMessageWrapper>();
                var categories = new ObservableCollection<FailureMessageCategory>();
                WarningsService.Read(doc, exceptions, messages, categories);
                // Warnings are grouped by text: the two overlap warnings share one category with 2
                // wrappers, and the marks warning stands alone with 1.
                Assert.Equal(new[] { ("Identical marks", 1), ("Walls overlap", 2) }, categories.Select(c => (c.Description, c.FailureMessageWrappers.Count)));
                // The first overlap wrapper lists its failing elements in the order they were
                // posted, walls 0 then 1.
                Assert.Equal(new[] { walls[0].Id, walls[1].Id }, categories[1].FailureMessageWrappers[0].Elements.Select(e => e.Id));

                // the filter: one check box a text; unchecked texts are hidden with their groups
                var filter = new FilterContext(messages, categories);
                filter.LoadFilters();
                filter.FiltersMessageWrapper.Single(f => f.Description == "Walls overlap").IsChecked = false;
                filter.ApplyFilter();
                // Visibility follows category order: "Identical marks" stays shown and the
                // unchecked "Walls overlap" group is hidden.
                Assert.Equal(new[] { true, false }, categories.Select(c => c.IsVisible));

                // an exception by text leaves those warnings out
                exceptions.AddExceptionCommand.Execute(new ExceptionItem("IDENTICAL", Guid.Empty));
                // After re-reading, the exception text "IDENTICAL" drops the "Identical marks"
                // warning, which shows the match ignores case.
                WarningsService.Read(doc, exceptions, messages, categories);
                Assert.Equal(new[] { "Walls overlap" }, categories.Select(c => c.Description));

                // deleting an element takes it out of its warning, and its warnings out of the model
                var element = categories[0].FailureMessageWrappers[0].Elements[0];
                // The delete service marks the wrapper as deleted and takes it out of its warning,
                // leaving walls[1] there.
                DeleteService.Delete(element.Id, doc, element);
                Assert.True(element.IsDeleted);
                Assert.Equal(new[] { walls[1].Id }, categories[0].FailureMessageWrappers[0].Elements.Select(e => e.Id));
                // The overlap warning on walls 0 and 1 has left the model, and the marks warning
                // is still excluded, so one message remains, on walls 2 and 3.
                WarningsService.Read(doc, exceptions, messages, categories);
                Assert.Equal(new[] { walls[2].Id, walls[3].Id }, messages.Single().Elements.Select(e => e.Id));
            }
            finally
            {
                // The default language is restored even on failure, so other tests in the
                // collection don't read wv-WV.
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        /// <summary>
        /// Builds a warning-severity message with the given text, whose failing element ids follow
        /// the argument order.
        /// </summary>
        private static FailureMessage Warning(FailureDefinitionId id, string text, params Element[] elements) =>
            new FailureMessage(id).Describe(FailureSeverity.Warning, text).SetFailingElements(elements.Select(e => e.Id).ToList());
    }
}
