/*
 * Holds the per-shape choices for connecting diffusers: which rigid duct type to use, whether to
 * add a flexible connection, and that connection's length and flexible duct type. Every choice is
 * stored through UserConfigFileUtils under a key made of the shape plus the property name, so
 * oval, round and rectangular settings are kept apart. The constructor filters the flexible types
 * by shape and restores the saved selections with fallbacks. It also hooks PropertyChanged so that
 * IsEnabledAccept is re-raised whenever any other property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using syriRix.Models.Types;

namespace syriRix.Models
{
    internal class ByShapeDiffuserSettings : ObservableObject
    {
        /// <summary>
        /// Shared store for all four settings; keys look like "RoundConnectionDuctType" or
        /// "RectangularFlexDuctLength".
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private DuctTypeWrapper _connectionDuctType;
        private FlexDuctTypeWrapper _flexDuctType;

        public ByShapeDiffuserSettings(
            ConnectorProfileType shape,
            IEnumerable<DuctTypeWrapper> ductTypes,
            IEnumerable<FlexDuctTypeWrapper> flexDuctTypes,
            UserConfigFileUtils userConfigFileUtils)
        {
            Shape = shape;
            _userConfigFileUtils = userConfigFileUtils;
            // Rigid duct types are copied unfiltered and in the order given, unlike the flexible
            // types below.
            DuctTypes = new List<DuctTypeWrapper>(ductTypes);
            FlexDuctTypes = new List<FlexDuctTypeWrapper>();
            // Flexible types are sorted by DisplayName with an ordinal comparer, and only those
            // whose shape matches this instance are kept.
            foreach (var ductType in flexDuctTypes.OrderBy(t => t.DisplayName, new OrdinalStringComparer()))
            {
                if (ductType.Shape == shape)
                    FlexDuctTypes.Add(ductType);
            }

            var savedConnectionDuctType = _userConfigFileUtils.GetValue($"{Shape}{nameof(ConnectionDuctType)}");
            // Fallback order is the saved name, then the first duct type of the same shape, then
            // the first of any shape, then null when the list is empty. Assigning through the
            // property writes the chosen name straight back to the config.
            ConnectionDuctType = DuctTypes.FirstOrDefault(t => t.DisplayName == savedConnectionDuctType) ??
                                 DuctTypes.FirstOrDefault(t => t.Shape == shape) ??
                                 DuctTypes.FirstOrDefault();

            var savedFlexDuctType = _userConfigFileUtils.GetValue($"{Shape}{nameof(FlexDuctType)}");
            // Every entry in FlexDuctTypes already matches the shape, so this yields null only
            // when no flexible type of this shape exists.
            FlexDuctType = FlexDuctTypes.FirstOrDefault(t => t.DisplayName == savedFlexDuctType) ??
                           FlexDuctTypes.FirstOrDefault(t => t.Shape == shape) ??
                           FlexDuctTypes.FirstOrDefault();

            PropertyChanged += (_, e) =>
            {
                // The name check stops recursion, because raising IsEnabledAccept itself fires
                // this handler again.
                if (e.PropertyName != nameof(IsEnabledAccept))
                    OnPropertyChanged(nameof(IsEnabledAccept));
            };
        }

        public ConnectorProfileType Shape { get; }

        public string Title
        {
            get
            {
                // Each of the three handled shapes maps to a localized title key; any other
                // profile value throws.
                switch (Shape)
                {
                    case ConnectorProfileType.Oval:
                        return Language.GetItem("dt1");
                    case ConnectorProfileType.Round:
                        return Language.GetItem("dt2");
                    case ConnectorProfileType.Rectangular:
                        return Language.GetItem("dt3");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public List<DuctTypeWrapper> DuctTypes { get; }

        public DuctTypeWrapper ConnectionDuctType
        {
            get => _connectionDuctType;
            set
            {
                _connectionDuctType = value;
                // A null selection is saved as an empty string. DisplayName always contains ": ",
                // so an empty string never matches a type on the next load.
                _userConfigFileUtils.SetValue(value?.DisplayName ?? string.Empty, $"{Shape}{nameof(ConnectionDuctType)}");
                OnPropertyChanged(nameof(ConnectionDuctType));
            }
        }

        public bool CreateFlexConnection
        {
            // This property has no backing field. It is read from the config on every get and
            // defaults to false when nothing is saved.
            get => _userConfigFileUtils.GetValue(false, $"{Shape}{nameof(CreateFlexConnection)}");
            set
            {
                _userConfigFileUtils.SetValue(value, $"{Shape}{nameof(CreateFlexConnection)}");
                OnPropertyChanged(nameof(CreateFlexConnection));
            }
        }

        public int FlexDuctLength
        {
            // Read from the config on every get, defaulting to 500 when nothing is saved.
            get => _userConfigFileUtils.GetValue(500, $"{Shape}{nameof(FlexDuctLength)}");
            set
            {
                _userConfigFileUtils.SetValue(value, $"{Shape}{nameof(FlexDuctLength)}");
                OnPropertyChanged(nameof(FlexDuctLength));
            }
        }

        public List<FlexDuctTypeWrapper> FlexDuctTypes { get; }

        public FlexDuctTypeWrapper FlexDuctType
        {
            get => _flexDuctType;
            set
            {
                _flexDuctType = value;
                _userConfigFileUtils.SetValue(value?.DisplayName ?? string.Empty, $"{Shape}{nameof(FlexDuctType)}");
                OnPropertyChanged(nameof(FlexDuctType));
            }
        }

        public bool IsEnabledAccept
        {
            get
            {
                // For example, with a duct type chosen, CreateFlexConnection true, a length of 150
                // and a flexible type chosen, the result is false; with a length of 200 it becomes
                // true.
                if (ConnectionDuctType == null) return false;
                if (!CreateFlexConnection) return true;
                if (FlexDuctLength < 200) return false;
                return FlexDuctType != null;
            }
        }
    }
}
