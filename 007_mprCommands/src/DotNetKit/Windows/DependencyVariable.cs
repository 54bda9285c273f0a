/*
 * Wraps one dependency property of type T on a standalone DependencyObject, so a WPF binding
 * attached with SetBinding can be evaluated in code and its current result read back through
 * Value.
 */
using System.Windows;
using System.Windows.Data;

// ReSharper disable once CheckNamespace
namespace DotNetKit.Windows
{
    internal sealed class DependencyVariable<T> : DependencyObject
    {
        /// <summary>
        /// Static fields are separate for each closed type, so Register runs once per T, with
        /// DependencyVariable&lt;T&gt; as the owner.
        /// </summary>
        static readonly DependencyProperty valueProperty =
            DependencyProperty.Register(nameof(Value), typeof(T), typeof(DependencyVariable<T>));

        public static DependencyProperty ValueProperty => valueProperty;

        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public void SetBinding(Binding binding) => BindingOperations.SetBinding(this, ValueProperty, binding);
        public void SetBinding(object dataContext, string propertyPath)
            => SetBinding(new Binding(propertyPath)
            {
                Source = dataContext
            });
    }
}
