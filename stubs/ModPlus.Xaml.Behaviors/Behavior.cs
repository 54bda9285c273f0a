// Stand-in of ModPlus.Xaml.Behaviors: a behavior attached to an element; attaching calls OnAttached and
// detaching calls OnDetaching.
namespace ModPlus.Xaml.Behaviors
{
    using System;
    using System.Windows;

    /// <summary>
    /// A behavior attached to an element
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        /// <summary>
        /// The element the behavior is attached to
        /// </summary>
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behavior to an element of the type it is made for
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"The behavior can be attached only to {_associatedType.Name}");
            AssociatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        /// <summary>
        /// Detaches the behavior from its element
        /// </summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>
        /// Called after the behavior is attached
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behavior is detached
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// A behavior attached to an element of type <typeparamref name="T"/>
    /// </summary>
    public abstract class Behavior<T> : Behavior
        where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// The element the behavior is attached to
        /// </summary>
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
