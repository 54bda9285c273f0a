/*
 * Tests the notes palette's drawing work by invoking MainViewModel's non-public InsertMText and
 * AddToMText through reflection. InsertMText runs on an instance made without its constructor and
 * reads that instance's text settings. AddToMText is invoked with no instance. Editor answers
 * queued beforehand supply the dragged point, the cancel, or the picked text.
 */
namespace LanleTro.Tests.mpNotes
{
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpNotes;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The command opens the notes palette, and the palette's view model takes the palette itself,
    /// which can't be made on Linux; the view model's drawing work is run here on an instance made
    /// without it.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class NotesInDrawingTests
    {
        [Fact]
        public void NoteIsInsertedAsMultilineTextWhereItIsDraggedAtTheAnnotationScale()
        {
            var doc = Application.DocumentManager.Add("notes.dwg");
            // With the current annotation scale at 1:50, the height 2.5 becomes 125 and the width
            // 180 becomes 9000, each multiplied by 50.
            doc.Database.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES").CurrentContext =
                new AnnotationScale("1:50", 1, 50);
            var viewModel = ViewModel();
            viewModel.TextStyle = "Standard";
            viewModel.TextHeight = 2.5;
            viewModel.TextWidth = 180;

            // The point answer ends the drag, and the text is placed at that location.
            doc.Editor.Answers.Enqueue(new Point3d(100, 200, 0));
            Run(viewModel, "InsertMText", "1. Concrete class B25");

            var mText = Assert.Single(Texts(doc.Database));
            Assert.Equal("1. Concrete class B25", mText.Contents);
            Assert.Equal(new Point3d(100, 200, 0), mText.Location);
            Assert.Equal(125, mText.TextHeight, 9);
            Assert.Equal(9000, mText.Width, 9);

            // a cancelled drag adds nothing
            doc.Editor.Answers.Enqueue("*cancel*");
            Run(viewModel, "InsertMText", "2. Second");
            Assert.Single(Texts(doc.Database));
        }

        [Fact]
        public void NoteIsAddedOnANewLineOfAnExistingTextOrReplacesIt()
        {
            var doc = Application.DocumentManager.Add("notes-add.dwg");
            ObjectId id;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                var mText = new MText { Contents = "Notes:", TextHeight = 2.5 };
                id = space.AppendEntity(mText);
                tr.AddNewlyCreatedDBObject(mText, true);
                tr.Commit();
            }

            // Answering with the id picks the existing text. The false flag appends the note on a
            // new line after "Notes:".
            doc.Editor.Answers.Enqueue(id);
            // Invoke with a null target only works for a static method, so AddToMText is static
            // and Run's flags include Static to find it.
            Run(null, "AddToMText", "1. First", false);
            Assert.Equal("Notes:\n1. First", Assert.Single(Texts(doc.Database)).Contents);

            doc.Editor.Answers.Enqueue(id);
            // With the flag true, the text's contents are replaced instead.
            Run(null, "AddToMText", "Only", true);
            Assert.Equal("Only", Assert.Single(Texts(doc.Database)).Contents);
        }

        private static MainViewModel ViewModel() =>
            (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));

        /// <summary>
        /// The flags cover both static and instance methods, so one helper serves both calls.
        /// </summary>
        private static void Run(MainViewModel viewModel, string method, params object[] arguments) =>
            typeof(MainViewModel)
                .GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Invoke(viewModel, arguments);

        private static MText[] Texts(Database db)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                return space.Cast<ObjectId>().Select(i => tr.GetObject(i, OpenMode.ForRead)).OfType<MText>().ToArray();
            }
        }
    }
}
