/*
 * Base class for connect operations. It takes the document that is active when the service is
 * built and gives each instance its own `ResultService`.
 */
using ModPlusAPI.Services;
using syriRix.Abstractions;
using static RenbeRia.ModPlus;
using Autodesk.Revit.DB;

namespace syriRix.Services
{
    internal abstract class BaseConnectService
    {
        protected BaseConnectService()
        {
            // This needs an active UI document at construction time. The document is fixed for the
            // life of the service.
            Document = UiApplication.ActiveUIDocument.Document;
            ResultService = new ResultService();
        }

        public Document Document { get;  }

        public ResultService ResultService { get; }

        public abstract void Connect(ISettings settings);
    }
}
