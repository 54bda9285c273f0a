// Stand-in of the Renga API for running the add-ins here: the selection of model objects and its event.
namespace Renga
{
    using System;

    public interface ISelection
    {
        /// <summary>
        /// The ids of the selected objects (an array of int).
        /// </summary>
        Array GetSelectedObjects();

        void SetSelectedObjects(int[] ids);
    }

    /// <summary>
    /// Events of a selection.
    /// </summary>
    public class SelectionEventSource : IDisposable
    {
        private readonly Host.Selection _selection;

        public SelectionEventSource(ISelection selection)
        {
            _selection = (Host.Selection)selection;
            _selection.Changed += OnChanged;
        }

        public event EventHandler ModelSelectionChanged;

        public void Dispose() => _selection.Changed -= OnChanged;

        private void OnChanged(object sender, EventArgs args) => ModelSelectionChanged?.Invoke(this, args);
    }
}

namespace Renga.Host
{
    using System;

    public class Selection : ISelection
    {
        private int[] _ids = new int[0];

        internal event EventHandler Changed;

        public Array GetSelectedObjects() => (int[])_ids.Clone();

        public void SetSelectedObjects(int[] ids)
        {
            _ids = (int[])ids.Clone();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
