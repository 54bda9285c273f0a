/*
 * View model for the diffuser-to-duct settings dialog. It groups the settings by connector shape.
 * It creates one `ByShapeDiffuserSettings` for each connector shape found among the diffusers, in
 * the order round, rectangular, oval. All of them share one user-config file helper. The accept
 * state is the combination of all groups, and each group's change notification for
 * `IsEnabledAccept` is passed on so bindings on this object refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using syriRix.Models.Types;
using ModPlusAPI.Mvvm;
using syriRix.Models;
using syriRix.Models.Equipment;

namespace syriRix.ViewModels
{
    /// <summary>
    /// Builds settings for each connector shape present among the diffusers: round, rectangular, oval.
    /// </summary>
    internal class DiffuserToDuctConnectSettingsContext : ObservableObject, Abstractions.ISettings
    {
        /// <summary>
        /// Only the first unused connector of each diffuser decides its shape. A diffuser with no
        /// unused connectors makes `First` throw.
        /// </summary>
        public DiffuserToDuctConnectSettingsContext(
            IList<DuctTypeWrapper> ductTypes, IList<FlexDuctTypeWrapper> flexDuctTypes,
            IList<AirTerminalWrapper> diffusers)
        {
            // One config helper is shared by every shape group.
            var userConfigFile = new UserConfigFileUtils(ModPlusConnector.Instance);
            ByShapeDiffuserSettingsList = new List<ByShapeDiffuserSettings>();
            if (diffusers.Any(d => d.UnusedConnectors.First().Shape == ConnectorProfileType.Round))
            {
                var byShapeSetting = 
                    new ByShapeDiffuserSettings(ConnectorProfileType.Round, ductTypes, flexDuctTypes, userConfigFile);
                // Passes the child's `IsEnabledAccept` notification on, so the dialog's accept
                // binding re-evaluates the combined value.
                byShapeSetting.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(IsEnabledAccept))
                        OnPropertyChanged(nameof(IsEnabledAccept));
                };
                ByShapeDiffuserSettingsList.Add(byShapeSetting);
            }
            // Shapes are checked independently, so diffusers of mixed shapes produce several
            // groups.
            if (diffusers.Any(d => d.UnusedConnectors.First().Shape == ConnectorProfileType.Rectangular))
            {
                var byShapeSetting = 
                    new ByShapeDiffuserSettings(ConnectorProfileType.Rectangular, ductTypes, flexDuctTypes, userConfigFile);
                byShapeSetting.PropertyChanged += (_, e) => 
                {
                    if (e.PropertyName == nameof(IsEnabledAccept))
                        OnPropertyChanged(nameof(IsEnabledAccept));
                };
                ByShapeDiffuserSettingsList.Add(byShapeSetting);
            }
            if (diffusers.Any(d => d.UnusedConnectors.First().Shape == ConnectorProfileType.Oval))
            {
                var byShapeSetting = 
                    new ByShapeDiffuserSettings(ConnectorProfileType.Oval, ductTypes, flexDuctTypes, userConfigFile);
                byShapeSetting.PropertyChanged += (_, e) => 
                {
                    if (e.PropertyName == nameof(IsEnabledAccept))
                        OnPropertyChanged(nameof(IsEnabledAccept));
                };
                ByShapeDiffuserSettingsList.Add(byShapeSetting);
            }
        }

        public List<ByShapeDiffuserSettings> ByShapeDiffuserSettingsList { get;  }

        /// <summary>
        /// True only when every group allows accept. If no group was created, for example when the
        /// diffuser list is empty, `All` returns true.
        /// </summary>
        public bool IsEnabledAccept => ByShapeDiffuserSettingsList.All(s => s.IsEnabledAccept);
    }
}
