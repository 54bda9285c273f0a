// Stand-in of the Revit API for running the add-ins here: the window hosts of the documents (a document tab's
// content and the handle of its document window).
using System;

namespace UIFramework
{
    public class MFCMDIChildFrameControl : System.Windows.Controls.ContentControl
    {
    }

    public class MFCMDIFrameHost
    {
        public MFCMDIFrameHost(IntPtr documentWindow) => document = documentWindow;

        public IntPtr document;
    }
}
