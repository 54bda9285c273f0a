namespace LanleTro.Tests.Revit
{
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The Revit tests share process-wide state of the stand-in (UIApplication.Current, TaskDialog, the ribbon of
    /// ComponentManager) and of RenbeRia's application class, so they run one after another; their fixture is the
    /// API library's (data folder in a temp folder, web services stand-in on this machine). The fixture points the
    /// process-wide data folder at its own folder, so the collection runs after the parallel ones, alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class RevitCollection : ICollectionFixture<ApiLibraryFixture>
    {
        public const string Name = "Revit";
    }
}
