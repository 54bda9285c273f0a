// Stand-in of the Revit API for running the add-ins here: the application, which holds the open documents and
// their events. The one that runs the add-ins reads model files through DocumentLoader and raises the events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private Autodesk.Revit.Creation.Application _create;

        public Application()
        {
            Documents = new DocumentSet();
        }

        public DocumentSet Documents { get; }

        /// <summary>
        /// Unless the runner sets it, this reports a fixed default. In Revit the version number is
        /// read-only and comes from the running program.
        /// </summary>
        public string VersionNumber { get; set; } = "2026";

        public string VersionName => "Revit " + VersionNumber;

        public string VersionBuild { get; set; } = "0";

        public LanguageType Language { get; set; } = LanguageType.English_USA;

        /// <summary>
        /// Defaults to the operating-system account name. Revit gives the user name set in its own
        /// options.
        /// </summary>
        public string Username { get; set; } = Environment.UserName;

        public string SharedParametersFilename { get; set; } = string.Empty;

        public bool IsValidObject => true;

        /// <summary>The shortest curve length that makes a curve (in feet).</summary>
        public double ShortCurveTolerance => 1.0 / 256;

        public Autodesk.Revit.Creation.Application Create => _create ??= new Autodesk.Revit.Creation.Application();

        /// <summary>Reads a model file into a document (set by the one that runs the add-ins).</summary>
        public Func<Application, string, Document> DocumentLoader { get; set; }

        /// <summary>Writes a document to a model file (set by the one that runs the add-ins).</summary>
        public Action<Document, string> DocumentSaver { get; set; }

        /// <summary>The appearance assets of the library.</summary>
        public IList<Asset> Assets { get; } = new List<Asset>();

        /// <summary>
        /// The asset type is ignored, and every asset of the library comes back as a new list.
        /// Revit returns only the assets of the given type.
        /// </summary>
        public IList<Asset> GetAssets(AssetType assetType) => Assets.ToList();

        public DefinitionFile OpenSharedParameterFile() => DefinitionFiles.Open(SharedParametersFilename);

        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            var doc = new Document(this);
            doc.SetUnits(new Units(unitSystem));
            RaiseDocumentCreated(doc);
            return doc;
        }

        /// <summary>
        /// The template file is never read or checked, so the document starts empty. Revit builds
        /// it from the template and fails on a file it can't open.
        /// </summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var doc = new Document(this);
            RaiseDocumentCreated(doc);
            return doc;
        }

        public Document OpenDocumentFile(string fileName) => OpenDocumentFile(ModelPathUtils.ConvertUserVisiblePathToModelPath(fileName), new OpenOptions());

        /// <summary>The open document of the path, or the one the loader reads; null where there is no loader.</summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions)
        {
            var path = ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath);
            var open = Documents.OfType<Document>().FirstOrDefault(d => string.Equals(d.PathName, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
                return open;
            DocumentOpening?.Invoke(this, new DocumentOpeningEventArgs(path));
            var doc = DocumentLoader?.Invoke(this, path);
            if (doc == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException($"The model \"{path}\" can't be read.");
            if (string.IsNullOrEmpty(doc.PathName))
                doc.PathName = path;
            // Only the option that keeps worksets marks the document detached. In Revit the option
            // that discards worksets also detaches the document from its central model.
            if (openOptions?.DetachFromCentralOption == DetachFromCentralOption.DetachAndPreserveWorksets)
                doc.IsDetached = true;
            if (!Documents.Contains(doc))
                Documents.Insert(doc);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(doc, RevitAPIEventStatus.Succeeded));
            return doc;
        }

        #region Events

        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;

        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;

        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;

        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;

        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;

        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;

        public event EventHandler<DocumentReloadingLatestEventArgs> DocumentReloadingLatest;

        public event EventHandler<DocumentReloadedLatestEventArgs> DocumentReloadedLatest;

        public event EventHandler<DocumentWorksharingEnabledEventArgs> DocumentWorksharingEnabled;

        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        public void RaiseDocumentOpened(Document document) =>
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document, RevitAPIEventStatus.Succeeded));

        public void RaiseDocumentCreated(Document document) => DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(document));

        public void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));

        internal void RaiseDocumentClosed(Document document) =>
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document.GetHashCode(), RevitAPIEventStatus.Succeeded));

        /// <summary>
        /// Raises the saving and saved events one right after the other, with nothing written
        /// between them. In Revit the saving event comes before the file is written and the saved
        /// event after it.
        /// </summary>
        internal void RaiseDocumentSaved(Document document)
        {
            DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(document));
            DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(document));
        }

        internal void RaiseDocumentSavedAs(Document document, string pathName)
        {
            DocumentSavingAs?.Invoke(this, new DocumentSavingAsEventArgs(document, pathName));
            DocumentSavedAs?.Invoke(this, new DocumentSavedAsEventArgs(document, pathName));
        }

        internal void RaiseDocumentChanged(Document document, string transactionName, (List<ElementId> Added, List<ElementId> Modified, List<ElementId> Deleted) changes) =>
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document, transactionName, changes.Added, changes.Modified, changes.Deleted));

        public void RaiseDocumentSynchronizedWithCentral(Document document)
        {
            DocumentSynchronizingWithCentral?.Invoke(this, new DocumentSynchronizingWithCentralEventArgs(document));
            DocumentSynchronizedWithCentral?.Invoke(this, new DocumentSynchronizedWithCentralEventArgs(document, RevitAPIEventStatus.Succeeded));
        }

        public void RaiseDocumentReloadedLatest(Document document)
        {
            DocumentReloadingLatest?.Invoke(this, new DocumentReloadingLatestEventArgs(document));
            DocumentReloadedLatest?.Invoke(this, new DocumentReloadedLatestEventArgs(document));
        }

        public void RaiseDocumentWorksharingEnabled(Document document) =>
            DocumentWorksharingEnabled?.Invoke(this, new DocumentWorksharingEnabledEventArgs(document));

        internal void RaiseFailuresProcessing(FailuresProcessingEventArgs args) => FailuresProcessing?.Invoke(this, args);

        #endregion
    }

    /// <summary>The application as add-ins see it at start-up: the same documents and events.</summary>
    public class ControlledApplication
    {
        private readonly Application _application;

        internal ControlledApplication(Application application) => _application = application;

        public string VersionNumber => _application.VersionNumber;

        public string VersionName => _application.VersionName;

        public string VersionBuild => _application.VersionBuild;

        public LanguageType Language => _application.Language;

        public string SharedParametersFilename
        {
            get => _application.SharedParametersFilename;
            set => _application.SharedParametersFilename = value;
        }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add => _application.DocumentOpened += value;
            remove => _application.DocumentOpened -= value;
        }

        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening
        {
            add => _application.DocumentOpening += value;
            remove => _application.DocumentOpening -= value;
        }

        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated
        {
            add => _application.DocumentCreated += value;
            remove => _application.DocumentCreated -= value;
        }

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing
        {
            add => _application.DocumentClosing += value;
            remove => _application.DocumentClosing -= value;
        }

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed
        {
            add => _application.DocumentClosed += value;
            remove => _application.DocumentClosed -= value;
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged
        {
            add => _application.DocumentChanged += value;
            remove => _application.DocumentChanged -= value;
        }

        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral
        {
            add => _application.DocumentSynchronizingWithCentral += value;
            remove => _application.DocumentSynchronizingWithCentral -= value;
        }

        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral
        {
            add => _application.DocumentSynchronizedWithCentral += value;
            remove => _application.DocumentSynchronizedWithCentral -= value;
        }

        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing
        {
            add => _application.FailuresProcessing += value;
            remove => _application.FailuresProcessing -= value;
        }
    }

    public enum LanguageType
    {
        Unknown,
        English_USA,
        German,
        Spanish,
        Russian,
        Chinese_Simplified,
    }
}

namespace Autodesk.Revit.DB
{
    public class DocumentSet : System.Collections.Generic.IEnumerable<Document>
    {
        private readonly List<Document> _items = new List<Document>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(Document document) => _items.Contains(document);

        public bool Insert(Document document)
        {
            if (_items.Contains(document))
                return false;
            _items.Add(document);
            return true;
        }

        public int Erase(Document document) => _items.Remove(document) ? 1 : 0;

        public System.Collections.Generic.IEnumerator<Document> GetEnumerator() => _items.ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
