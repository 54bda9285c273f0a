/*
 * Tests the user's file of drawing specifications kept by UserDataFile. The file is deleted, then
 * recreated empty by LoadOnStartup and filled through AddOrSaveSpecificationToUserData. It is read
 * back by loading again, which checks what was written to disk rather than what is held in memory.
 * A specification is keyed by its name together with its drawing id, so saving the same pair again
 * replaces its items.
 */
namespace LanleTro.Tests.miveZo
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using global::miveZo;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using mpProductInt.Specification;
    using Xunit;

    /// <summary>
    /// The add-in's parts hold no command; its job in them is the user's file of the specifications
    /// of drawings, run here.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class UserDataFileTests
    {
        [Fact]
        public void SpecificationsAreKeptByNameAndDrawingAndSavedAgainInPlace()
        {
            // Deleting the file first makes LoadOnStartup create it fresh, so the count starts at
            // zero whatever earlier runs left behind.
            var fileName = Path.Combine(Constants.UserDataDirectory, "Specifications.xml");
            File.Delete(fileName);
            UserDataFile.LoadOnStartup();
            Assert.True(File.Exists(fileName));
            Assert.Equal(0, UserDataFile.SpecificationsCount());

            UserDataFile.AddOrSaveSpecificationToUserData("Steel", "dwg-1", new[] { Item("1", "Angle 50x5", "4") });
            UserDataFile.AddOrSaveSpecificationToUserData("Steel", "dwg-2", new[] { Item("1", "Plate", "1") });
            UserDataFile.AddOrSaveSpecificationToUserData("Concrete", "dwg-1", new[] { Item("1", "Slab", "2") });
            // the same name and drawing: its items are replaced
            UserDataFile.AddOrSaveSpecificationToUserData("Steel", "dwg-1", new[] { Item("1", "Angle 50x5", "6"), Item("2", "Bolt", "12") });

            Assert.Equal(3, UserDataFile.SpecificationsCount());
            // GetDwgIds returns one id per specification, in order of adding, with repeats kept.
            // The replaced Steel/dwg-1 keeps its first position, which shows it was updated in
            // place and not appended again.
            Assert.Equal(new[] { "dwg-1", "dwg-2", "dwg-1" }, UserDataFile.GetDwgIds());
            Assert.Equal(new[] { "Steel", "Concrete" }, UserDataFile.GetSpecificationsNamesByDwgId("dwg-1"));
            Assert.All(UserDataFile.GetSpecificationsList("dwg-1"), s => Assert.True(s.IsSaved));

            // read back from the file
            UserDataFile.LoadOnStartup();
            var steel = UserDataFile.GetSpecificationAsXElement("Steel", "dwg-1");
            Assert.Equal(new[] { "6", "12" }, steel.Elements("Item").Select(e => e.Attribute("Count").Value));
            Assert.Equal("Bolt", steel.Elements("Item").Last().Attribute("Name").Value);

            // After removal and a reload, the two remaining specifications keep their order.
            UserDataFile.RemoveSpecificationFromUserData("Steel", "dwg-1");
            UserDataFile.LoadOnStartup();
            Assert.Null(UserDataFile.GetSpecificationAsXElement("Steel", "dwg-1"));
            Assert.Equal(new[] { ("Steel", "dwg-2"), ("Concrete", "dwg-1") }, UserDataFile.GetSpecificationsList().Select(s => (s.Name, s.DwgId)));
        }

        private static SpecificationItem Item(string position, string name, string count) =>
            new SpecificationItem { Position = position, Name = name, Count = count };
    }
}
