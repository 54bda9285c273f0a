namespace LanleTro.Tests.Notes
{
    using System;
    using System.IO;
    using System.Linq;
    using BelroLia;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// The notes job of the notes palette (mrNotes in Renga), run through the notes service that its view
    /// model binds to: the view model itself takes the WPF window in its constructor and can't be made
    /// here, and the note window gives the section and text that are passed on below.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public sealed class NotesJobTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("notes").FullName;

        public void Dispose()
        {
            UserConfigFile.SetValue("mpNotes", "path", null, true);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void UserAddsEditsAndDeletesNotes_TheyAreStoredInTheChosenFileAndTheSelectedOneIsTheTextToInsert()
        {
            var file = Path.Combine(_folder, "notes.xml");
            var notes = new NotesService();
            notes.LoadUserNotes();
            notes.UserNotesFile = file;

            notes.AddUserNote("Walls", "Plaster");
            notes.AddUserNote("Walls", "Paint" + Environment.NewLine + "white");
            notes.AddUserNote("Walls", " ");
            var paint = notes.UserSections.Single().Notes.First();
            notes.EditUserNote(paint, "Ceilings", "Paint twice");
            var plaster = notes.UserSections.Single(s => s.Name == "Walls").Notes.Single();
            plaster.IsSelected = true;
            notes.DeleteSelectedUserNotes();

            // the palette opened again (in any host) reads the file chosen before
            var reopened = new NotesService();
            reopened.LoadUserNotes();
            Assert.Equal(file, UserConfigFile.GetValue("mpNotes", "path"));
            var section = Assert.Single(reopened.UserSections);
            Assert.Equal("Ceilings", section.Name);
            var note = Assert.Single(section.Notes);
            Assert.Equal("Paint twice", note.Content);

            note.IsSelected = true;
            Assert.Equal("Paint twice", reopened.GetSelectedNotesContent());
        }
    }
}
