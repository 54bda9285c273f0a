/*
 * Subscribes to Revit application events for the life of the object and re-raises them as its own
 * events, classifying documents as host or linked. A change notification becomes a DocumentChange.
 * A closing event is routed to the host-closing or linked-closing event. Opened and synchronize
 * events pass straight through. Dispose unsubscribes and sets _disposed, which every handler and
 * every pending idling action checks before doing anything.
 */
namespace obnoTro.Service.Revit
{
    using System;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using RenbeRia;

    public class RevitDocumentMonitor : IDisposable
    {
        private readonly Application _revitApp;
        private readonly Document _hostDocument;
        /// <summary>
        /// Decides whether a document counts as linked. A null delegate is replaced by one that
        /// always returns false, so no document is ever treated as linked.
        /// </summary>
        private readonly Func<Document, bool> _isLinkedDocument;
        private bool _disposed;

        public RevitDocumentMonitor(Application revitApp, Document hostDocument, Func<Document, bool> isLinkedDocument)
        {
            _revitApp = revitApp;
            _hostDocument = hostDocument;
            _isLinkedDocument = isLinkedDocument ?? (_ => false);

            // With no application object nothing is subscribed, so none of the document events is
            // ever raised.
            if (_revitApp != null)
            {
                _revitApp.DocumentChanged += OnDocumentChanged;
                _revitApp.DocumentClosing += OnDocumentClosing;
                _revitApp.DocumentOpened += OnDocumentOpened;
                _revitApp.DocumentSynchronizedWithCentral += OnDocumentSynchronizedWithCentral;
            }
        }

        public event EventHandler<DocumentChange> DocumentChanged;

        public event EventHandler<DocumentClosingEventArgs> HostDocumentClosing;

        public event EventHandler<DocumentClosingEventArgs> LinkedDocumentClosing;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> SynchronizedWithCentral;

        /// <summary>
        /// The handler removes itself before running, so the action runs at most once, on the first
        /// Idling event after this call. If the monitor was disposed in the meantime, the action is
        /// dropped. Otherwise it runs through SafeExecute.Execute.
        /// </summary>
        public void RunOnIdling(Action action)
        {
            EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> handler = null!;
            handler = (sender, args) =>
            {
                ModPlus.UiApplication.Idling -= handler;
                if (_disposed)
                    return;

                ModPlusAPI.SafeExecute.Execute(action);
            };

            ModPlus.UiApplication.Idling += handler;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag makes any later Dispose call return at once and stops handlers from
            // forwarding events.
            _disposed = true;
            if (_revitApp != null)
            {
                _revitApp.DocumentChanged -= OnDocumentChanged;
                _revitApp.DocumentClosing -= OnDocumentClosing;
                _revitApp.DocumentOpened -= OnDocumentOpened;
                _revitApp.DocumentSynchronizedWithCentral -= OnDocumentSynchronizedWithCentral;
            }
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (_disposed)
                return;

            var document = e.GetDocument();
            if (document == null)
                return;

            // The host and linked flags are computed independently. A change in a document that is
            // neither is still raised, with both flags false.
            var change = new DocumentChange(
                document,
                IsHostDocument(document),
                _isLinkedDocument(document),
                e.GetAddedElementIds(),
                e.GetModifiedElementIds(),
                e.GetDeletedElementIds());

            DocumentChanged?.Invoke(this, change);
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (_disposed || e?.Document == null)
                return;

            // The host check comes first, so a host document is never reported as a linked
            // document closing. A document that is neither raises no event.
            if (IsHostDocument(e.Document))
                HostDocumentClosing?.Invoke(this, e);
            else if (_isLinkedDocument(e.Document))
                LinkedDocumentClosing?.Invoke(this, e);
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            if (_disposed)
                return;

            DocumentOpened?.Invoke(this, e);
        }

        private void OnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            if (_disposed)
                return;

            SynchronizedWithCentral?.Invoke(this, e);
        }

        /// <summary>
        /// Uses the same hash-code comparison as DocumentResolver.IsHost.
        /// </summary>
        private bool IsHostDocument(Document document)
        {
            return document != null
                && _hostDocument != null
                && document.GetHashCode() == _hostDocument.GetHashCode();
        }
    }
}
