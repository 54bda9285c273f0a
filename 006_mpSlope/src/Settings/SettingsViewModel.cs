using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
#if !NANOCAD
using Autodesk.AutoCAD.GraphicsSystem;
#endif
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.IO;
using ModPlusAPI.Models;
using ModPlusAPI.Abstractions;
using ModPlusStyle.Controls;
#if NANOCAD
using solnoriaSlope.Enum;
using solnoriaSlope.Utils;
#else
using mpSlope.Enum;
using mpSlope.Utils;
#endif

#if NANOCAD
namespace solnoriaSlope.Settings
#else
namespace mpSlope.Settings
#endif
{
    /// <summary>
    /// Dialog view model over the stored list of pattern configurations; the selected one is
    /// mirrored into CurrentSettings.
    /// </summary>
    public class SettingsViewModel : ConfigurationsContext<PatternSettings>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModel"/> class: the layer names
        /// of the drawing are read, and the selected configuration is followed.
        /// </summary>
        public SettingsViewModel(IModPlusPluginGeneral connector, ModPlusWindow parentWindow)
            : base(connector, parentWindow)
        {
            LayerNames = new List<string>();
            SetLoadableData();
            PropertyChanged += ConfigurationChanged;
            OnConfigurationPropertyChanged += SettingsViewModel_OnConfigurationPropertyChanged;
        }

        public List<string> LayerNames { get; set; }

        /// <summary>
        /// Must be re-raised by hand whenever the list changes, since Count is not observed.
        /// </summary>
        public bool IsNoConfigurationInList => Configurations.Count == 0;

        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Black is shown while no configuration is selected, so bindings never see null.
        /// </summary>
        public Brush MainLineBrush => Configuration == null
            ? Brushes.Black
            : Configuration.MainLineColor.WindowColor;

        public Brush SecondaryLineBrush => Configuration == null
            ? Brushes.Black
            : Configuration.SecondaryLineColor.WindowColor;

        /// <summary>
        /// Only the patterns mixing main and secondary marks use the short mark length; a null
        /// configuration falls to false.
        /// </summary>
        public bool IsModeWithShortLines
        {
            get
            {
                return Configuration switch
                {
                    { PatternType: PatternType.Standard } => true,
                    { PatternType: PatternType.Mining } => true,
                    { PatternType: PatternType.Reinforced } => true,
                    _ => false
                };
            }
        }

        private void SetLoadableData()
        {
            // LayerNames must be assigned before this runs, or Clear throws.
            LayerNames.Clear();
            LayerNames.AddRange(LayerUtils.GetAllLayerNames());
        }

        /// <summary>
        /// Fires for every view-model property, so all but Configuration are ignored; SafeExecute
        /// keeps exceptions from escaping the event.
        /// </summary>
        private void ConfigurationChanged(object sender, PropertyChangedEventArgs e) => SafeExecute.Execute(() =>
        {
            if (e.PropertyName != nameof(Configuration))
                return;
            // Keeps the shared settings on the same instance the dialog edits, so later edits
            // reach the drawing code without copying.
            CurrentSettings.PatternSettings = Configuration;
            OnPropertyChanged(nameof(IsNoConfigurationInList));
            OnPropertyChanged(nameof(MainLineBrush));
            OnPropertyChanged(nameof(SecondaryLineBrush));
            OnPropertyChanged(nameof(IsModeWithShortLines));
        });

        /// <summary>
        /// Maps a change in the selected configuration to the derived property that depends on it;
        /// other properties need no refresh.
        /// </summary>
        private void SettingsViewModel_OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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

        /// <inheritdoc />
        public override void OnLoaded()
        {
        }

        /// <inheritdoc />
        public override void OnClosed()
        {
        }

        /// <inheritdoc />
        public override void PrepareConfiguration(PatternSettings configuration)
        {
        }

        /// <inheritdoc />
        public override void OnConfigurationsLoaded()
        {
        }

        /// <inheritdoc />
        public override void OnConfigurationsSaving()
        {
        }
    }
}
