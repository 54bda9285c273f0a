/*
 * Checks the launcher's model object filter against a small JSON model opened fresh in each test.
 * The model holds one level and three walls. Walls 2 and 3 carry a mark, a level reference, a
 * thickness and a volume, while wall 4 has only a thickness. The tests parse condition text,
 * combine And and Or with groups and absence, build a group through the conditions dialog's view
 * model, and match wildcard values. Matching lists the ids that IsMatch accepts. The language is
 * set before each test and reset after it.
 */
namespace LanleTro.Tests.RengaPlugins
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LanleTro.Tests.ApiLibrary;
    using ModPlus.Controls;
    using ModPlus.Enums;
    using ModPlus.Interface.Windows;
    using Renga;
    using Xunit;

    /// <summary>
    /// The model object filter of the launcher (071), as the add-ins use it to pick the objects they work on.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public sealed class ModelObjectFilterTests : IDisposable
    {
        /// <summary>
        /// Thickness values 200, 150 and 250 are in millimetres, as the 0.16 m condition below
        /// shows. The Level parameter of walls 2 and 3 holds id 1, which refers to the object named
        /// Level 1.
        /// </summary>
        private const string Model = @"{ ""Objects"": [
            { ""Id"": 1, ""Type"": ""Level"", ""Name"": ""Level 1"", ""Parameters"": [ { ""Name"": ""Mark"", ""Type"": ""String"", ""Value"": ""W-1"" } ] },
            { ""Id"": 2, ""Type"": ""Wall"", ""Name"": ""Wall A"",
              ""Parameters"": [ { ""Name"": ""Mark"", ""Type"": ""String"", ""Value"": ""W-1"" },
                                { ""Name"": ""Level"", ""Type"": ""Int"", ""ParameterType"": ""ModelObjectReference"", ""Value"": 1 } ],
              ""Properties"": [ { ""Name"": ""Thickness"", ""Type"": ""Length"", ""Value"": 200 } ],
              ""Quantities"": [ { ""Name"": ""Volume"", ""Type"": ""Volume"", ""Value"": 1.2 } ] },
            { ""Id"": 3, ""Type"": ""Wall"", ""Name"": ""Wall B"",
              ""Parameters"": [ { ""Name"": ""Mark"", ""Type"": ""String"", ""Value"": ""W-2"" },
                                { ""Name"": ""Level"", ""Type"": ""Int"", ""ParameterType"": ""ModelObjectReference"", ""Value"": 1 } ],
              ""Properties"": [ { ""Name"": ""Thickness"", ""Type"": ""Length"", ""Value"": 150 } ],
              ""Quantities"": [ { ""Name"": ""Volume"", ""Type"": ""Volume"", ""Value"": 2.5 } ] },
            { ""Id"": 4, ""Type"": ""Wall"", ""Name"": ""Wall C"",
              ""Properties"": [ { ""Name"": ""Thickness"", ""Type"": ""Length"", ""Value"": 250 } ] } ] }";

        public ModelObjectFilterTests() => TestModel.UseLanguage();

        public void Dispose() => TestModel.ResetLanguage();

        [Fact]
        public void ConditionsReadFromTheirTextCompareValuesOfTheirTypeInTheGivenUnitAndReferencesByName()
        {
            var project = TestModel.Open(Model);
            var filter = new ModelObjectFilter { AndOr = AndOr.And };
            filter.Types.Add(new RengaEntityType(EntityTypes.Wall));
            // Trace: wall 2 passes, since its mark W-1 is among W-1|W-2, 200 mm is at least 0.16
            // m, and reference 1 resolves to the name Level 1. Wall 3 fails on 150 mm, wall 4 has
            // no mark, and the level is not a Wall.
            const string conditions = "Mark=W-1|W-2 AND Thickness>=0.16 m AND Level=Level 1";

            filter.SetEqualityAttributesFromStringRepresentation(conditions, out var errors);

            Assert.Empty(errors);
            // Parsing and writing back give exactly the same text, units and the | between values
            // included.
            Assert.Equal(conditions, filter.EqualityAttributesString);
            Assert.Equal(
                new[] { ParameterEqualityType.Equal, ParameterEqualityType.MoreOrEqual, ParameterEqualityType.Equal },
                filter.EqualityAttributes.Select(a => a.EqualityType));
            Assert.Equal(new[] { 2 }, Matching(project, filter));
        }

        [Fact]
        public void AnyOfTheConditionsOrGroupsMatchesAndAbsenceNeedsTheAttributeMissing()
        {
            var project = TestModel.Open(Model);
            var filter = new ModelObjectFilter { AndOr = AndOr.Or };

            // Trace: wall 2 fails the group (200 is not below 180) but its volume 1.2 is below
            // 1.5. Wall 3 passes the group with W-2 and 150. Wall 4 passes !Mark, having no mark.
            // The level has a mark and no volume, so it fails every condition.
            filter.SetEqualityAttributesFromStringRepresentation("[Mark~W- AND Thickness<180] OR Volume<1.5 m3 OR !Mark", out var errors);

            Assert.Empty(errors);
            // An Or filter sets its conditions' match type to Any.
            Assert.Equal(AllAny.Any, filter.EqualityAttributesMatchType);
            Assert.Equal(new[] { 2, 3, 4 }, Matching(project, filter));

            // in Or a type alone matches; an empty filter matches nothing
            filter.Types.Add(new RengaEntityType(EntityTypes.Level));
            // With the Level type added, the level matches on its type alone, although it failed
            // every condition above.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Matching(project, filter));
            // A filter with no types and no conditions matches nothing, not everything.
            Assert.Empty(Matching(project, new ModelObjectFilter()));
        }

        [Fact]
        public void AGroupMadeInTheConditionsDialogMatchesObjectsThatMeetAllItsSubConditions()
        {
            var project = TestModel.Open(Model);
            var filter = new ModelObjectFilter();

            // the view model of the dialog that "Attributes..." opens; its window (and so its OK) needs WPF
            var dialog = new EqualityAttributesEditContext(filter.EqualityAttributes, filter.EqualityAttributesMatchType,
                new List<EntityTypeAttributesItem>(), filter.EqualityAttributesMaximumCount, !filter.DisableGroupEqualityAttributes);
            // AddGroupCommand adds one group to the dialog's own list, and each AddSubCondition
            // adds an empty sub-condition to it, filled in below.
            dialog.AddGroupCommand.Execute(null);
            var group = dialog.EqualityAttributes.Single();
            group.AddSubCondition.Execute(null);
            group.AddSubCondition.Execute(null);
            group.SubConditions[0].Name = "Mark";
            // Values entered with commas appear in the filter text joined by |.
            group.SubConditions[0].StringValues = "W-1,W-2";
            group.SubConditions[1].Name = "Thickness";
            group.SubConditions[1].EqualityType = ParameterEqualityType.Less;
            group.SubConditions[1].StringValues = "180";
            // The group moves into the filter's own list, so both the filter text and the matching
            // see it.
            filter.EqualityAttributes.Add(group);

            Assert.Equal("[Mark=W-1|W-2 AND Thickness<180]", filter.EqualityAttributesString);
            // Only wall 3 has a listed mark and a thickness below 180. Wall 2 fails with 200, and
            // wall 4 has no mark.
            Assert.Equal(new[] { 3 }, Matching(project, filter));
        }

        [Fact]
        public void AContainsConditionMatchesAnyOfItsWildcardValues()
        {
            var project = TestModel.Open(Model);
            var filter = new ModelObjectFilter { AndOr = AndOr.And };
            filter.Types.Add(new RengaEntityType(EntityTypes.Wall));

            // *-9 matches no mark, but W-* matches W-1 and W-2, and one matching value is enough.
            // Wall 4 has no mark and fails.
            filter.SetEqualityAttributesFromStringRepresentation("Mark~*-9|W-*", out var errors);

            Assert.Empty(errors);
            Assert.Equal(new[] { 2, 3 }, Matching(project, filter));
        }

        /// <summary>
        /// Applies IsMatch to every object of the model, the level included, and keeps the model's
        /// order of ids.
        /// </summary>
        private static int[] Matching(Renga.Host.Project project, ModelObjectFilter filter) =>
            project.Model.Objects.Where(filter.IsMatch).Select(o => o.Id).ToArray();
    }
}
