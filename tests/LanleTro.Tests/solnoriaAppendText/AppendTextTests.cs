namespace LanleTro.Tests.solnoriaAppendText
{
    using System.Collections.Generic;
    using global::solnoriaAppendText;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The command builds its window in the same method that edits the texts, so on Linux it stops
    /// before its first step; its job is run through the view model the window binds to.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class AppendTextTests
    {
        [Fact]
        public void ChoicesMadeInTheWindowAreKeptForTheNextRun()
        {
            var context = new MainContext();
            context.Settings.Prefix = "A-";
            context.Settings.Suffix = string.Empty;
            context.Settings.IsCheckedText = true;
            context.Settings.IsCheckedMtext = false;
            context.Settings.IsCheckedMleader = false;
            context.Settings.IsCheckedDimension = true;

            // the window runs this command when it closes
            context.OnClosedCommand.Execute(null);

            var next = new MainContext();
            Assert.Equal("A-", next.Settings.Prefix);
            Assert.True(next.Settings.IsCheckedText);
            Assert.True(next.Settings.IsCheckedDimension);
            Assert.False(next.Settings.IsCheckedMtext);
            Assert.True(next.IsEnabledAccept);
        }

        [Fact]
        public void AcceptNeedsTextToAddAndAKindOfObject()
        {
            var context = new MainContext();
            var changes = new List<string>();
            context.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
            context.Settings.Prefix = string.Empty;
            context.Settings.Suffix = null;
            context.Settings.IsCheckedText = false;
            context.Settings.IsCheckedMtext = false;
            context.Settings.IsCheckedMleader = false;
            context.Settings.IsCheckedDimension = false;
            Assert.False(context.IsEnabledAccept);

            context.Settings.IsCheckedMleader = true;
            Assert.False(context.IsEnabledAccept);

            changes.Clear();
            context.Settings.Suffix = " mm";
            Assert.True(context.IsEnabledAccept);
            Assert.Contains(nameof(MainContext.IsEnabledAccept), changes);

            context.Settings.IsCheckedMleader = false;
            Assert.False(context.IsEnabledAccept);
        }
    }
}
