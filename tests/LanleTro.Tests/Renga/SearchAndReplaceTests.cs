/*
 * Exercises SearchAndReplaceCore through small helpers. Find builds settings and asks the strategy
 * that the factory picks for the mode to match a value; it returns the found form of the value, or
 * null. Replace hands that form back to a strategy of the same mode together with the replacement.
 * Ranges reads the form as (start, length) pairs. Further tests cover counter placeholders and how
 * counter indices are given to results.
 */
namespace LanleTro.Tests.RengaPlugins
{
    using System.Collections.Generic;
    using System.Linq;
    using SearchAndReplaceCore;
    using SearchAndReplaceCore.Counters;
    using SearchAndReplaceCore.Enum;
    using SearchAndReplaceCore.ReplacementStrategies;
    using Xunit;

    /// <summary>
    /// The rules of SearchAndReplaceCore that mrFindAndReplace and mibeBex rest on: the comparison modes,
    /// the found parts of a value, counters in the replacement.
    /// </summary>
    public class SearchAndReplaceTests
    {
        [Fact]
        public void NormalSearchFindsEveryPartIgnoringCaseUnlessAskedAndReplacesOnlyThem()
        {
            // Case is ignored by default, so "w-" at index 5 and "W-" at index 10 are both found,
            // each 2 characters long.
            var found = Find("Wall w-1, W-2", "W-", ComparisonMode.Normal);
            Assert.Equal(new[] { (5, 2), (10, 2) }, Ranges(found));
            // Only the found parts change; "Wall" and the separators stay as they were.
            Assert.Equal("Wall B1, B2", Replace(found, "B", ComparisonMode.Normal, "W-"));

            // With case sensitivity on, only the upper-case match at 10 is left.
            Assert.Equal(new[] { (10, 2) }, Ranges(Find("Wall w-1, W-2", "W-", ComparisonMode.Normal, caseSensitive: true)));
            // In "W Wall W-1", the lone W at 0 and the W at 7, which is followed by a hyphen,
            // count as whole words, while the W inside Wall does not.
            Assert.Equal(new[] { (0, 1), (7, 1) }, Ranges(Find("W Wall W-1", "w", ComparisonMode.Normal, wholeWord: true)));
            // When nothing matches, the result is null rather than an empty form.
            Assert.Null(Find("Wall", "x", ComparisonMode.Normal));
        }

        [Fact]
        public void MaskMatchesTheWholeValueAndRegexSubstitutesGroups()
        {
            // A mask has to cover the whole value. ? stands for exactly one character, so W-12 has
            // one too many, and xW-1 fails at its first character even with *.
            Assert.NotNull(Find("W-1", "W-?", ComparisonMode.Masks));
            Assert.Null(Find("W-12", "W-?", ComparisonMode.Masks));
            Assert.Null(Find("xW-1", "W-*", ComparisonMode.Masks));
            // A mask also ignores case by default, and the whole matched value is replaced, so
            // W-1.2 becomes just B.
            Assert.Equal("B", Replace(Find("W-1.2", "w-*", ComparisonMode.Masks), "B", ComparisonMode.Masks, "w-*"));

            var found = Find("W-12 W-3", @"W-(\d+)", ComparisonMode.Regex);
            // Each regex match is replaced with its group substituted: W-12 gives B12/ and W-3
            // gives B3/, while the space between them stays.
            Assert.Equal("B12/ B3/", Replace(found, "B$1/", ComparisonMode.Regex, @"W-(\d+)"));
        }

        [Fact]
        public void FoundPartsOfTwoPairsInOneValueIntersectWhenTheyShareCharacters()
        {
            // W- covers 0..1, -1 covers 1..2 and 1 covers 2. The first two share index 1 and the
            // last two share index 2, while the first and third share nothing.
            var first = StringRange.GetFoundPartsPositions(Find("W-1", "W-", ComparisonMode.Normal)).Single();
            var second = StringRange.GetFoundPartsPositions(Find("W-1", "-1", ComparisonMode.Normal)).Single();
            var third = StringRange.GetFoundPartsPositions(Find("W-1", "1", ComparisonMode.Normal)).Single();

            Assert.True(first.IsIntersecting(second));
            Assert.True(second.IsIntersecting(third));
            Assert.False(first.IsIntersecting(third));
        }

        [Fact]
        public void CountersExpandForTheIndexAndAnInvalidOneIsReported()
        {
            // #CountN:01:2 starts at 1 with step 2, so index 2 gives 1 + 2·2 = 5, padded to the
            // width of 01 as 05. #countc:a advanced by 2 gives c, in the lower case it was written
            // in. #Counter is not a placeholder and is left as it is.
            Assert.Equal("B05-c #Counter", CounterExpander.Expand("B#CountN:01:2-#countc:a #Counter", 2));
            // A negative start works: -3 plus one step of 2 gives -1.
            Assert.Equal("-1", CounterExpander.Expand("#CountN:-3:2", 1));
            // The first invalid placeholder is returned, here the one with step 0, ahead of the
            // two-letter character counter that follows it.
            Assert.Equal("#CountN:1:0", CounterExpander.FindInvalidPlaceholder("x #CountN:1:0 #CountC:AB"));
            // Once the numeric counter is valid, the two-letter character start is the one
            // reported.
            Assert.Equal("#CountC:AB", CounterExpander.FindInvalidPlaceholder("#CountN:7 #CountC:AB"));
            // A single Cyrillic letter is a valid start, so nothing is reported.
            Assert.Null(CounterExpander.FindInvalidPlaceholder("#CountN:7-#CountC:Я"));
        }

        [Fact]
        public void CounterIndicesCountObjectsPerPairInTheOrderOfTheirResultNames()
        {
            var first = new SearchReplacePair("W", "#CountN");
            var second = new SearchReplacePair("X", "#CountN");
            var results = new List<(SearchReplacePair Pair, int Object, string Name)>
            {
                (first, 10, "b"), (first, 10, "c"), (first, 5, "a"), (first, 7, "a"), (second, 10, "z")
            };

            // For the first pair, objects are ordered by their results' names, a, a, b, which
            // gives 5→0, 7→1 and 10→2. The second pair starts again from 0.
            var indices = CounterIndexAssigner.Assign(results, r => r.Pair, r => r.Object, r => r.Name);

            // objects 5 and 7 tie on "a" and keep their order; both results of object 10 share its index
            Assert.Equal(new[] { 0, 1, 2, 2, 0 }, new[] { results[2], results[3], results[0], results[1], results[4] }.Select(r => indices[r]));
        }

        /// <summary>
        /// The out value of IsMatch is not used.
        /// </summary>
        private static string Find(string value, string toFind, ComparisonMode mode, bool caseSensitive = false, bool wholeWord = false)
        {
            var settings = Settings(toFind, mode, caseSensitive, wholeWord);
            return FindAndReplacementStrategyFactory.CreateStrategy(settings).IsMatch(value, settings, out _);
        }

        private static string Replace(string found, string toReplace, ComparisonMode mode, string toFind)
        {
            var settings = Settings(toFind, mode, false, false);
            return FindAndReplacementStrategyFactory.CreateStrategy(settings).ApplyReplacement(found, toReplace, settings);
        }

        /// <summary>
        /// Only the four options these tests vary are set; everything else keeps its
        /// BaseSearchSettings default.
        /// </summary>
        private static TestSettings Settings(string toFind, ComparisonMode mode, bool caseSensitive, bool wholeWord) => new TestSettings
        {
            CurrentSearchValue = toFind,
            ComparisonMode = mode,
            CaseSensitive = caseSensitive,
            WholeWord = wholeWord
        };

        /// <summary>
        /// Reads the found form back into positions, the same way the intersection test does.
        /// </summary>
        private static (int, int)[] Ranges(string found) =>
            StringRange.GetFoundPartsPositions(found).Select(r => (r.Start, r.Length)).ToArray();

        /// <summary>
        /// An empty subclass, so the helpers have an instance of the base settings to fill.
        /// </summary>
        private class TestSettings : BaseSearchSettings
        {
        }
    }
}
