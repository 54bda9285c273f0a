namespace mprFilterSelection
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.App;

    /// <summary>
    /// Command availability check
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <summary>
        /// Command availability check
        /// </summary>
        /// <param name="applicationData">Application data</param>
        /// <param name="selectedCategories">Categories selected in the UI</param>
        /// <returns>
        /// The command should return true when it is available, and false otherwise.
        /// </returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Delegates to the shared availability check; the meaning of the four false flags is
            // defined by DefaultButtonAvailability.
            return DefaultButtonAvailability.IsCommandAvailable(
                applicationData,
                false,
                false,
                false,
                false);
        }
    }
}
