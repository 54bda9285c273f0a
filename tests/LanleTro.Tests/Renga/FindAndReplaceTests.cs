/*
 * Searches a three-object model with a type filter that keeps only walls. It then gives each found
 * object its own counter number and writes all replacements inside one undoable operation. Finally
 * it checks the texts that result. The constructor makes the test language current and Dispose
 * restores the default, so every test reads the same words and units.
 */
namespace LanleTro.Tests.RengaPlugins
{
    using System;
    using System.Linq;
    using LanleTro.Tests.ApiLibrary;
    using ModPlus.Controls;
    using mrFindAndReplace;
    using mrFindAndReplace.SearchScopes;
    using Renga;
    using SearchAndReplaceCore;
    using SearchAndReplaceCore.Counters;
    using Xunit;

    /// <summary>
    /// mrFindAndReplace's job on a model in the Renga stand-in. Its view model can't be made here (its base
    /// class holds the WPF window), so the test does what the view model's "search and replace all" does with
    /// the add-in's search scope and result items: search each pair, number the counters, replace in one operation.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public sealed class FindAndReplaceTests : IDisposable
    {
        public FindAndReplaceTests() => TestModel.UseLanguage();

        public void Dispose() => TestModel.ResetLanguage();

        [Fact]
        public void ReplacesInTheAttributesOfTheFilteredObjectsWithOneCounterPerObject()
        {
            // Object 1 is a level whose mark also contains the searched text, so only the wall
            // type filter keeps it out. Object 2 has the text in a parameter and in a property,
            // and object 3 only in its mark.
            var project = TestModel.Open(@"{ ""Objects"": [
                { ""Id"": 1, ""Type"": ""Level"", ""Name"": ""Level 1"", ""Parameters"": [ { ""Name"": ""Mark"", ""Type"": ""String"", ""Value"": ""W-9"" } ] },
                { ""Id"": 2, ""Type"": ""Wall"", ""Name"": ""Wall 1"",
                  ""Parameters"": [ { ""Name"": ""Mark"", ""Type"": ""String"", ""Value"": ""W-1"" },
                                    { ""Name"": ""Level"", ""Type"": ""Int"", ""ParameterType"": ""ModelObjectReference"", ""Value"": 1 } ],
                  ""Properties"": [ { ""Name"": ""Note"", ""Type"": ""String"", ""Value"": ""outer w-1"" },
                                    { ""Name"": ""Offset"", ""Type"": ""Length"", ""Value"": 500 } ] },
                { ""Id"": 3, ""Type"": ""Wall"", ""Name"": ""Wall 2"", ""Parameters"": [ { ""Name"": ""Mark"", ""Type"": ""String"", ""Value"": ""W-2"" } ] } ] }");
            var settings = new SearchSettings();
            settings.ModelFilter.Types.Add(new RengaEntityType(EntityTypes.Wall));
            // The replacement carries a counter placeholder with start 01. Index 0 gives 01 and
            // index 1 gives 02, as the assertions below show.
            var pair = new SearchReplacePair("W-", "B#CountN:01-");
            settings.SearchReplacePairs.Add(pair);

            // The pair being searched is given through CurrentSearchValue. Here there is only one
            // pair.
            settings.CurrentSearchValue = pair.ToFind;
            // Three results come back: the mark and the note of wall 1, and the mark of wall 2.
            var results = new AllModelObjectsChangeableParts().Search(new ApplicationClass(), settings).ToList();
            foreach (var result in results)
                result.OriginalSearchPair = pair;
            // Indices are assigned per pair and object, in the order of the display names. The two
            // results of object 2 share index 0 and object 3 gets 1.
            foreach (var index in CounterIndexAssigner.Assign(results, r => r.OriginalSearchPair, r => r.ObjectId, r => r.DisplayName))
                index.Key.CounterIndex = index.Value;

            // Every Replace runs between Start and Apply, so the whole change is one undoable
            // step.
            var operation = project.CreateOperationWithUndo(project.Model.Id);
            operation.Start();
            foreach (var result in results)
                result.Replace(result.OriginalSearchPair.ToReplace, settings);
            operation.Apply();

            Assert.Equal(3, results.Count);
            Assert.Equal("B01-1", project.Model.Objects[1].Text("Mark"));
            // The normal comparison ignores case, so "w-1" is found; only the matched part is
            // replaced and "outer " is kept.
            Assert.Equal("outer B01-1", project.Model.Objects[1].Text("Note"));
            Assert.Equal("B02-2", project.Model.Objects[2].Text("Mark"));
            Assert.Equal("W-9", project.Model.Objects[0].Text("Mark"));
        }
    }
}
