/*
 * Finds, caches and creates Revit rebar bar types and hook types in the active document through
 * one lazily created shared instance. RebarBarTypes queries the document again on every access,
 * sorted by name and skipping invalid elements. The Cached* properties fill their collections on
 * first read and keep them until ClearCache resets them and raises change notifications. Bar type
 * lookups match on a diameter within Tolerance plus a name test. GetOrCreateRebarBarType falls
 * back to CreateRebarBarType, which names the new type from a localized prefix and the diameter.
 * Returned or created bar types may then pass through RebarBendRuleService's bend check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Models;
using Reinforcement.Common.Utils;

namespace Reinforcement.Common.Services
{
	public class RebarTypeService : ObservableObject
	{
		/// <summary>
		/// Compared against diameters in feet, because the values pass through MmToFt, so 0.0001 ft
		/// is about 0.03 mm.
		/// </summary>
		private const double Tolerance = 0.0001;

		private const string LangItem = "RevitDlls";

		private static RebarTypeService _instance;

		private List<RebarBarType> _cachedRebarBarTypes;
		private List<string> _cachedRebarBarTypeNames;
		private List<string> _cachedDeformedRebarBarTypeNames;
		private List<string> _cachedPlainRebarBarTypeNames;
		private Dictionary<string, double> _cachedRebarBarTypeNominalMmDiameters;
		/// <summary>
		/// Filled only by the private GetRebarHookTypes. Hook types created in
		/// GetOrCreateRebarHookType do not appear in it until ClearCache runs.
		/// </summary>
		private List<RebarHookType> _cachedRebarHookTypes;

		public static RebarTypeService Instance => _instance ?? (_instance = new RebarTypeService());

		/// <summary>
		/// Built anew on each read, and its ordinal name order decides which match comes first in
		/// the lookups below.
		/// </summary>
		public List<RebarBarType> RebarBarTypes => new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
			.OfClass(typeof(RebarBarType)).Where(e => e.IsValidObject)
			.OfType<RebarBarType>()
			.OrderBy(r => r.Name, new OrdinalStringComparer())
			.ToList();

		public List<RebarBarType> CachedRebarTypes
		{
			get
			{
				if (_cachedRebarBarTypes != null)
					return _cachedRebarBarTypes;
				_cachedRebarBarTypes = new List<RebarBarType>();
				// Unlike RebarBarTypes, this list is neither sorted nor filtered by IsValidObject.
				var fe = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
					.OfClass(typeof(RebarBarType)).Cast<RebarBarType>().ToList();
				foreach (var rebarBarType in fe)
				{
					_cachedRebarBarTypes.Add(rebarBarType);
				}

				return _cachedRebarBarTypes;
			}
		}

		public List<string> CachedRebarBarTypeNames
		{
			get
			{
				if (_cachedRebarBarTypeNames != null)
					return _cachedRebarBarTypeNames;
				_cachedRebarBarTypeNames = new List<string>();
				// Names come from the sorted, valid list, so their order can differ from
				// CachedRebarTypes.
				foreach (var rebarBarType in RebarBarTypes)
					_cachedRebarBarTypeNames.Add(rebarBarType.Name);
				return _cachedRebarBarTypeNames;
			}
		}

		public List<string> CachedDeformedRebarBarTypeNames
		{
			get
			{
				if (_cachedDeformedRebarBarTypeNames != null)
					return _cachedDeformedRebarBarTypeNames;
				_cachedDeformedRebarBarTypeNames = new List<string>();
				RebarBarTypes.Where(r => r.DeformationType == RebarDeformationType.Deformed).ToList()
					.ForEach(rbt => _cachedDeformedRebarBarTypeNames.Add(rbt.Name));
				return _cachedDeformedRebarBarTypeNames;
			}
		}

		public List<string> CachedPlainRebarBarTypeNames
		{
			get
			{
				if (_cachedPlainRebarBarTypeNames != null)
					return _cachedPlainRebarBarTypeNames;
				_cachedPlainRebarBarTypeNames = new List<string>();
				RebarBarTypes.Where(r => r.DeformationType == RebarDeformationType.Plain).ToList()
					.ForEach(rbt => _cachedPlainRebarBarTypeNames.Add(rbt.Name));
				return _cachedPlainRebarBarTypeNames;
			}
		}

		public Dictionary<string, double> CachedRebarBarTypeNominalMmDiameters
		{
			get
			{
				if (_cachedRebarBarTypeNominalMmDiameters != null)
					return _cachedRebarBarTypeNominalMmDiameters;
				_cachedRebarBarTypeNominalMmDiameters = new Dictionary<string, double>();
				foreach (var rebarBarType in CachedRebarTypes)
				{
					try
					{
						// A repeated name makes Add throw and the catch skips that type, so the
						// first type with a given name keeps its entry. Any exception from the
						// conversion likewise leaves that type out.
						_cachedRebarBarTypeNominalMmDiameters.Add(rebarBarType.Name,
							RebarUtils.GetNominalDiameterInMm(rebarBarType));
					}
					catch
					{
						// ignore
					}
				}

				return _cachedRebarBarTypeNominalMmDiameters;
			}
		}

		/// <summary>
		/// Nulling the fields makes the next read of each getter rebuild from the document. The
		/// hook list is reset too but raises no notification.
		/// </summary>
		public void ClearCache()
		{
			_cachedRebarBarTypes = null;
			_cachedRebarBarTypeNames = null;
			_cachedDeformedRebarBarTypeNames = null;
			_cachedPlainRebarBarTypeNames = null;
			_cachedRebarBarTypeNominalMmDiameters = null;
			_cachedRebarHookTypes = null;
			OnPropertyChanged(nameof(CachedRebarTypes));
			OnPropertyChanged(nameof(CachedRebarBarTypeNames));
			OnPropertyChanged(nameof(CachedDeformedRebarBarTypeNames));
			OnPropertyChanged(nameof(CachedPlainRebarBarTypeNames));
			OnPropertyChanged(nameof(CachedRebarBarTypeNominalMmDiameters));
		}

		public RebarBarType CreateRebarBarType(double diameterInMm, RebarDeformationType rebarDeformationType)
		{
			// For example, 12 mm plain gives the r21 text followed by " ⌀ 12", and deformed uses
			// the r22 text instead.
			var tName =
				$"{(rebarDeformationType == RebarDeformationType.Plain ? Language.GetItem(LangItem, "r21") : Language.GetItem(LangItem, "r22"))} ⌀ {diameterInMm}";
			// Reuses a type with exactly this name and the same diameter instead of creating a
			// second one.
			var rbt = GetRebarBarType(tName, diameterInMm);
			if (rbt != null)
				return rbt;
			var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
			var rebarBarType = RebarBarType.Create(doc);
			// The two diameter lists are read in parallel by position, so diameterInMm has to be
			// one of the listed ReinforcementDiameters.
			var dm = ReinforcementConstants.ReinforcementModelDiameters[
				ReinforcementConstants.ReinforcementDiameters.IndexOf(diameterInMm)];
			rebarBarType.SetDiameters(diameterInMm.MmToFt(), dm.MmToFt());
			rebarBarType.DeformationType = rebarDeformationType;
			rebarBarType.Name = tName;
			return rebarBarType;
		}

		public RebarBarType GetRebarBarType(string rebarBarTypeName, double diameterInMm,
			bool showMessageIfFixRebarBend)
		{
			if (RebarBarTypes.Any())
			{
				foreach (var rebarBarType in RebarBarTypes)
				{
					// The name test is a substring match: a name such as "12" matches any type
					// whose name contains it, provided the diameter agrees within Tolerance.
					if (Math.Abs(rebarBarType.GetDiameter() - diameterInMm.MmToFt()) < Tolerance
					    && rebarBarType.Name.Contains(rebarBarTypeName))
					{
						// On an existing type the bend check runs only when
						// FixBendInExistRebarBarTypes is set.
						if (RebarBendRuleService.Instance.FixBendInExistRebarBarTypes)
							RebarBendRuleService.Instance.CheckAndFixRebarBend(rebarBarType, showMessageIfFixRebarBend);

						return rebarBarType;
					}
				}
			}

			return null;
		}

		public RebarBarType GetOrCreateRebarBarType(string rebarBarTypeName, double diameterInMm,
			RebarDeformationType rebarDeformationType, bool showMessageIfFixRebarBend)
		{
			var needToCreateRbt = false;
			RebarBarType rebarBarType = null;
			if (RebarBarTypes.Any())
			{
				foreach (var rbt in RebarBarTypes)
				{
					if (Math.Abs(rbt.GetDiameter() - diameterInMm.MmToFt()) < Tolerance
					    && rbt.Name.Contains(rebarBarTypeName))
					{
						rebarBarType = rbt;
						break;
					}
				}
			}
			else
			{
				needToCreateRbt = true;
			}

			var rebarBarTypeIsNew = false;
			if (needToCreateRbt || rebarBarType == null)
			{
				// CreateRebarBarType can still return an existing type that carries the generated
				// name, and that type is then treated as new. ClearCache lets the cached lists
				// pick up the created type.
				rebarBarType = CreateRebarBarType(diameterInMm, rebarDeformationType);
				rebarBarTypeIsNew = true;
				ClearCache();
			}

			if (rebarBarType != null)
			{
				// New types always get the bend check without a message. Existing ones get it only
				// when the service flag is set, using the caller's message choice.
				if (rebarBarTypeIsNew)
					RebarBendRuleService.Instance.CheckAndFixRebarBend(rebarBarType, false);
				else if (RebarBendRuleService.Instance.FixBendInExistRebarBarTypes)
					RebarBendRuleService.Instance.CheckAndFixRebarBend(rebarBarType, showMessageIfFixRebarBend);
			}

			return rebarBarType;
		}

		public RebarHookType GetOrCreateRebarHookType(Rebar rebar,
			RebarHookTypeHolder rebarHookTypeHolder, double hookAngle, bool isRebarShapeSpecified,
			double maxStraightLineMultiplier = 3.0)
		{
			var rebarShape = (RebarShape)rebar.Document.GetElement(rebar.GetShapeId());
			var rebarStyle = rebarShape.RebarStyle;
			// When the project settings say shapes define hooks, the shape's default hook angle at
			// end 0 replaces the passed angle.
			if (isRebarShapeSpecified)
			{
				var shapeSettings = Autodesk.Revit.DB.Structure.ReinforcementSettings.GetReinforcementSettings(ModPlus.UiApplication.ActiveUIDocument.Document);
				if (shapeSettings != null && shapeSettings.RebarShapeDefinesHooks)
					hookAngle = rebarShape.GetDefaultHookAngle(0);
			}

			// A hook type supplied by the caller wins whenever this rebar accepts it, even if its
			// angle differs from hookAngle.
			if (rebarHookTypeHolder?.RebarHookType != null
			    && rebar.CanUseHookType(rebarHookTypeHolder.RebarHookType.Id))
			{
				return rebarHookTypeHolder.RebarHookType;
			}

			// An angle of exactly 0 means no hook, so null is returned.
			if (hookAngle == 0)
				return null;

			var allHooksInProject = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
				.OfClass(typeof(RebarHookType)).Cast<RebarHookType>().ToList();
			foreach (var rebarHookType in allHooksInProject)
			{
				// Angles match within 1 degree. A requested 135 accepts a hook type at 134.5
				// degrees but not one at 136.2.
				if (Math.Abs(rebarHookType.HookAngle.RadianToDegree() - hookAngle) < 1
				    && rebarHookType.Style == rebarStyle && rebar.CanUseHookType(rebarHookType.Id))
					return rebarHookType;
			}

			// No usable type was found, so a new one is created with the angle in radians and the
			// shape's style.
			var newRebHookType = RebarHookType.Create(ModPlus.UiApplication.ActiveUIDocument.Document,
				hookAngle.DegreeToRadian(), maxStraightLineMultiplier);
			newRebHookType.Style = rebarStyle;
			return newRebHookType;
		}

		public IEnumerable<RebarHookType> GetRebarHookTypes(IList<double> anglesInDegrees,
			RebarStyle rebarStyle)
		{
			// Any angle within 0.01 of zero empties the whole result rather than skipping just
			// that angle.
			if (anglesInDegrees.Any(a => Math.Abs(a) < 0.01))
				yield break;
			foreach (var rebarHookType in GetRebarHookTypes())
			{
				// A hook type is yielded once per matching angle, so angles 90 and 90.5 return a
				// 90-degree type twice.
				foreach (var angleInDegrees in anglesInDegrees)
				{
					if (Math.Abs(rebarHookType.HookAngle.RadianToDegree() - angleInDegrees) < 1
					    && rebarHookType.Style == rebarStyle)
						yield return rebarHookType;
				}
			}
		}

		public bool HasRebarBarType(string rebarBarTypeName, out double nominalDiameterMm)
		{
			// The name match is exact and case-sensitive against CachedRebarTypes. An empty name
			// or no match leaves the out value at 0.
			nominalDiameterMm = 0;
			if (string.IsNullOrEmpty(rebarBarTypeName))
				return false;
			foreach (var rebarBarType in CachedRebarTypes)
			{
				if (rebarBarType.Name.Equals(rebarBarTypeName))
				{
					nominalDiameterMm = rebarBarType.GetNominalDiameterInMm();
					return true;
				}
			}

			return false;
		}

		public bool HasRebarBarType(double nominalDiameterMm, out string rebarBarTypeName)
		{
			foreach (var rebarBarType in RebarBarTypes)
			{
				// The first type in name order within 0.1 mm wins, so 11.95 matches a 12 mm type.
				if (Math.Abs(rebarBarType.GetNominalDiameterInMm() - nominalDiameterMm) < 0.1)
				{
					rebarBarTypeName = rebarBarType.Name;
					return true;
				}
			}

			rebarBarTypeName = string.Empty;
			return false;
		}

		/// <summary>
		/// Unlike the public overload, this needs an exact name and never runs the bend check.
		/// CreateRebarBarType uses it to find an existing type before creating one.
		/// </summary>
		private RebarBarType GetRebarBarType(string rebarBarTypeName, double nominalDiameterInMm)
		{
			if (RebarBarTypes.Any())
			{
				foreach (var rebarBarType in RebarBarTypes)
				{
					if (rebarBarType.Name == rebarBarTypeName)
						if (Math.Abs(rebarBarType.GetDiameter() - nominalDiameterInMm.MmToFt()) < Tolerance)
							return rebarBarType;
				}
			}

			return null;
		}

		private List<RebarHookType> GetRebarHookTypes()
		{
			// Loaded once and reused until ClearCache, and GetRebarHookTypes(angles, style) reads
			// from it.
			return _cachedRebarHookTypes ?? (_cachedRebarHookTypes = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
				       .OfClass(typeof(RebarHookType)).OfType<RebarHookType>().ToList());
		}
	}
}
