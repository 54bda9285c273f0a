/*
 * Runs formula lines of the expression library through Line, a minimal ExpressionBase subclass
 * that parses as soon as it is constructed. Each line reads its parameters through the shared
 * Readers, backed by a three-entry dictionary. The tests cover the parts of the assignment, nested
 * functions and arithmetic, and group functions over a fixed group. They also cover user names for
 * functions, comparisons with a tolerance, and whether a failing run reports its own error. Error
 * messages come out as bare keys because the language provider echoes them.
 */
namespace LanleTro.Tests.ExpressionCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Expression.Core;
    using Expression.Core.Enums;
    using Expression.Core.Expression;
    using Expression.Core.Functions;
    using Xunit;

    /// <summary>
    /// The formula lines of belviRex: an assignment to a parameter of the target element from parameters of the source
    /// element, evaluated through the functions of the expression library and NCalc.
    /// </summary>
    public class ExpressionTests
    {
        /// <summary>
        /// Width is the text "2.5", so arithmetic on it relies on the dot separator that Line
        /// passes in its options.
        /// </summary>
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            ["Width"] = "2.5", ["Name"] = "Window", ["Mark"] = "W1"
        };

        /// <summary>
        /// Source and target readers share one dictionary, so @[Name] and $[Name] give the same
        /// value. An id outside it throws KeyNotFoundException, so a missing parameter such as
        /// Depth can only be named inside an existence check.
        /// </summary>
        private static readonly Readers Readers = new Readers
        {
            SourceParameterValueReader = (id, _) => Values[id],
            TargetParameterValueReader = (id, _) => Values[id],
            SourceParameterExistsReader = id => Values.ContainsKey(id) ? "TRUE_VALUE" : "FALSE_VALUE"
        };

        [Fact]
        public void LineAssignsTheTargetParameterFromNestedFunctionsAndArithmetic()
        {
            // Trace: Width 2.5 times 2 is 5, which is greater than 4. So If takes LStr of "Window"
            // with 3, which gives the first three characters, "Win".
            var line = new Line("$[Mark]=If({@[Width]*2}>4,LStr(@[Name],3),\"small\")");

            Assert.Equal("Mark", line.AssignmentData.TargetElementParameter);
            Assert.False(line.IsCheckOnly);
            Assert.Equal("Win", line.GetResult(Readers));
            // Depth is not in Values, so the existence reader answers FALSE_VALUE and If takes its
            // else branch.
            Assert.Equal("small", new Line("$[Mark]=If(Has(@[Depth]),\"deep\",\"small\")").GetResult(Readers));
        }

        [Fact]
        public void AssignmentPartGivesTheCheckOperatorOrTheWriteBackFunction()
        {
            // With != in place of =, the line is a check only and records its operator instead of
            // writing.
            var check = new Line("$[Mark]!=LStr(@[Name],1)");
            Assert.True(check.IsCheckOnly);
            Assert.Equal("!=", check.ConditionOperator);

            // In a write-back line the function stands on the left and the target on the right.
            // Its target identifier, Area, is taken from the right side.
            var sum = new Line("SUM(@[Area])=$[Area]");
            Assert.Equal(WriteBackFunction.Sum, sum.AssignmentData.WriteBack);
            Assert.Equal("Area", sum.AssignmentData.GetTargetParameterIdentifier());

            // JOIN's second argument is the separator. The flags ds set both Distinct and Sort, as
            // the tuple assertion shows.
            var join = new Line("JOIN(@[Mark],;,ds)=$[Mark]");
            Assert.Equal((WriteBackFunction?)WriteBackFunction.Join, join.AssignmentData.WriteBack);
            Assert.Equal((";", true, true), (join.AssignmentData.Separator, join.AssignmentData.Distinct, join.AssignmentData.Sort));

            // no assignment, a reserved parameter, a source parameter without a source element
            Assert.Equal("err67", Assert.Throws<Exception>(() => new Line("LStr(@[Name],1)")).Message);
            Assert.Equal("err45", Assert.Throws<Exception>(() => new Line("$[ID]=1")).Message);
            Assert.Equal("err39", Assert.Throws<Exception>(() => new Line("$[Mark]=@[Name]", hasSource: false)).Message);
        }

        [Fact]
        public void GroupFunctionsTakeTheValuesOfTheGroupAndUserNamesStandForFunctions()
        {
            // The group's values are 3, 1, 2, 3 and 7, five in all, with the 3 repeated.
            var group = new Group("3", "1", "2", "3", "7");

            // Evaluate ignores the formula body and returns every value, so GSum adds 3+1+2+3+7 to
            // get 16.
            Assert.Equal("16", new Line("$[Mark]=GSum(@[Width])").GetResult(Readers, groupScope: group));
            // The flags dsr drop the repeated 3, sort to 1,2,3,7 and join the run 1,2,3 into a
            // range, which gives 1-3,7.
            Assert.Equal("1-3,7", new Line("$[Mark]=GJoin(@[Width],\",\",dsr)").GetResult(Readers, groupScope: group));
            // GCount takes the group's count, five, the repeated value included.
            Assert.Equal("5", new Line("$[Mark]=GCount(s)").GetResult(Readers, groupScope: group));
            // The user name Left maps to LStr, so it gives the same "Win" as LStr(@[Name],3).
            Assert.Equal("Win", new Line("$[Mark]=Left(@[Name],3)", names: new UserName(ExpressionFunction.LStr, "Left")).GetResult(Readers));
            // Ranges sorts the numbers and joins each run: 1,2,3 becomes 1-3 and 5,6,7,8 becomes
            // 5-8. The non-number a is kept after them.
            Assert.Equal("1-3,5-8,a", new Line("$[Mark]=Ranges(\"1,2,3,5,a,7,6,8\",\",\")").GetResult(Readers));
        }

        [Fact]
        public void ComparisonsTreatEqualNumbersAsEqualAndStarsOnBothEndsAsContains()
        {
            // "2.5" and "2.50" differ as text but are the same number within the tolerance, as "=" says
            Assert.Equal("same", new Line("$[Mark]=If(@[Width]!=2.50,\"diff\",\"same\")", tolerance: 0.001).GetResult(Readers));
            // 2.5 and 2.6 differ by 0.1, which is above the 0.001 tolerance, so != holds and gives
            // "diff".
            Assert.Equal("diff", new Line("$[Mark]=If(@[Width]!=2.6,\"diff\",\"same\")", tolerance: 0.001).GetResult(Readers));
            // "Window" holds "ndo" inside it, so ~ with stars on both ends is true here and the
            // negated !~ on the next line is false.
            Assert.Equal("yes", new Line("$[Mark]=If(@[Name]~\"*ndo*\",\"yes\",\"no\")").GetResult(Readers));
            Assert.Equal("no", new Line("$[Mark]=If(@[Name]!~\"*ndo*\",\"yes\",\"no\")").GetResult(Readers));
        }

        [Fact]
        public void TextFunctionsTakeTheirArgumentsWhole()
        {
            // more characters than the text has give the whole text
            Assert.Equal("Window", new Line("$[Mark]=RStr(@[Name],10)").GetResult(Readers));
            // a nested FirstTrue keeps its own ';' separated pairs
            Assert.Equal("mid", new Line(
                "$[Mark]=FirstTrue(@[Width]>3:\"big\";FirstTrue(@[Width]>2:\"mid\";\"small\"))").GetResult(Readers));
        }

        [Fact]
        public void AFailureReportsItsOwnErrorNotThatOfAnEarlierRun()
        {
            // The count argument comes from @[Width], so evaluating the line calls the source
            // value reader, which Failing makes throw.
            var line = new Line("$[Mark]=LStr(@[Name],@[Width])");
            // Builds fresh readers for each call, whose value reader throws an exception carrying
            // the given text.
            Readers Failing(string message) => new Readers { SourceParameterValueReader = (_, _) => throw new Exception(message) };

            // The second run must report "second"; a message kept from the first run would fail
            // the next assertion.
            Assert.Contains("first", Assert.Throws<Exception>(() => line.GetResult(Failing("first"))).Message);
            Assert.Contains("second", Assert.Throws<Exception>(() => line.GetResult(Failing("second"))).Message);
        }

        /// <summary>
        /// Passes a tolerance, the dot separator, the given user names and echoing texts.
        /// BaseInitialize runs in the constructor, so parse errors such as err67 are thrown by new
        /// Line itself, as the Assert.Throws calls expect.
        /// </summary>
        private sealed class Line : ExpressionBase
        {
            public Line(string value, bool hasSource = true, double tolerance = 0, params IFunctionNameMapEntry[] names)
                : base(value, new ExpressionOptions(tolerance, false, NumberSeparator.Dot, names.ToList(), new Texts()), hasSource, false)
            {
                BaseInitialize();
            }
        }

        private sealed class Texts : ILanguageProvider
        {
            /// <summary>
            /// Returns the key unchanged, which is why errors surface as their keys and not as
            /// translated text.
            /// </summary>
            public string GetItem(string key) => key;

            public string Yes => "Yes";

            public string No => "No";
        }

        /// <summary>
        /// Pairs a library function with the name a user types for it, as the function name map
        /// expects.
        /// </summary>
        private sealed record UserName(ExpressionFunction Function, string Name) : IFunctionNameMapEntry;

        /// <summary>
        /// A group of source elements whose values of the formula are given.
        /// </summary>
        private sealed class Group : IGroupScope
        {
            private readonly string[] _values;

            public Group(params string[] values) => _values = values;

            /// <summary>
            /// Returns all values whatever the role or body, so the formula inside a group function
            /// is never evaluated for each donor.
            /// </summary>
            public List<string> Evaluate(GroupDonorRole role, string body, Func<string> evaluateForCurrentDonor) => _values.ToList();

            public int GetCount(GroupDonorRole role) => _values.Length;

            public int CurrentIndex => 1;
        }
    }
}
