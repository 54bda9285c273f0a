/*
 * Writes a language file with known texts and switches to it, so names, messages and totals can be
 * compared as plain strings; the finally block switches back for other tests. The test places
 * door, window and column instances, flips some, and runs the whole-project search. It checks how
 * MainContext groups the mirrored instances by category, family and flip kind. Then it marks
 * categories for fixing and passes the marked instances to FlippedElementServices. A second search
 * shows that the flipped-back doors are no longer found.
 */
namespace LanleTro.Tests.mprFlipped
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprFlipped.Services;
    using global::mprFlipped.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows.Controls;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class FlippedTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here): the test searches through the window's context
        /// as its "whole project" button does, checks the categories as the tree's check boxes do, and flips back the
        /// checked instances through the service that the context's fix command calls (the command then shows the
        /// results in a window).
        /// </summary>
        [Fact]
        public void MirroredInstancesAreListedByCategoryFamilyAndFlipAndTheCheckedOnesFlipBack()
        {
            // These keys supply the texts the assertions expect: t9 and t10 name the flip groups,
            // msg1 becomes the error of the window that can't flip, and t7 is the message for each
            // instance flipped back.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "fl-FL.xml"),
                "<ModPlus><mprFlipped><t2>Fix</t2><t6>Not fixed</t6><t7>Flipped back</t7><t9>Hand</t9><t10>Facing</t10>" +
                "<msg1>Facing can't flip</msg1><msg2>Hand can't flip</msg2><msg3>In group {0}</msg3></mprFlipped></ModPlus>");
            Language.SetCurrentLanguage("fl-FL");
            try
            {
                var uiApp = new UIApplication(new Application());
                var doc = new Document(uiApp.Application);
                var door = Symbol(doc, "Door", BuiltInCategory.OST_Doors);
                var window = Symbol(doc, "Window", BuiltInCategory.OST_Windows);
                var column = Symbol(doc, "Column", BuiltInCategory.OST_StructuralColumns);
                var facing = Place(doc, door, 0);
                facing.flipFacing();
                var hand = Place(doc, door, 5);
                hand.flipHand();
                var straight = Place(doc, door, 10);
                // The nested door is given the straight door as super component and flipped by
                // hand, yet it is not listed below, so instances inside another family are left
                // out.
                var nested = Place(doc, door, 10);
                nested.SuperComponentId = straight.Id;
                nested.flipHand();
                var fixedWindow = Place(doc, window, 15);
                fixedWindow.flipFacing();
                // This window is mirrored but marked unable to flip facing, so it is listed with
                // an error.
                fixedWindow.CanFlipFacing = false;
                // A mirrored structural column, which the expected category list below leaves out.
                Place(doc, column, 20).flipHand();
                uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
                RenbeRia.ModPlus.UiApplication = uiApp;

                var context = new MainContext();
                context.SearchCommand.Execute(new ButtonWithOptionsArgs(ButtonOption.WholeProject));

                Assert.Equal(new[] { "Doors", "Windows" }, context.Categories.Select(c => c.Name));
                var doors = context.Categories[0];
                // The doors total reads [2] because only the facing and hand doors are listed.
                Assert.Equal("[2] ", doors.TotalInstance);
                var flips = doors.FamilyWrappers.Single().FlipWrappers;
                Assert.Equal(new[] { "Facing", "Hand" }, flips.Select(f => f.Name));
                // Facing lists the door flipped by facing and Hand the door flipped by hand, in
                // that order.
                Assert.Equal(new[] { facing.Id, hand.Id }, flips.SelectMany(f => f.GetElementIds()));
                var windows = context.Categories[1];
                Assert.True(windows.IsCheckBoxVisible);
                Assert.Equal("Facing can't flip", windows.FamilyWrappers.Single().FlipWrappers.Single().ErrorMessage);

                // the category check boxes: the doors are checked down to each instance, the window that can't flip is not
                foreach (var category in context.Categories)
                    category.IsFix = true;
                var checkedInstances = context.Categories
                    .SelectMany(c => c.FamilyWrappers).SelectMany(f => f.FlipWrappers).SelectMany(f => f.FlippedInstances)
                    .Where(i => i.IsFix)
                    .ToList();
                // Gathers the instances whose IsFix ended up true, flattening the category, family
                // and flip groups. The expected ids are just the two listed doors.
                Assert.Equal(new[] { facing.Id, hand.Id }, checkedInstances.Select(i => i.Id));

                var results = new ResultService();
                // Only the checked instances are flipped back, and each adds one item to the
                // results.
                new FlippedElementServices().FixAllFamilies(checkedInstances, results);

                Assert.False(facing.Mirrored);
                Assert.False(hand.Mirrored);
                Assert.True(fixedWindow.Mirrored);
                Assert.Equal(new[] { "Flipped back", "Flipped back" }, results.Items.Select(i => i.Message));
                context.SearchCommand.Execute(new ButtonWithOptionsArgs(ButtonOption.WholeProject));
                // Once flipped back, the doors are no longer mirrored, so only the window is
                // found.
                Assert.Equal(new[] { "Windows" }, context.Categories.Select(c => c.Name));
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        /// <summary>
        /// Each symbol gets its own family of the same name and the given category, which the
        /// search groups by.
        /// </summary>
        private static FamilySymbol Symbol(Document doc, string familyName, BuiltInCategory category)
        {
            var family = doc.AddElement(new Family { Name = familyName });
            return doc.AddElement(new FamilySymbol
            {
                Name = familyName + " 1",
                FamilyId = family.Id,
                Category = doc.Settings.Categories.get_Item(category),
            });
        }

        /// <summary>
        /// Places each instance along X at the given offset as non-structural, so every instance
        /// has its own position.
        /// </summary>
        private static FamilyInstance Place(Document doc, FamilySymbol symbol, double x) =>
            doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), symbol, StructuralType.NonStructural);
    }
}
