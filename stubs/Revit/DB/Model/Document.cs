// Stand-in of the Revit API for running the add-ins here: the document, an in-memory table of elements by id.
// A model is made in code: new Document(application) { Title = ... }, then AddElement for each element (or the
// Create methods of the element classes inside a transaction). Transactions snapshot the document and roll
// back to the snapshot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public class Document : IDisposable
    {
        private SortedDictionary<long, Element> _elements = new SortedDictionary<long, Element>();
        private long _nextId = 1;
        private Dictionary<ElementTypeGroup, ElementId> _defaultTypes = new Dictionary<ElementTypeGroup, ElementId>();
        private Dictionary<ElementId, ElementId> _defaultFamilyTypes = new Dictionary<ElementId, ElementId>();
        private Units _units = new Units(UnitSystem.Metric);
        private bool _closed;
        private View _activeView;
        internal HashSet<(long, long)> Joins = new HashSet<(long, long)>();

        /// <summary>The names of the export setups saved in the document.</summary>
        public IList<string> ExportSetupNames { get; } = new List<string>();

        [NoSnapshot]
        internal readonly List<TransactionScope> OpenScopes = new List<TransactionScope>();

        [NoSnapshot]
        internal Autodesk.Revit.UI.UIDocument UIDocument;

        [NoSnapshot]
        private Autodesk.Revit.Creation.Document _create;

        [NoSnapshot]
        private Autodesk.Revit.Creation.FamilyItemFactory _familyCreate;

        public Document(Application application)
        {
            Application = application ?? new Application();
            Settings = new DocumentSettings(this);
            ParameterBindings = new BindingMap(this);
            WorksetTable = new WorksetTable(this);
            FamilyManager = new FamilyManager(this);
            Application.Documents.Insert(this);
        }

        public Application Application { get; }

        /// <summary>The guid that the element unique ids start with.</summary>
        public Guid DocumentGuid { get; set; } = Guid.NewGuid();

        public string Title { get; set; } = "Project1";

        public string PathName { get; set; } = string.Empty;

        public bool IsFamilyDocument { get; set; }

        public bool IsLinked { get; set; }

        public bool IsWorkshared { get; set; }

        public bool IsDetached { get; set; }

        /// <summary>The synchronizations with the central model made so far, by their options.</summary>
        public List<SynchronizeWithCentralOptions> Synchronizations { get; } = new List<SynchronizeWithCentralOptions>();

        /// <summary>
        /// Only the options are recorded and the modified flag cleared; the transact options are
        /// not used and no central model is touched in this stub, unlike Revit, which saves the
        /// local changes to the central model and reloads the changes of others.
        /// </summary>
        public void SynchronizeWithCentral(TransactWithCentralOptions transactOptions, SynchronizeWithCentralOptions options)
        {
            if (!IsWorkshared)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is not workshared.");
            Synchronizations.Add(options);
            IsModified = false;
        }

        public bool IsReadOnly { get; set; }

        public bool IsModified { get; internal set; }

        public bool IsValidObject => !_closed;

        public bool IsModifiable => OpenScopes.Any(s => s.Kind != TransactionScopeKind.Group);

        public View ActiveView
        {
            get => _activeView != null && Contains(_activeView) ? _activeView : null;
            set => _activeView = value;
        }

        public DocumentSettings Settings { get; }

        public BindingMap ParameterBindings { get; }

        internal WorksetTable WorksetTable { get; }

        public FamilyManager FamilyManager { get; }

        /// <summary>The family that a family document edits.</summary>
        public Family OwnerFamily { get; set; }

        public ProjectLocationSet ProjectLocations => new ProjectLocationSet(AllElements().OfType<ProjectLocation>());

        public ProjectLocation ActiveProjectLocation => AllElements().OfType<ProjectLocation>().FirstOrDefault() ?? AddElement(new ProjectLocation());

        public PrintManager PrintManager => _printManager ??= new PrintManager(this);

        [NoSnapshot]
        private PrintManager _printManager;

        public DisplayUnit DisplayUnitSystem => _units.UnitSystem == UnitSystem.Metric ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;

        public Autodesk.Revit.Creation.Document Create => _create ??= new Autodesk.Revit.Creation.Document(this);

        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate => _familyCreate ??= new Autodesk.Revit.Creation.FamilyItemFactory(this);

        public Units GetUnits() => _units;

        public void SetUnits(Units units) => _units = units;

        #region Elements

        /// <summary>Puts an element made in code into the document and gives it the next id.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            if (element.Document == this && Contains(element))
                return element;
            element.Document = this;
            element.Id = NextId();
            _elements[element.Id.Value] = element;
            foreach (var p in element.ParameterList)
                p.Element = element;
            IsModified = true;
            element.OnAdded();
            return element;
        }

        internal ElementId NextId() => new ElementId(_nextId++);

        internal IEnumerable<Element> AllElements() => _elements.Values;

        internal bool Contains(Element element) =>
            element != null && _elements.TryGetValue(element.Id.Value, out var e) && ReferenceEquals(e, element);

        public Element GetElement(ElementId id) =>
            id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;

        public Element GetElement(string uniqueId) => _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        /// <summary>Deletes the elements and those that depend on them (instances of a deleted type, inserts of a
        /// deleted host, view-specific elements of a deleted view, viewports of a deleted view).</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var deleted = new List<ElementId>();
            var queue = new Queue<Element>(elementIds.Select(GetElement).Where(e => e != null));
            if (queue.Count == 0 && elementIds.Count > 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The elements are not in the document.");
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                if (!_elements.Remove(e.Id.Value))
                    continue;
                deleted.Add(e.Id);
                ((e as MEPCurve)?.ConnectorManager ?? (e as FamilyInstance)?.MEPModel?.ConnectorManager)?.DisconnectAll();
                foreach (var d in DependentsOf(e).ToList())
                    queue.Enqueue(d);
            }

            if (deleted.Count > 0)
                IsModified = true;
            return deleted;
        }

        internal IEnumerable<Element> DependentsOf(Element element)
        {
            var id = element.Id;
            foreach (var e in _elements.Values)
            {
                if (ReferenceEquals(e, element))
                    continue;
                if (e.OwnerViewId == id ||
                    (element is ElementType && e.GetTypeId() == id) ||
                    (e is FamilyInstance fi && fi.HostId == id) ||
                    (e is Viewport vp && vp.ViewId == id) ||
                    (element is Family && e is FamilySymbol fs && fs.FamilyId == id) ||
                    (e is Opening o && o.HostId == id))
                    yield return e;
            }
        }

        /// <summary>A copy of the element (its fields and parameters) put into the document with a new id.</summary>
        internal Element CopyOf(Element source, Document into = null)
        {
            var copy = ElementCopier.Copy(source);
            return (into ?? this).AddElement(copy);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Revit, where Regenerate updates the elements' geometry
        /// and other derived data after changes made in the open transaction.
        /// </summary>
        public void Regenerate()
        {
        }

        #endregion

        #region Units, types, phases, worksets

        public ElementId GetDefaultElementTypeId(ElementTypeGroup defaultTypeId) =>
            _defaultTypes.TryGetValue(defaultTypeId, out var id) ? id : ElementId.InvalidElementId;

        public void SetDefaultElementTypeId(ElementTypeGroup defaultTypeId, ElementId typeId) => _defaultTypes[defaultTypeId] = typeId;

        public ElementId GetDefaultFamilyTypeId(ElementId familyCategoryId) =>
            _defaultFamilyTypes.TryGetValue(familyCategoryId, out var id) ? id : ElementId.InvalidElementId;

        public void SetDefaultFamilyTypeId(ElementId familyCategoryId, ElementId familyTypeId) => _defaultFamilyTypes[familyCategoryId] = familyTypeId;

        public PhaseArray Phases => new PhaseArray(AllElements().OfType<Phase>());

        public WorksetTable GetWorksetTable() => WorksetTable;

        public ModelPath GetWorksharingCentralModelPath() =>
            IsWorkshared ? ModelPathUtils.ConvertUserVisiblePathToModelPath(CentralPath ?? PathName) : null;

        /// <summary>The path of a model stored in the cloud (none here).</summary>
        public ModelPath GetCloudModelPath() => null;

        /// <summary>The path of the central model of a workshared document.</summary>
        public string CentralPath { get; set; }

        public Room GetRoomAtPoint(XYZ point) => GetRoomAtPoint(point, null);

        /// <summary>
        /// The phase is not used in this stub: the first room that holds the point is returned
        /// whatever its phase, unlike Revit, which looks only at the rooms of the given phase.
        /// </summary>
        public Room GetRoomAtPoint(XYZ point, Phase phase) =>
            AllElements().OfType<Room>().FirstOrDefault(r => r.IsPointInRoom(point));

        public Space GetSpaceAtPoint(XYZ point) => GetSpaceAtPoint(point, null);

        /// <summary>
        /// As for rooms, the phase is ignored here, while Revit picks only a space of the given
        /// phase.
        /// </summary>
        public Space GetSpaceAtPoint(XYZ point, Phase phase) =>
            AllElements().OfType<Space>().FirstOrDefault(s => s.IsPointInSpace(point));

        #endregion

        #region Files

        public bool Close() => Close(true);

        public bool Close(bool saveModified)
        {
            if (OpenScopes.Count > 0)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has an open transaction.");
            if (saveModified && IsModified && !string.IsNullOrEmpty(PathName))
                Save();
            _closed = true;
            Application.Documents.Erase(this);
            Application.RaiseDocumentClosed(this);
            return true;
        }

        /// <summary>
        /// Writes no file in this stub, unlike Revit, which saves the model to its file; here it
        /// only clears the modified flag and raises the saved event.
        /// </summary>
        public void Save()
        {
            IsModified = false;
            Application.RaiseDocumentSaved(this);
        }

        /// <summary>
        /// The save options are ignored in this stub, whereas in Revit they change how the file is
        /// saved.
        /// </summary>
        public void Save(SaveOptions options) => Save();

        public void SaveAs(string filepath) => SaveAs(filepath, null);

        /// <summary>Renames the document to the file; the file itself is written by the one that reads models
        /// (a touch file here, so that callers that look for it find it).</summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            var original = PathName;
            PathName = filepath;
            Title = Path.GetFileNameWithoutExtension(filepath);
            if (Application.DocumentSaver != null)
                Application.DocumentSaver(this, filepath);
            else if (!File.Exists(filepath))
                File.WriteAllText(filepath, string.Empty);
            IsModified = false;
            Application.RaiseDocumentSavedAs(this, original);
        }

        public void SaveAs(ModelPath path, SaveAsOptions options) => SaveAs(ModelPathUtils.ConvertModelPathToUserVisiblePath(path), options);

        public Family LoadFamily(Document familyDocument, IFamilyLoadOptions familyLoadOptions)
        {
            var source = familyDocument.OwnerFamily;
            var existing = AllElements().OfType<Family>().FirstOrDefault(f => f.Name == (source?.Name ?? familyDocument.Title));
            if (existing != null)
            {
                // The answer that OnFamilyFound gives is ignored in this stub, so a family already
                // loaded under the same name is never reloaded or overwritten; in Revit the load
                // options decide whether it is.
                familyLoadOptions?.OnFamilyFound(true, out _);
                return existing;
            }

            var family = AddElement(new Family { Name = source?.Name ?? familyDocument.Title });
            family.FamilyCategory = source?.FamilyCategory ?? familyDocument.OwnerFamily?.FamilyCategory;
            foreach (var type in familyDocument.FamilyManager.Types.OfType<FamilyType>().DefaultIfEmpty(new FamilyType(familyDocument.Title)))
                AddElement(new FamilySymbol { Name = type.Name, FamilyId = family.Id, Category = family.FamilyCategory });
            return family;
        }

        public bool LoadFamily(string filename) => LoadFamily(filename, out _);

        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            family = null;
            var doc = Application.OpenDocumentFile(filename);
            if (doc == null)
                return false;
            family = LoadFamily(doc, familyLoadOptions);
            return true;
        }

        public Document EditFamily(Family loadedFamily)
        {
            var doc = new Document(Application) { IsFamilyDocument = true, Title = loadedFamily.Name };
            doc.OwnerFamily = new Family { Name = loadedFamily.Name, FamilyCategory = loadedFamily.FamilyCategory };
            foreach (var symbol in loadedFamily.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>())
                doc.FamilyManager.NewType(symbol.Name);
            return doc;
        }

        /// <summary>Exports are written by the model's exporter where one is set; else a file that names what was exported.</summary>
        public bool Export(string folder, string name, ViewSet views, DWFExportOptions options) => Exported(folder, name, views?.Size ?? 0);

        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options) => Exported(folder, name + ".dwg", views?.Count ?? 0);

        public bool Export(string folder, string name, ICollection<ElementId> views, DXFExportOptions options) => Exported(folder, name + ".dxf", views?.Count ?? 0);

        public bool Export(string folder, string name, ViewSet views, DWFXExportOptions options) => Exported(folder, name + ".dwfx", views?.Size ?? 0);

        public bool Export(string folder, IList<ElementId> viewIds, PDFExportOptions options) =>
            Exported(folder, (options?.FileName ?? Title) + ".pdf", viewIds?.Count ?? 0);

        public void Export(string folder, string name, ImageExportOptions options)
        {
        }

        private bool Exported(string folder, string name, int count)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), $"{Title}: {count} view(s)");
            return true;
        }

        public bool Link(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            var type = AddElement(new CADLinkType { Name = Path.GetFileName(file) });
            type.LoadFrom(file);
            var instance = AddElement(new ImportInstance { OwnerViewId = options?.ThisViewOnly == true ? pDBView?.Id ?? ElementId.InvalidElementId : ElementId.InvalidElementId });
            instance.ChangeTypeId(type.Id);
            elementId = instance.Id;
            return true;
        }

        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            var linked = Link(file, options, pDBView, out elementId);
            if (GetElement(elementId) is ImportInstance ii)
                ii.IsLinked = false;
            return linked;
        }

        #endregion

        #region Failures

        /// <summary>The failures posted in the open transaction.</summary>
        internal List<FailureMessage> PostedFailures = new List<FailureMessage>();

        /// <summary>The names of the committed transactions, in order.</summary>
        [NoSnapshot]
        internal List<string> TransactionNames = new List<string>();

        /// <summary>The warnings committed into the model.</summary>
        internal List<FailureMessage> Warnings = new List<FailureMessage>();

        /// <summary>The model's warnings: those whose failing elements are all still there.</summary>
        public IList<FailureMessage> GetWarnings() =>
            Warnings.Where(w => w.GetFailingElements().All(id => GetElement(id) != null)).ToList();

        public FailureMessageKey PostFailure(FailureMessage failure)
        {
            if (!IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("A failure can only be posted in a transaction.");
            PostedFailures.Add(failure);
            return new FailureMessageKey();
        }

        #endregion

        public void Dispose()
        {
        }

        public override string ToString() => Title;
    }

    public class FailureMessageKey
    {
    }

    public class SaveOptions
    {
    }

    public class SaveAsOptions
    {
    }
}
