/*
 * Holds the command's options. The XmlIgnore members are filled from the drawing and the license
 * at each run and are skipped by XML serialization, while the rest are stored between sessions.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using pelteTra.Enums;

namespace pelteTra
{
	public class UserSettings
	{
		[XmlIgnore]
		public ObservableCollection<string> MLeaderStyleNames { get; } = new ObservableCollection<string>();

		[XmlIgnore]
		public ObservableCollection<string> LayerNames { get; } = new ObservableCollection<string>();

		[XmlIgnore]
		public bool IsVisibleTrialVersionMessage { get; set; }

		[XmlIgnore]
		public bool IsVisibleNoLicenseMessage { get; set; }

		[XmlIgnore]
		public int TrialPeriodDaysLeft { get; set; }

		public string MLeaderStyleName { get; set; }

		public bool IsSourceTextHeightUsed { get; set; } = true;

		public bool IsSourceArrowSizeUsed { get; set; } = true;

		/// <summary>
		/// Defaults to LayerSource.Leader; the dialog checks LayerName only when the source is
		/// Specified.
		/// </summary>
		public LayerSource LayerSource { get; set; } = LayerSource.Leader;

		public string LayerName { get; set; }

		public bool IsMultipleLinesSearched { get; set; } = true;

		public bool IsBrokenLinesSearched { get; set; } = true;

		public int MaxSegmentsPerLine { get; set; } = 4;

		public bool IsTextUnderShelfSearched { get; set; }

		public bool IsArrowheadSearched { get; set; } = true;

		public bool IsSourceDeleted { get; set; } = true;

		/// <summary>
		/// A shallow copy: the clone gets its own scalar values but shares both name collections
		/// with the original.
		/// </summary>
		public UserSettings Clone() => (UserSettings)MemberwiseClone();
	}
}
