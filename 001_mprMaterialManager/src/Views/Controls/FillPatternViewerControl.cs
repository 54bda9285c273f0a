/*
 * A WPF picker that shows the chosen fill pattern at a given scale and color, with a popup that
 * lists the patterns in FillPatternCollection through a sorted view. Assigning
 * FillPatternCollection rebuilds FillPatternsView. The constructor builds the view once for the
 * default collection, because WPF does not run the change callback for a default value. A mouse-up
 * toggles the popup, and clicking an item inside it sets FillPattern and closes the popup.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ModPlusAPI.Windows.Helpers;
using mprMaterialManager.Models;

namespace mprMaterialManager.Views.Controls
{
    public partial class FillPatternViewerControl : UserControl
    {
        /// <summary>
        /// Holds the selected pattern. It is null until a pattern is bound or picked from the
        /// popup.
        /// </summary>
        public static readonly DependencyProperty FillPatternProperty =
            DependencyProperty.Register(
                nameof(FillPattern),
                typeof(FillPatternElementWrapper),
                typeof(FillPatternViewerControl),
                new FrameworkPropertyMetadata(null));
        
        /// <summary>
        /// The default is read from Utils.Command.PatternScale once, when the property is
        /// registered, not per control.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
           DependencyProperty.Register(
               nameof(Scale),
               typeof(double),
               typeof(FillPatternViewerControl),
               new FrameworkPropertyMetadata(Utils.Command.PatternScale));

        public static readonly DependencyProperty ColorProperty =
           DependencyProperty.Register(
               nameof(Color),
               typeof(Color),
               typeof(FillPatternViewerControl),
               new FrameworkPropertyMetadata(Colors.Transparent));

        /// <summary>
        /// The default collection is one instance created in the metadata, so every control that
        /// never sets its own shares it. The callback fires only when the collection object is
        /// replaced, not when items are added to it.
        /// </summary>
        public static readonly DependencyProperty FillPatternCollectionProperty =
           DependencyProperty.Register(
               nameof(FillPatternCollection),
               typeof(ObservableCollection<FillPatternElementWrapper>),
               typeof(FillPatternViewerControl),
               new PropertyMetadata(new ObservableCollection<FillPatternElementWrapper>(), OnFillPatternCollectionChanged));

        public static readonly DependencyProperty IsPopupOpenProperty =
           DependencyProperty.Register(
               nameof(IsPopupOpen),
               typeof(bool),
               typeof(FillPatternViewerControl),
               new PropertyMetadata(false));

        /// <summary>
        /// Only this class can set FillPatternsView, through this key; outside code and bindings
        /// can only read it through FillPatternsViewProperty.
        /// </summary>
        private static readonly DependencyPropertyKey FillPatternsViewPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(FillPatternsView),
                typeof(ICollectionView),
                typeof(FillPatternViewerControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty FillPatternsViewProperty = FillPatternsViewPropertyKey.DependencyProperty;

        /// <summary>
        /// NewValue is cast with as, so assigning null, or any other type, reaches
        /// UpdateFillPatternsView as null and clears the view.
        /// </summary>
        private static void OnFillPatternCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FillPatternViewerControl)d).UpdateFillPatternsView(e.NewValue as ObservableCollection<FillPatternElementWrapper>);
        }
        private void UpdateFillPatternsView(ObservableCollection<FillPatternElementWrapper> collection)
        {
            if (collection is null)
            {
                // With no collection, FillPatternsView reads null instead of keeping a view of the
                // old collection.
                SetValue(FillPatternsViewPropertyKey, null);
            }
            else
            {
                ICollectionView view = new CollectionViewSource() { Source = collection }.View;
                // Descending on IsEmpty puts entries where it is true ahead of the rest; names then
                // sort A to Z within each group.
                view.SortDescriptions.Add(new SortDescription(nameof(FillPatternElementWrapper.IsEmpty), ListSortDirection.Descending));
                view.SortDescriptions.Add(new SortDescription(nameof(FillPatternElementWrapper.Name), ListSortDirection.Ascending));

                // The new view replaces the old one, so the sort is applied afresh to each
                // assigned collection.
                SetValue(FillPatternsViewPropertyKey, view);
            }
        }
        public FillPatternViewerControl() 
        {
            InitializeComponent();
            UpdateFillPatternsView(FillPatternCollection);
            // This runs after InitializeComponent because the resources it restyles are loaded
            // from the XAML.
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }

        public FillPatternElementWrapper FillPattern 
        { 
            get => (FillPatternElementWrapper)GetValue(FillPatternProperty); 
            set => SetValue(FillPatternProperty, value); 
        }
        public double Scale
        { 
            get => (double)GetValue(ScaleProperty); 
            set => SetValue(ScaleProperty, value); 
        }
        public Color Color
        { 
            get => (Color)GetValue(ColorProperty); 
            set => SetValue(ColorProperty, value); 
        }
        public ObservableCollection<FillPatternElementWrapper> FillPatternCollection
        { 
            get => (ObservableCollection<FillPatternElementWrapper>)GetValue(FillPatternCollectionProperty); 
            set => SetValue(FillPatternCollectionProperty, value);
        }
        /// <summary>
        /// Not null after construction, because the constructor builds a view over the default
        /// collection.
        /// </summary>
        public ICollectionView FillPatternsView => (ICollectionView)GetValue(FillPatternsViewProperty);
        public bool IsPopupOpen
        { 
            get => (bool)GetValue(IsPopupOpenProperty); 
            set => SetValue(IsPopupOpenProperty, value); 
        }

        /// <summary>
        /// Each mouse-up flips the popup state, so a second click closes a popup that the first one
        /// opened.
        /// </summary>
        private void MouseUpHendler(object sender, MouseButtonEventArgs e)
        {
            IsPopupOpen = !IsPopupOpen;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Events from any other sender are ignored. For a FillPaternCustomControl, its pattern
            // becomes the selection and the popup closes.
            var control = sender as FillPaternCustomControl;
            if (control != null)
            {
                FillPattern = control.FillPattern;
                IsPopupOpen = false;
            }
        }
    }
}
