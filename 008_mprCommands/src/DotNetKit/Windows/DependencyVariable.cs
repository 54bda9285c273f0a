/*
 * Wraps a single generic dependency property on a standalone DependencyObject, so that a WPF
 * binding can be attached to it and the bound value can be read or written through Value.
 */
using System.Windows;
using System.Windows.Data;

namespace DotNetKit.Windows
{
    internal sealed class DependencyVariable<T> : DependencyObject
    {
        static readonly DependencyProperty
            valueProperty = DependencyProperty.Register("Value", typeof(T), typeof(DependencyVariable<T>));

        public static DependencyProperty ValueProperty
        {
            get { return valueProperty; }
        }

        public T Value
        {
            get { return (T) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public void SetBinding(Binding binding)
        {
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        public void SetBinding(object dataContext, string propertyPath)
        {
            // Setting Source resolves propertyPath against dataContext itself instead of any
            // inherited data context.
            SetBinding(new Binding(propertyPath) { Source = dataContext });
        }
    }
}
