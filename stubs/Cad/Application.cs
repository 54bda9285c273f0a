// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): the application, its documents and system variables.
#if NANOCAD
namespace HostMgd.ApplicationServices
#else
namespace Autodesk.AutoCAD.ApplicationServices
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using HostMgd.EditorInput;
    using HostMgd.Windows;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.Runtime;
    using CadException = Teigha.Runtime.Exception;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Windows;
    using CadException = Autodesk.AutoCAD.Runtime.Exception;
#endif

    /// <summary>The host application: its documents, system variables, windows and context menus.</summary>
    public class Application
    {
        private static readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["OSMODE"] = 0,
            ["AUTOSNAP"] = 0,
            ["ORTHOMODE"] = 0,
            ["DIMBLK"] = string.Empty,
            ["DIMBLK1"] = string.Empty,
            ["DIMBLK2"] = string.Empty,
            ["DIMLDRBLK"] = string.Empty,
            ["PICKFIRST"] = 1,
        };

        private static readonly Dictionary<RXClass, List<ContextMenuExtension>> ContextMenus = new Dictionary<RXClass, List<ContextMenuExtension>>();

        protected Application()
        {
        }

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>The main window of the host (a handle only).</summary>
        public static MainWindowInfo MainWindow { get; } = new MainWindowInfo();

        /// <summary>The application's automation object.</summary>
        public static object AcadApplication { get; } = new AutomationApplication();

        /// <summary>
        /// A system variable. VIEWSIZE is the height of the current view, CLAYER the current layer's name, DIMBLK the
        /// arrow block of dimensions (setting it to a name adds an arrow block of that name to the drawing).
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            var doc = DocumentManager.MdiActiveDocument;
            switch (name?.ToUpperInvariant())
            {
                case "VIEWSIZE":
                    return doc?.Editor.GetCurrentView().Height ?? 100.0;
                case "CLAYER":
                    return doc?.Database.Clayer.Object is LayerTableRecord layer ? layer.Name : "0";
                case "DWGNAME":
                    return doc?.Name ?? string.Empty;
            }

            if (name != null && Variables.TryGetValue(name, out var value))
                return value;
            throw new CadException(ErrorStatus.InvalidInput, "unknown system variable " + name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            var doc = DocumentManager.MdiActiveDocument;
            switch (name?.ToUpperInvariant())
            {
                case "CLAYER":
                    var layers = (LayerTable)doc.Database.LayerTableId.Object;
                    doc.Database.Clayer = layers[(string)value];
                    return;
                case "DIMBLK":
                case "DIMBLK1":
                case "DIMBLK2":
                case "DIMLDRBLK":
                    var blockName = value as string ?? string.Empty;
                    if (doc != null && blockName.Length > 0 && blockName != ".")
                        ArrowBlocks.Ensure(doc.Database, blockName);
                    Variables[name] = blockName == "." ? string.Empty : blockName;
                    return;
            }

            Variables[name ?? throw new CadException(ErrorStatus.InvalidInput)] = value;
        }

        public static void ShowAlertDialog(string message) => DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\n" + message);

        public static bool? ShowModalWindow(System.Windows.Window formToShow) => formToShow.ShowDialog();

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow) => formToShow.ShowDialog();

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow, bool persistSizeAndPosition) => formToShow.ShowDialog();

        public static void ShowModelessWindow(System.Windows.Window formToShow) => formToShow.Show();

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window formToShow) => formToShow.Show();

        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window formToShow, bool persistSizeAndPosition) => formToShow.Show();

        /// <summary>Adds a menu to the context menu of objects of the class.</summary>
        public static void AddObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension menuExtension)
        {
            if (!ContextMenus.TryGetValue(runtimeClass, out var list))
                ContextMenus.Add(runtimeClass, list = new List<ContextMenuExtension>());
            list.Add(menuExtension);
        }

        public static void RemoveObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension menuExtension)
        {
            if (ContextMenus.TryGetValue(runtimeClass, out var list))
                list.Remove(menuExtension);
        }

        /// <summary>The context menus added for objects of the class (or of its base classes).</summary>
        public static IReadOnlyList<ContextMenuExtension> GetObjectContextMenuExtensions(RXClass runtimeClass) =>
            ContextMenus.Where(p => runtimeClass.IsDerivedFrom(p.Key)).SelectMany(p => p.Value).ToList();

        public static event EventHandler Idle;

        internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The main window of the host.</summary>
    public class MainWindowInfo
    {
        public IntPtr Handle => IntPtr.Zero;

        public string Text { get; set; } = string.Empty;
    }

    /// <summary>The automation object of the application (zooming has nothing to show here).</summary>
    public class AutomationApplication
    {
        public void ZoomExtents()
        {
        }

        public void ZoomAll()
        {
        }

        public void Update()
        {
        }
    }

    /// <summary>Arrow blocks that the host adds when dimensions name them.</summary>
    internal static class ArrowBlocks
    {
        public static void Ensure(Database db, string name)
        {
            var blocks = (BlockTable)db.BlockTableId.Object;
            if (blocks.Has(name))
                return;
            var tr = db.TransactionManager.TopTransaction;
            var btr = new BlockTableRecord { Name = name };
            blocks.Add(btr);
            var arrow = new Solid(
                new Point3d(0, 0, 0),
                new Point3d(-1, 1.0 / 6, 0),
                new Point3d(-1, -1.0 / 6, 0));
            btr.AppendEntity(arrow);
        }
    }

    /// <summary>The open documents; one of them is active.</summary>
    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();
        private Document _active;

        internal DocumentCollection()
        {
        }

        public Document MdiActiveDocument
        {
            get => _active;
            set
            {
                if (value != null && !_documents.Contains(value))
                    _documents.Add(value);
                _active = value;
                if (value != null)
                    HostApplicationServices.WorkingDatabase = value.Database;
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        public Document CurrentDocument => _active;

        public int Count => _documents.Count;

        public bool IsApplicationContext => false;

        public event DocumentCollectionEventHandler DocumentActivated;

        public event DocumentCollectionEventHandler DocumentCreated;

        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        /// <summary>A new drawing (with the default tables), made the active document.</summary>
        public Document Add(string templateFileName) => Open(new Database(true, false), templateFileName);

        /// <summary>Opens a drawing that is already in memory as a document and makes it active.</summary>
        public Document Open(Database database, string name)
        {
            var doc = new Document(database, string.IsNullOrEmpty(name) ? "Drawing" + (_documents.Count + 1) + ".dwg" : name);
            _documents.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>Opens a drawing file (see Database.ReadDwgFile).</summary>
        public Document Open(string fileName) => Open(fileName, false, null);

        public Document Open(string fileName, bool forReadOnly, string password)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, true, password);
            return Open(db, fileName);
        }

        public Document GetDocument(Database db) => _documents.FirstOrDefault(d => d.Database == db);

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _documents.Remove(doc);
            if (_active == doc)
                MdiActiveDocument = _documents.LastOrDefault();
        }

        public IEnumerator GetEnumerator() => _documents.ToList().GetEnumerator();
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>A document: a drawing, its editor, its lock and the commands sent to it.</summary>
    public class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public string Name { get; }

        public TransactionManager TransactionManager => Database.TransactionManager;

        public bool IsReadOnly => false;

        public bool IsActive => Application.DocumentManager.MdiActiveDocument == this;

        public int LockMode => LockCount > 0 ? 1 : 0;

        internal int LockCount { get; set; }

        /// <summary>Strings sent to the command line, in order (a runner may run them after the current command).</summary>
        public List<string> SentStrings { get; } = new List<string>();

        public event EventHandler<CommandEventArgs> CommandWillStart;

        public event EventHandler<CommandEventArgs> CommandEnded;

        public DocumentLock LockDocument() => new DocumentLock(this);

        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails) =>
            new DocumentLock(this);

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => SentStrings.Add(command);

        public void CloseAndDiscard() => Application.DocumentManager.Close(this);

        internal void RaiseCommandWillStart(string name) => CommandWillStart?.Invoke(this, new CommandEventArgs(name));

        internal void RaiseCommandEnded(string name) => CommandEnded?.Invoke(this, new CommandEventArgs(name));
    }

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public enum DocumentLockMode
    {
        NotLocked = 0,
        AutoWrite = 1,
        Write = 4,
        ExclusiveWrite = 8,
    }

    /// <summary>A lock of a document, released on dispose.</summary>
    public sealed class DocumentLock : IDisposable
    {
        private Document _document;

        internal DocumentLock(Document document)
        {
            _document = document;
            document.LockCount++;
        }

        public void Dispose()
        {
            if (_document == null)
                return;
            _document.LockCount--;
            _document = null;
        }
    }
}

#if !NANOCAD
namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The host application (the same as Autodesk.AutoCAD.ApplicationServices.Application).</summary>
    public sealed class Application : Autodesk.AutoCAD.ApplicationServices.Application
    {
        private Application()
        {
        }
    }
}
#endif
