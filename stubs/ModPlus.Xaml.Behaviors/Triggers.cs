// Stand-in of ModPlus.Xaml.Behaviors: triggers of an element; an event trigger runs its actions when the
// element raises the named event, and a command action runs a command with the event's arguments.
namespace ModPlus.Xaml.Behaviors
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;

    /// <summary>
    /// The triggers of an element; adding one attaches it
    /// </summary>
    public sealed class TriggerCollection : Collection<EventTrigger>
    {
        internal TriggerCollection(DependencyObject owner)
        {
            AssociatedObject = owner;
        }

        /// <summary>
        /// The element that has the triggers
        /// </summary>
        public DependencyObject AssociatedObject { get; }

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(AssociatedObject);
        }
    }

    /// <summary>
    /// Runs its actions when the element raises the event named <see cref="EventName"/>
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : DependencyObject
    {
        /// <summary>
        /// Name of the element's event
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Actions to run
        /// </summary>
        public Collection<InvokeCommandAction> Actions { get; } = new Collection<InvokeCommandAction>();

        internal void Attach(DependencyObject element)
        {
            var eventInfo = element.GetType().GetEvent(EventName, BindingFlags.Instance | BindingFlags.Public)
                            ?? throw new ArgumentException($"{element.GetType().Name} has no event {EventName}");
            var handler = GetType().GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
            foreach (var action in Actions)
            {
                if (element is FrameworkElement frameworkElement)
                    BindingOperationsHelper.InheritDataContext(frameworkElement, action);
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
                action.Invoke(e);
        }
    }

    /// <summary>
    /// Runs <see cref="Command"/> when its trigger fires
    /// </summary>
    public class InvokeCommandAction : FrameworkElement
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        /// <summary>
        /// Command to run
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        /// <summary>
        /// Parameter of the command; when it isn't set, the command gets the event's arguments
        /// </summary>
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        internal void Invoke(object parameter)
        {
            if (ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue)
                parameter = CommandParameter;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }

    internal static class BindingOperationsHelper
    {
        /// <summary>
        /// The action is not in the visual tree, so it takes the element's data context
        /// </summary>
        public static void InheritDataContext(FrameworkElement element, FrameworkElement action)
        {
            action.DataContext = element.DataContext;
            element.DataContextChanged += (_, e) => action.DataContext = e.NewValue;
        }
    }
}
