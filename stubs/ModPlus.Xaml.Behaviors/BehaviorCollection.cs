// Stand-in of ModPlus.Xaml.Behaviors: the behaviors of an element; adding one attaches it, removing one detaches it.
namespace ModPlus.Xaml.Behaviors
{
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// The behaviors of an element
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        internal BehaviorCollection(DependencyObject owner)
        {
            AssociatedObject = owner;
        }

        /// <summary>
        /// The element that has the behaviors
        /// </summary>
        public DependencyObject AssociatedObject { get; }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(AssociatedObject);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(AssociatedObject);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }
}
