namespace belviRex.View
{
    using System.Windows;
    using Models;

    /// <summary>
    /// This DependencyObject is used to work around a data
    /// binding issue when using WPF.  We cannot set the DataContext of
    /// an item used in an ItemsControl if it is also bound to the
    /// ItemsControl's DataContext, so this proxy is used to make it
    /// appear as a different object.  It has some drawbacks, however;
    /// you have to be aware it's there, and it doesn't appear in the
    /// logical visual tree when it's being used as a resource.
    /// </summary>
    internal class StrategyBindingProxy : Freezable
    {
        /// <summary>
        /// Dependency property holding the strategy, so a binding set on this resource resolves
        /// against the outer data context.
        /// </summary>
        public static readonly DependencyProperty DataProperty
            = DependencyProperty.Register(
                "Data", typeof(Strategy), typeof(StrategyBindingProxy));

        public Strategy Data
        {
            get => (Strategy)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// Freezable requires this factory for cloning; returning this type keeps clones as
        /// proxies.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new StrategyBindingProxy();
        }
    }
}
