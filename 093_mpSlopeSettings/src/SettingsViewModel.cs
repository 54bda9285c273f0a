/*
 * Backs the settings window: it lists saved pattern configurations through the
 * ConfigurationsContext base, exposes drawing layer names, and turns the selected configuration
 * into brushes and visibility flags for the view. Two handlers keep those derived values current,
 * one when the selected configuration is replaced and one when a field inside it changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using mpSlope.Enum;
using mpSlope.Utils;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Windows;

namespace mpSlope.Settings
{
    public class SettingsViewModel : ConfigurationsContext<PatternSettings>
    {
        public List<string> LayerNames { get; set; }

        public bool IsNoConfigurationInList => Configurations.Count == 0;
        public bool IsVisibleTrialVersionMessage { get; }
        public bool IsVisibleNoLicenseMessage { get; }
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// With nothing selected, both brushes fall back to black instead of failing on a null
        /// configuration.
        /// </summary>
        public Brush MainLineBrush => Configuration == null
            ? Brushes.Black
            : Configuration.MainLineColor.WindowColor;

        public Brush SecondaryLineBrush => Configuration == null
            ? Brushes.Black
            : Configuration.SecondaryLineColor.WindowColor;

        /// <summary>
        /// Null-conditional access makes this false when no configuration is selected, since a null
        /// PatternType equals none of the three listed types.
        /// </summary>
        public bool IsModeWithShortLines => Configuration?.PatternType == PatternType.SandBetonDrainage ||
                                            Configuration?.PatternType == PatternType.SandBetonDrainageOfEstablishedType ||
                                            Configuration?.PatternType == PatternType.Gratings;

        private void SetLoadableData()
        {
            // Clearing first lets the method be called again without duplicating names.
            LayerNames.Clear();
            LayerNames.AddRange(LayerUtils.GetAllLayerNames());
        }

        private void ConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // Only replacement of the selected configuration matters here; it becomes
                // CurrentSettings.PatternSettings and every value derived from it is announced
                // again.
                if (e.PropertyName != nameof(Configuration))
                    return;
                CurrentSettings.PatternSettings = Configuration;
                OnPropertyChanged(nameof(IsNoConfigurationInList));
                OnPropertyChanged(nameof(MainLineBrush));
                OnPropertyChanged(nameof(SecondaryLineBrush));
                OnPropertyChanged(nameof(IsModeWithShortLines));
            });
        }

        private void SettingsViewModel_OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps an edit inside the configuration to the derived property that depends on it;
            // other fields need no new announcement because nothing here is computed from them.
            switch (e.PropertyName)
            {
                case nameof(PatternSettings.MainLineColor):
                    OnPropertyChanged(nameof(MainLineBrush));
                    break;
                case nameof(PatternSettings.SecondaryLineColor):
                    OnPropertyChanged(nameof(SecondaryLineBrush));
                    break;
                case nameof(PatternSettings.PatternType):
                    OnPropertyChanged(nameof(IsModeWithShortLines));
                    break;
            }
        }

        public override void OnLoaded()
        {
        }

        public override void OnClosed()
        {
        }

        public override void PrepareConfiguration(PatternSettings configuration)
        {
        }

        public override void OnConfigurationsLoaded()
        {
        }

        public override void OnConfigurationsSaving()
        {
        }
    }
}
