// Stand-in of the Revit API for running the add-ins here: the options of a synchronization with the central model,
// which Document.SynchronizeWithCentral keeps.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// These are plain option holders with defaults; TransactWithCentralOptions is empty here,
    /// unlike Revit's, which takes a lock callback.
    /// </summary>
    public class TransactWithCentralOptions
    {
    }

    public class SynchronizeWithCentralOptions
    {
        public string Comment { get; set; } = string.Empty;

        public bool Compact { get; set; }

        public bool SaveLocalBefore { get; set; } = true;

        public bool SaveLocalAfter { get; set; } = true;

        public RelinquishOptions RelinquishOptions { get; private set; } = new RelinquishOptions(true);

        public void SetRelinquishOptions(RelinquishOptions relinquishOptions) => RelinquishOptions = relinquishOptions;
    }

    public class RelinquishOptions
    {
        public RelinquishOptions(bool relinquishEverything)
        {
            StandardWorksets = FamilyWorksets = ViewWorksets = UserWorksets = CheckedOutElements = relinquishEverything;
        }

        public bool StandardWorksets { get; set; }

        public bool FamilyWorksets { get; set; }

        public bool ViewWorksets { get; set; }

        public bool UserWorksets { get; set; }

        public bool CheckedOutElements { get; set; }
    }
}
