// Stand-in of the Renga API for running the add-ins here: the application, its events and the plug-in interface.
namespace Renga
{
    using System;
    using Renga.Host;

    /// <summary>
    /// A plug-in that Renga loads through its .rndesc file.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Called once after loading; false tells the host that the plug-in did not start.
        /// </summary>
        bool Initialize(string pluginFolder);

        void Stop();
    }

    public interface IApplication
    {
        /// <summary>
        /// The open project, or null when none is open.
        /// </summary>
        IProject Project { get; }

        ISelection Selection { get; }

        IView ActiveView { get; }

        IUI UI { get; }
    }

    public interface Application : IApplication
    {
    }

    /// <summary>
    /// The running application. As with the host's COM object, every instance is a view of the same
    /// one application, so an add-in that makes its own sees the open project.
    /// </summary>
    public class ApplicationClass : Application
    {
        private static readonly UI _ui = new UI();
        private static readonly Selection _selection = new Selection();
        private static Project _project;
        private static ModelView _activeView;

        internal static event Action ProjectClosed;

        public IProject Project => _project;

        public ISelection Selection => _selection;

        public IView ActiveView => _activeView;

        public IUI UI => _ui;

        /// <summary>
        /// Opens the project (closing the one that is open) with a 3D view of its model active.
        /// </summary>
        public void OpenProject(Project project)
        {
            CloseProject();
            _project = project;
            _activeView = new ModelView(project.Model.Id);
        }

        public void CloseProject()
        {
            if (_project == null)
                return;
            _selection.SetSelectedObjects(new int[0]);
            _project = null;
            _activeView = null;
            ProjectClosed?.Invoke();
        }
    }

    /// <summary>
    /// Events of the application.
    /// </summary>
    public class ApplicationEventSource : IDisposable
    {
        public ApplicationEventSource(IApplication application)
        {
            ApplicationClass.ProjectClosed += OnProjectClosed;
        }

        public event Action ProjectClosed;

        public void Dispose() => ApplicationClass.ProjectClosed -= OnProjectClosed;

        private void OnProjectClosed() => ProjectClosed?.Invoke();
    }
}
