// Stand-in of AvalonDock: a pane of documents; it holds its contents in order and is their parent.
namespace Xceed.Wpf.AvalonDock.Layout
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    /// <summary>
    /// A pane of documents
    /// </summary>
    public class LayoutDocumentPane : ILayoutContainer
    {
        public LayoutDocumentPane()
        {
            Children.CollectionChanged += OnChildrenChanged;
        }

        /// <summary>
        /// The contents, in tab order
        /// </summary>
        public ObservableCollection<LayoutContent> Children { get; } = new ObservableCollection<LayoutContent>();

        /// <inheritdoc />
        public int ChildrenCount => Children.Count;

        /// <summary>
        /// Moves a content from one index to another
        /// </summary>
        public void MoveChild(int oldIndex, int newIndex)
        {
            if (oldIndex != newIndex)
                Children.Move(oldIndex, newIndex);
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (LayoutContent content in e.OldItems)
                {
                    if (content.Parent == this)
                        content.Parent = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (LayoutContent content in e.NewItems)
                    content.Parent = this;
            }
        }
    }
}
