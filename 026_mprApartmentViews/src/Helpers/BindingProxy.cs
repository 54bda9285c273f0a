/*
 * Holds one arbitrary object in the Data dependency property of a Freezable, so a value can live
 * as a resource and be reached through bindings.
 */
using System.Windows;

namespace mprApartmentViews.Helpers;

/// <summary>
/// Single item freezable
/// </summary>
public class BindingProxy : Freezable
{
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Freezable calls this factory when it needs a new instance, for example when cloning.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }
}
