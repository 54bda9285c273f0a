/*
 * Reinforcement settings editor. It styles and localizes its resources and fills both combo boxes
 * for the U-shaped end step multiplicity with every value of that enum. It hides each Grid whose
 * name starts with "SetupGrid" until the DataContext changes, and then shows those grids.
 */
using System;
using System.Linq;
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using pelleLia.Enums;

namespace pelleLia.Views
{
    public partial class ReinforcementDataControl
    {
        public ReinforcementDataControl()
        {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Adds the second, "LangModule" provider to the same resources as well as the default
            // one.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangModule");
            CbLongitudinalUShapedOnEndsStepMultiplicity.ItemsSource = Enum.GetValues(typeof(UShapedOnEndsStepMultiplicity))
                .Cast<UShapedOnEndsStepMultiplicity>();
            CbTransverseUShapedOnEndsStepMultiplicity.ItemsSource = Enum.GetValues(typeof(UShapedOnEndsStepMultiplicity))
                .Cast<UShapedOnEndsStepMultiplicity>();
            // The grids stay hidden until a data context is set. After that they are shown on
            // every DataContext change, including a change to null.
            ChangeSetupGridsVisibility(false);
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangeSetupGridsVisibility(true);
        }

        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // The grids are chosen by name prefix, so any Grid in this control named SetupGrid...
            // is toggled, and other grids are not.
            foreach (var grid in VisualTreeHelpers.FindChildren<System.Windows.Controls.Grid>(this)
                         .Where(g => g.Name.StartsWith("SetupGrid")))
            {
                grid.Visibility = isVisible? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
