/*
 * Code-behind for a WPF control that picks a rebar bar type name and a diameter. The constructor
 * applies style and language settings to the control's resources and hooks DataContextChanged, so
 * the Grid is shown only while a data context is set. Picking a name writes it into a
 * RebarBarTypeWrapper data context. Picking a diameter only raises OnDiameterChanged. A bool
 * dependency property swaps the geometry drawn by UShapedPath.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Reinforcement.Common.Models;
using ModPlusAPI.Windows.Helpers;

namespace Reinforcement.Common.View.Controls
{
    /// <summary>
    /// Interaction logic for RebarBarTypeControl.xaml
    /// </summary>
    public partial class RebarBarTypeControl
    {
        public RebarBarTypeControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Visibility is set in OnDataContextChanged, so it is updated only when the data
            // context changes after this subscription.
            DataContextChanged += OnDataContextChanged;
        }

        #region Dependency

        /// <summary>
        /// The alternate image for u shaped dependency property
        /// </summary>
        public static readonly DependencyProperty AlternateImageForUShapedProperty =
            DependencyProperty.Register(
                nameof(AlternateImageForUShaped),
                typeof(bool),
                typeof(RebarBarTypeControl),
                new PropertyMetadata(
                    false,
                    AlternateImageForUShaped_PropertyChangedCallback));

        private static void AlternateImageForUShaped_PropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // This runs only when the value changes. With the default false, this code does not
            // assign the path until the property is first set to true. A null new value is treated
            // as false and selects the second geometry.
            if (d is RebarBarTypeControl c)
                c.UShapedPath.Data = Geometry.Parse(
                    ((e.NewValue as bool?) ?? false)
                    ? "F1 M 29.000,5.000 L 0.000,5.000 L 0.000,6.000 L 0.000,14.000 L 0.000,15.000 L 1.000,15.000 L 1.000,14.000 L 1.000,10.872 L 1.000,6.000 L 29.000,6.000 L 29.000,15.000 L 30.000,15.000 L 30.000,6.000 L 30.000,5.000 L 29.000,5.000 Z"
                    : "F1 M 30.000,6.000 L 30.000,5.000 L 0.000,5.000 L 0.000,6.000 L 0.000,14.000 L 0.000,15.000 L 30.000,15.000 L 30.000,14.000 L 1.000,14.000 L 1.000,6.000 L 30.000,6.000 Z");
        }

        /// <summary>
        /// Альтернативное изображение для П-образной арматуры
        /// </summary>
        public bool AlternateImageForUShaped
        {
            get => (bool)GetValue(AlternateImageForUShapedProperty);
            set => SetValue(AlternateImageForUShapedProperty, value);
        }

        #endregion

        /// <summary>
        /// При изменении значения диаметра арматуры
        /// </summary>
        public event EventHandler OnDiameterChanged;

        private void CbBarDiameter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No diameter value is passed, so handlers must read the current selection themselves.
            OnDiameterChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CbRebarBarTypeNames_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (DataContext is RebarBarTypeWrapper rebarBarTypeWrapper)
                {
                    // When the selection is cleared, AddedItems is empty and indexing it throws.
                    // The catch below swallows that and leaves the wrapper's name unchanged.
                    var name = e.AddedItems[0].ToString();
                    rebarBarTypeWrapper.RebarBarTypeName = name;
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context collapses the Grid, so it also takes no layout space.
            Grid.Visibility = DataContext == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
