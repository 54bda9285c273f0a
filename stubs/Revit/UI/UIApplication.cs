// Stand-in of the Revit API for running the add-ins here: the user interface application, documents and views,
// the add-in interfaces, external events and command data. The one that runs the add-ins makes a UIApplication
// of an Application, opens or sets the active document, and raises the UI events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        private Document _activeDocument;
        internal readonly List<RibbonPanel> RibbonPanels = new List<RibbonPanel>();
        internal readonly List<string> RibbonTabs = new List<string>();
        internal readonly Dictionary<Guid, DockablePane> DockablePanes = new Dictionary<Guid, DockablePane>();

        public UIApplication(Application application)
        {
            Application = application;
            Current = this;
        }

        /// <summary>The application the external events run in: the last one made.</summary>
        internal static UIApplication Current { get; private set; }

        public Application Application { get; }

        public UIDocument ActiveUIDocument =>
            _activeDocument != null && _activeDocument.IsValidObject ? UIDocument.Of(_activeDocument) : null;

        public IntPtr MainWindowHandle { get; set; } = IntPtr.Zero;

        /// <summary>The commands posted, in order (they run when the one that runs the add-ins takes them).</summary>
        public IList<RevitCommandId> PostedCommands { get; } = new List<RevitCommandId>();

        /// <summary>Makes the document the active one (its active view stays as it is).</summary>
        public UIDocument SetActiveDocument(Document document)
        {
            if (!Application.Documents.Contains(document))
                Application.Documents.Insert(document);
            _activeDocument = document;
            return UIDocument.Of(document);
        }

        public UIDocument OpenAndActivateDocument(string fileName) =>
            OpenAndActivateDocument(ModelPathUtils.ConvertUserVisiblePathToModelPath(fileName), new OpenOptions(), false);

        /// <summary>
        /// detachAndPrompt is ignored here, unlike Revit, where it decides whether a workshared
        /// model is detached with a prompt.
        /// </summary>
        public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt)
        {
            var doc = Application.OpenDocumentFile(modelPath, openOptions);
            var previous = ActiveUIDocument?.ActiveView;
            var uiDoc = SetActiveDocument(doc);
            if (doc.ActiveView != null)
                RaiseViewActivated(previous, doc.ActiveView);
            return uiDoc;
        }

        /// <summary>
        /// Only checks for null, unlike Revit, which also refuses a command that cannot be posted
        /// in its current state.
        /// </summary>
        public bool CanPostCommand(RevitCommandId commandId) => commandId != null;

        public void PostCommand(RevitCommandId commandId) => PostedCommands.Add(commandId);

        /// <summary>Adds a tab to the ribbon (and to the ribbon control that ComponentManager holds).</summary>
        public void CreateRibbonTab(string tabName)
        {
            if (RibbonTabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab already exists: " + tabName);
            RibbonTabs.Add(tabName);
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Name = tabName, Title = tabName });
        }

        /// <summary>Adds a panel to a tab made before (its source panel too).</summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            // Unlike Revit, which throws ArgumentException for it, this stub does not check for a
            // panel of the same name in the tab.
            if (!RibbonTabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("No such tab: " + tabName);
            var panel = new RibbonPanel(tabName, panelName);
            RibbonPanels.Add(panel);
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.First(t => t.Id == tabName).Panels.Add(
                new Autodesk.Windows.RibbonPanel { Source = new Autodesk.Windows.RibbonPanelSource { Id = panelName, Name = panelName, Title = panelName } });
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => RibbonPanels.Where(p => p.TabName == string.Empty).ToList();

        public List<RibbonPanel> GetRibbonPanels(string tabName) => RibbonPanels.Where(p => p.TabName == tabName).ToList();

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (DockablePanes.ContainsKey(id.Guid))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The pane is already registered.");
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            DockablePanes[id.Guid] = new DockablePane(id, title, data);
        }

        public DockablePane GetDockablePane(DockablePaneId id) =>
            DockablePanes.TryGetValue(id.Guid, out var pane) ? pane : throw new Autodesk.Revit.Exceptions.InvalidObjectException("The pane is not registered.");

        #region Events

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public event EventHandler<ViewActivatingEventArgs> ViewActivating;

        public event EventHandler<IdlingEventArgs> Idling;

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        /// <summary>Raises Idling (and so runs what waits for idle time).</summary>
        public void RaiseIdling() => Raise(Idling, new IdlingEventArgs());

        public void RaiseViewActivated(View previousView, View currentView)
        {
            var doc = currentView.Document;
            Raise(ViewActivating, new ViewActivatingEventArgs(doc, previousView, currentView));
            Raise(ViewActivated, new ViewActivatedEventArgs(doc, previousView, currentView, RevitAPIEventStatus()));
        }

        /// <summary>Runs the handlers one by one: as Revit does, a handler that throws is reported (on the error output)
        /// and the other handlers still run.</summary>
        private void Raise<T>(EventHandler<T> handlers, T args)
        {
            foreach (var handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    ((EventHandler<T>)handler)(this, args);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine($"{typeof(T).Name} handler {handler.Method.DeclaringType?.FullName}.{handler.Method.Name}: {exception.GetType().Name}: {exception.Message}");
                }
            }
        }

        private static DB.Events.RevitAPIEventStatus RevitAPIEventStatus() => DB.Events.RevitAPIEventStatus.Succeeded;

        /// <summary>Raises DialogBoxShowing; returns the result a handler set, or null.</summary>
        public int? RaiseDialogBoxShowing(DialogBoxShowingEventArgs args)
        {
            // Unlike Raise, a handler that throws here stops the handlers after it, and the
            // exception reaches the caller; the two events below work the same way.
            DialogBoxShowing?.Invoke(this, args);
            return args.OverriddenResult;
        }

        public void RaiseThemeChanged() => ThemeChanged?.Invoke(this, new ThemeChangedEventArgs());

        public void RaiseApplicationClosing() => ApplicationClosing?.Invoke(this, new ApplicationClosingEventArgs());

        #endregion
    }

    /// <summary>The application as an add-in sees it at start-up; it shares the ribbon and events of the UIApplication.</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication _uiApplication;

        public UIControlledApplication(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            ControlledApplication = new ControlledApplication(uiApplication.Application);
        }

        public ControlledApplication ControlledApplication { get; }

        public IntPtr MainWindowHandle => _uiApplication.MainWindowHandle;

        public void CreateRibbonTab(string tabName) => _uiApplication.CreateRibbonTab(tabName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => _uiApplication.CreateRibbonPanel(tabName, panelName);

        public List<RibbonPanel> GetRibbonPanels() => _uiApplication.GetRibbonPanels();

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _uiApplication.GetRibbonPanels(tabName);

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            _uiApplication.RegisterDockablePane(id, title, provider);

        public DockablePane GetDockablePane(DockablePaneId id) => _uiApplication.GetDockablePane(id);

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => _uiApplication.Idling += value;
            remove => _uiApplication.Idling -= value;
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => _uiApplication.ViewActivated += value;
            remove => _uiApplication.ViewActivated -= value;
        }

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing
        {
            add => _uiApplication.DialogBoxShowing += value;
            remove => _uiApplication.DialogBoxShowing -= value;
        }

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged
        {
            add => _uiApplication.ThemeChanged += value;
            remove => _uiApplication.ThemeChanged -= value;
        }

        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing
        {
            add => _uiApplication.ApplicationClosing += value;
            remove => _uiApplication.ApplicationClosing -= value;
        }
    }

    /// <summary>The user-interface side of a document: its selection and active view. All UIDocuments of a
    /// document share them.</summary>
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            State = document.UIDocument?.State ?? new UIDocumentState();
            document.UIDocument ??= this;
        }

        internal static UIDocument Of(Document document) => document.UIDocument ?? new UIDocument(document);

        internal UIDocumentState State { get; }

        public Document Document { get; }

        /// <summary>
        /// This is the UIApplication made last, not one tied to this document.
        /// </summary>
        public UIApplication Application => UIApplication.Current;

        public Selection.Selection Selection => new Selection.Selection(this);

        public View ActiveView
        {
            get => Document.ActiveView;
            // Unlike Revit, the change is not refused while a transaction is open in the document.
            set
            {
                var previous = Document.ActiveView;
                Document.ActiveView = value;
                State.OpenViews.Add(value.Id.Value);
                if (previous != value)
                    Application?.RaiseViewActivated(previous, value);
            }
        }

        public View ActiveGraphicalView => ActiveView is ViewSchedule ? Document.GetElement(new ElementId(State.LastGraphicalViewId)) as View ?? ActiveView : ActiveView;

        public IList<UIView> GetOpenUIViews()
        {
            if (Document.ActiveView != null)
                State.OpenViews.Add(Document.ActiveView.Id.Value);
            return State.OpenViews.Select(id => Document.GetElement(new ElementId(id)) as View).Where(v => v != null).Select(v => new UIView(this, v)).ToList();
        }

        /// <summary>
        /// Changes the view at once, unlike Revit, where the change is made only after the API call
        /// returns.
        /// </summary>
        public void RequestViewChange(View view) => ActiveView = view;

        /// <summary>Redraws the active view: there is no screen here, so nothing is drawn.</summary>
        public void RefreshActiveView()
        {
        }

        public void ShowElements(ElementId elementId) => ShowElements(new List<ElementId> { elementId });

        public void ShowElements(Element element) => ShowElements(element.Id);

        /// <summary>
        /// Only records the ids, unlike Revit, which zooms the view to show those elements.
        /// </summary>
        public void ShowElements(ICollection<ElementId> elementIds) => State.ShownElements.Add(elementIds.ToList());

        public bool SaveAndClose()
        {
            Document.Save();
            return Document.Close(false);
        }
    }

    internal sealed class UIDocumentState
    {
        public readonly HashSet<long> OpenViews = new HashSet<long>();
        public readonly List<IList<ElementId>> ShownElements = new List<IList<ElementId>>();
        public readonly List<ElementId> PlacementPrompts = new List<ElementId>();
        public readonly Queue<object> Picks = new Queue<object>();
        public List<ElementId> Selected = new List<ElementId>();
        public long LastGraphicalViewId = -1;
    }

    public class UIView : IDisposable
    {
        private readonly UIDocument _uiDocument;
        private IList<XYZ> _zoomCorners;

        internal UIView(UIDocument uiDocument, View view)
        {
            _uiDocument = uiDocument;
            ViewId = view.Id;
        }

        public ElementId ViewId { get; }

        /// <summary>
        /// A fixed size, unlike Revit, which gives the real screen rectangle of the view window.
        /// </summary>
        public Rectangle GetWindowRectangle() => new Rectangle(0, 0, 1280, 720);

        /// <summary>
        /// Gives the corners last set by ZoomAndCenterRectangle, or else the crop box, not the zoom
        /// on screen as Revit does.
        /// </summary>
        public IList<XYZ> GetZoomCorners()
        {
            if (_zoomCorners != null)
                return _zoomCorners.ToList();
            var view = _uiDocument.Document.GetElement(ViewId) as View;
            var box = view?.CropBox;
            return box == null ? new List<XYZ> { XYZ.Zero, XYZ.Zero } : new List<XYZ> { box.Min, box.Max };
        }

        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) => _zoomCorners = new List<XYZ> { viewCorner1, viewCorner2 };

        public void ZoomToFit() => _zoomCorners = null;

        public void Close() => _uiDocument.State.OpenViews.Remove(ViewId.Value);

        public void Dispose()
        {
        }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) => Application = application;

        public UIApplication Application { get; }

        public View View => Application.ActiveUIDocument?.ActiveView;
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    /// <summary>An external event: raising it runs its handler in the current UIApplication.</summary>
    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>
        /// Runs the handler at once on the caller's thread, unlike Revit, which queues the request
        /// and calls Execute later; the result is Denied only when no UIApplication exists.
        /// </summary>
        public ExternalEventRequest Raise()
        {
            var app = UIApplication.Current;
            if (app == null)
                return ExternalEventRequest.Denied;
            _handler.Execute(app);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose()
        {
        }
    }
}
