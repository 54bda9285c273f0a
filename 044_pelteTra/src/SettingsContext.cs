/*
 * Wraps a copy of UserSettings for the settings dialog and writes edits straight into it. It
 * raises change notifications for the derived flags, so the view can mark a style or layer name
 * that is missing from the drawing and can read the overall IsValid state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pelteTra.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using UserSettings = pelteTra.UserSettings;

namespace pelteTra
{
	public class SettingsContext : ObservableObject
	{
		public SettingsContext(UserSettings settings)
		{
			Settings = settings;
		}

		public UserSettings Settings { get; }

		public string MLeaderStyleName
		{
			get => Settings.MLeaderStyleName;
			set
			{
				Settings.MLeaderStyleName = value;
				OnPropertyChanged();
				// The missing and valid flags depend on this value, so they are notified too.
				OnPropertyChanged(nameof(IsMLeaderStyleMissing));
				OnPropertyChanged(nameof(IsValid));
			}
		}

		public LayerSource LayerSource
		{
			get => Settings.LayerSource;
			set
			{
				Settings.LayerSource = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsLayerSpecified));
				OnPropertyChanged(nameof(IsLayerMissing));
				OnPropertyChanged(nameof(IsValid));
			}
		}

		public bool IsLayerSpecified => LayerSource == LayerSource.Specified;

		public string LayerName
		{
			get => Settings.LayerName;
			set
			{
				Settings.LayerName = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsLayerMissing));
				OnPropertyChanged(nameof(IsValid));
			}
		}

		public bool IsMLeaderStyleMissing => !IsInDrawing(Settings.MLeaderStyleNames, MLeaderStyleName);

		/// <summary>
		/// Checked only when the layer source is Specified. Names compare case-insensitively, so
		/// LAYER1 matches Layer1.
		/// </summary>
		public bool IsLayerMissing => IsLayerSpecified && !IsInDrawing(Settings.LayerNames, LayerName);

		public bool IsValid => !IsMLeaderStyleMissing && !IsLayerMissing;

		private static bool IsInDrawing(IEnumerable<string> names, string name)
		{
			return names.Contains(name, StringComparer.OrdinalIgnoreCase);
		}
	}
}
