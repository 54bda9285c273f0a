/*
 * Tests of the RenbeRia library: its element filter on a wall that has a Mark parameter, and
 * DefaultButtonAvailability and the selection monitor as they follow the active document through
 * idle events.
 */
namespace LanleTro.Tests.Revit
{
    using System.Collections.Generic;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;
    using RenbeRia.Enums;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class RenbeRiaTests
    {
        [Fact]
        public void FilterMatchesCategoryAndParameterConditionsAsCombined()
        {
            var doc = new Document(new Application());
            var wall = doc.AddElement(new Wall());
            wall.AddParameter("Mark", StorageType.String, "W-12");
            var filter = new ElementApplyFilter();
            filter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Walls));
            // StringValues holds alternatives split on ';', and W-12 begins with the second one.
            filter.EqualityParameters.Add(new EqualityParameterValue
            {
                Name = "Mark", EqualityType = ParameterEqualityType.BeginWith, StringValues = "D-;W-"
            });

            Assert.True(filter.IsMatch(wall));
            // Equals needs the whole value to equal D- or W-, so the condition fails, while the
            // category still matches.
            filter.EqualityParameters[0].EqualityType = ParameterEqualityType.Equals;
            Assert.False(filter.IsMatch(wall));
            // With Or, the matching category alone is enough.
            filter.AndOr = AndOr.Or;
            Assert.True(filter.IsMatch(wall));
        }

        [Fact]
        public void AvailabilityAndSelectionMonitorFollowTheActiveDocument()
        {
            var uiApplication = new UIApplication(new Application());
            RenbeRia.ModPlus.UiControlledApplication = new UIControlledApplication(uiApplication);
            // With no active document, the call fails when the second argument is true and passes
            // when it is false.
            Assert.False(DefaultButtonAvailability.IsCommandAvailable(uiApplication, true));
            Assert.True(DefaultButtonAvailability.IsCommandAvailable(uiApplication, false));

            var doc = new Document(uiApplication.Application);
            var wall = doc.AddElement(new Wall());
            var uiDocument = uiApplication.SetActiveDocument(doc);
            // Even with an active document, this call reports the command as unavailable.
            Assert.False(DefaultButtonAvailability.IsCommandAvailable(uiApplication, true, false, false, true));
            var changes = new List<int>();
            RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged += (_, e) => changes.Add(e.SelectedElementIds.Count);

            // The monitor reports on idle. The first idle gives the empty selection, the idle
            // after selecting the wall gives one element, and the last idle, with nothing changed,
            // adds nothing.
            uiApplication.RaiseIdling();
            uiDocument.Selection.SetElementIds(new[] { wall.Id });
            uiApplication.RaiseIdling();
            uiApplication.RaiseIdling();

            Assert.Equal(new[] { 0, 1 }, changes);
        }
    }
}
