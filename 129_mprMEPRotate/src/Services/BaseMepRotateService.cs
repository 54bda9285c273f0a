using Autodesk.Revit.UI;

namespace mprMEPRotate.Services
{
    /// <summary>
    /// The active document of the services, taken when the service is created; the accept button of their windows
    /// turns on after the first change.
    /// </summary>
    public abstract class BaseMepRotateService
    {
        protected BaseMepRotateService()
        {
            UiDocument = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
        }

        protected UIDocument UiDocument { get; }

        protected Autodesk.Revit.DB.Document Document => UiDocument.Document;

        /// <summary>
        /// Something was rotated, so there is something to accept
        /// </summary>
        public bool IsActiveAcceptButton { get; protected set; }
    }
}
