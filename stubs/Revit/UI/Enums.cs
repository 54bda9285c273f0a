// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.UI, with the values
// that the add-ins use.

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        Url
    }

    public enum DockPosition
    {
        Tabbed
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Denied,
        Pending
    }

    public enum PostableCommand
    {
        Activate,
        Close,
        CloseProject,
        KeyboardShortcuts,
        Properties,
        Stretch,
        TypeProperties
    }

    public enum Result
    {
        Succeeded,
        Failed,
        Cancelled
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002
    }

    public enum UITheme
    {
        Dark,
        Light
    }
}
