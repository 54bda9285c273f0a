/*
 * Drives NotesService against a user notes file in a temp folder and a base notes file written by
 * the test. The constructor points the mpNotes path setting at a file in a folder that doesn't
 * exist yet, and Dispose clears the setting and deletes the folder. Sections and notes come back
 * in ordinal order, and search filters by note text or section name, ignoring case. The selected
 * text joins the visible selected notes, base notes first.
 */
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
    /// The rules of the notes library that every notes add-in rests on: order, storage, search and
    /// the text of the selected notes.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public sealed class NotesRulesTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("notes").FullName;

        public NotesRulesTests()
        {
            // a folder not made yet, as for a file the user has just named
            UserConfigFile.SetValue("mpNotes", "path", Path.Combine(_folder, "team", "notes.xml"), true);
        }

        public void Dispose()
        {
            UserConfigFile.SetValue("mpNotes", "path", null, true);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void NotesKeepOrdinalOrderAndComeBackFromTheFileWithLinesAndWithoutWhatXmlForbids()
        {
            var notes = new NotesService();
            notes.LoadUserNotes();
            // The note is saved even though the team folder didn't exist, as the reload below
            // shows.
            notes.AddUserNote("b", "zeta");
            notes.AddUserNote("B", "Alpha");
            notes.AddUserNote("b", "alpha");
            notes.AddUserNote("b", "Beta");
            notes.AddUserNote("b", "Beta");
            notes.AddUserNote("b", "x" + Environment.NewLine + "y\vz\u0001 \U0001F600\uD800!");

            var reloaded = new NotesService();
            reloaded.LoadUserNotes();

            // Ordinal comparison puts upper case before lower case, so B comes before b and Beta
            // before alpha.
            Assert.Equal(new[] { "B", "b" }, reloaded.UserSections.Select(s => s.Name));
            var nl = Environment.NewLine;
            // Both Beta notes stay. The vertical tab turns into a line break, the control
            // character and the lone surrogate are dropped, and the emoji's valid pair stays, so
            // the note reads x, y and "z 😀!" on three lines.
            Assert.Equal(
                new[] { "Beta", "Beta", "alpha", "x" + nl + "y" + nl + "z \U0001F600!", "zeta" },
                reloaded.UserSections[1].Notes.Select(n => n.Content));
        }

        [Fact]
        public void SearchShowsMatchingNotesAndWholeSectionsByName_SelectedTextTakesVisibleNotesStandardFirst()
        {
            var notes = new NotesService();
            // The base file's folder may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(notes.BaseNotesFile));
            File.WriteAllText(
                notes.BaseNotesFile,
                "<Notes><Section Name=\"Walls\"><Note>Plaster</Note><Note>Paint\nwhite</Note></Section>" +
                "<Section Name=\"Floors\"><Note>Screed</Note></Section></Notes>");
            try
            {
                notes.LoadBaseNotes();
                notes.LoadUserNotes();
                notes.AddUserNote("Mine", "Paint twice");
                notes.AddUserNote("Mine", "Tiles");

                notes.SearchText = "PAINT";
                var walls = notes.BaseSections.Single(s => s.Name == "Walls");
                var floors = notes.BaseSections.Single(s => s.Name == "Floors");
                var mine = notes.UserSections.Single();
                // In ordinal order, Paint white sorts before Plaster, so only the first note of
                // Walls matches PAINT.
                Assert.Equal(new[] { true, false }, walls.Notes.Select(n => n.IsVisible));
                Assert.False(floors.IsVisible);
                Assert.Equal(new[] { true, false }, mine.Notes.Select(n => n.IsVisible));

                foreach (var note in walls.Notes.Concat(floors.Notes).Concat(mine.Notes))
                    note.IsSelected = true;
                var nl = Environment.NewLine;
                // Only visible notes count, so Plaster and Tiles are selected but left out because
                // they are hidden. The newline written in the file comes back as
                // Environment.NewLine.
                Assert.Equal("Paint" + nl + "white" + nl + "Paint twice", notes.GetSelectedNotesContent());

                notes.SearchText = "wal";
                // wal matches the section name Walls, so all of its notes show even though none of
                // them contains wal.
                Assert.True(walls.Notes.All(n => n.IsVisible));
                Assert.False(mine.IsVisible);
                Assert.Equal("Paint" + nl + "white" + nl + "Plaster", notes.GetSelectedNotesContent());

                // a note added while searching is filtered at once
                notes.AddUserNote("Mine", "Wall paper");
                Assert.True(mine.IsVisible);
                Assert.Equal(new[] { "Wall paper" }, mine.Notes.Where(n => n.IsVisible).Select(n => n.Content));
            }
            finally
            {
                // The base file is outside the temp folder, so it is deleted here.
                File.Delete(notes.BaseNotesFile);
            }
        }
    }
}
