namespace LanleTro.Tests.solnoriaTxtNumCopy
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using global::solnoriaTxtNumCopy;
    using global::solnoriaTxtNumCopy.ViewModel;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Runtime;
    using Xunit;

    /// <summary>
    /// The command picks a text and opens the setup window, whose view model takes the window
    /// itself, which can't be made on Linux, so the numbering rules it rests on are run here.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class NumCopyTests
    {
        [Fact]
        public void CommandNamedByTheConnectorPicksTheTextAndStopsAtTheSetupWindow()
        {
            var doc = Application.DocumentManager.Add("num-copy.dwg");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                var text = new DBText { TextString = "Pos. 12" };
                doc.Editor.Answers.Enqueue(space.AppendEntity(text));
                tr.AddNewlyCreatedDBObject(text, true);
                tr.Commit();
            }

            var type = typeof(ModPlusConnector).Assembly.GetType(ModPlusConnector.Instance.FullClassName);
            var start = type.GetMethods().Single(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == ModPlusConnector.Instance.Name);

            // the window can't load here, after the picked text has taken the answer
            Assert.ThrowsAny<FileNotFoundException>(start.CreateDelegate<Action>(Activator.CreateInstance(type)));
            Assert.Empty(doc.Editor.Answers);
        }

        [Fact]
        public void NumbersAreFoundWithTheChosenSeparatorAndTheirPlaces()
        {
            // the number detection reads nothing of the window
            var viewModel = (NumCopySetupViewModel)RuntimeHelpers.GetUninitializedObject(typeof(NumCopySetupViewModel));

            var dot = viewModel.DetectNumbers("Pos. 12.5 and 3,25; v.7", ".");
            Assert.Equal(new[] { ("12.5", 5), ("3", 14), ("25", 16), ("7", 22) }, dot.Select(n => (n.NumberString, n.Position)));

            var comma = viewModel.DetectNumbers("Pos. 12.5 and 3,25; v.7", ",");
            Assert.Equal(new[] { ("12", 5), ("5", 8), ("3,25", 14), ("7", 22) }, comma.Select(n => (n.NumberString, n.Position)));
            Assert.Equal(3.25, comma[2].Number);

            // a second separator ends a number, and a separator with no digits before it is text
            var twice = viewModel.DetectNumbers("a12.5.3", ".");
            Assert.Equal(new[] { ("12.5", 1), ("3", 6) }, twice.Select(n => (n.NumberString, n.Position)));
            Assert.Equal(new[] { ("1.", 0) }, viewModel.DetectNumbers("1.", ".").Select(n => (n.NumberString, n.Position)));
        }

        [Fact]
        public void NextNumbersKeepThePrecisionOfTheNumberAndTheStep()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                // as the preview computes them: number + step * i in the format of both
                var number = new SubNumber("1.5", 0).Number;
                var format = TextFormatHelper.GetFormat(number, 0.25);
                Assert.Equal(new[] { "1.75", "2.00", "2.25", "2.50" }, Enumerable.Range(1, 4).Select(i => string.Format(format, number + (0.25 * i))));

                format = TextFormatHelper.GetFormat(new SubNumber("7", 0).Number, 1);
                Assert.Equal("8", string.Format(format, 7 + 1.0));

                format = TextFormatHelper.GetFormat(new SubNumber("10", 0).Number, 0.1);
                Assert.Equal("10.3", string.Format(format, 10 + (0.1 * 3)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
