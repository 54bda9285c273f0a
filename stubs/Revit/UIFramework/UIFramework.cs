// Stand-in of the Revit API for running the add-ins here: the window hosts of the documents (a document tab's
// content and the handle of its document window) and the main window's search for its parts.
using System;
using System.Linq;
using System.Windows.Media;

namespace UIFramework
{
    public class MFCMDIChildFrameControl : System.Windows.Controls.ContentControl
    {
    }

    public static class MainWindow
    {
        /// <summary>The first element of the type in the visual tree under the root, or null.</summary>
        public static T FindFirstChild<T>(Visual root)
            where T : Visual
        {
            if (root is T found)
                return found;
            return Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(root))
                .Select(i => VisualTreeHelper.GetChild(root, i) as Visual)
                .Where(c => c != null)
                .Select(FindFirstChild<T>)
                .FirstOrDefault(c => c != null);
        }
    }

    public class MFCMDIFrameHost
    {
        public MFCMDIFrameHost(IntPtr documentWindow) => document = documentWindow;

        public IntPtr document;
    }
}
