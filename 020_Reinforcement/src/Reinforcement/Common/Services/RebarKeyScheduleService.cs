/*
 * Builds and caches a list of RebarKeySchedule wrappers for the schedule views in the active
 * document that pass IsRebarKeySchedule.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using Reinforcement.Common.Models.KeySchedule;

namespace Reinforcement.Common.Services
{
	public class RebarKeyScheduleService
	{
		private static List<RebarKeySchedule> _keySchedules;

		public static void ClearCache()
		{
			_keySchedules = null;
		}

		public static List<RebarKeySchedule> GetRebarKeySchedules()
		{
			// The first call queries the document and keeps the list in a static field. Later
			// calls return that same list, whatever document is active, until ClearCache nulls it.
			return _keySchedules ?? (_keySchedules = GetRebarKeySchedulesInternal().ToList());
		}

		private static IEnumerable<RebarKeySchedule> GetRebarKeySchedulesInternal()
		{
			return new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document).OfClass(typeof(ViewSchedule))
				.OfType<ViewSchedule>().Where(s => s.get_Parameter(BuiltInParameter.VIEW_CATEGORY_ID) != null)
				.Select(s => new RebarKeySchedule(s)).Where(s => s.IsRebarKeySchedule());
		}
	}
}
