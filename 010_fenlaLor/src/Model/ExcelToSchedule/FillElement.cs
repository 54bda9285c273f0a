/*
 * Represents one element to be written from a row. It builds a wrapper for each visible schedule
 * field, in the schedule's field order, and later asks each wrapper to set its parameter.
 */
namespace fenlaLor.Model.ExcelToSchedule
{
	using Autodesk.Revit.DB;
	using ModPlusAPI.Services;
	using System.Collections.Generic;
	using System.Linq;

	public class FillElement
	{
		public FillElement(string uniqueId, ViewSchedule viewSchedule, int rowNumber)
		{
			UniqueId = uniqueId;
			// Runs before RowNumber is assigned, so a field wrapper that reads RowNumber while it
			// is being built sees 0.
			Fields = GetFields(viewSchedule).ToList();
			RowNumber = rowNumber;
		}

		public string UniqueId { get; }
		public List<ScheduleFieldWrapper> Fields { get; }
		public int RowNumber { get; }

		public void FillParameters(bool fillEmptyValues, ResultService resultService)
		{
			foreach (var pair in Fields)
			{
				pair.SetParameter(fillEmptyValues, resultService);
			}
		}

		private IEnumerable<ScheduleFieldWrapper> GetFields(ViewSchedule viewSchedule)
		{
			var fieldIds = viewSchedule.Definition.GetFieldOrder();
			foreach (var scheduleFieldId in fieldIds)
			{
				var field = viewSchedule.Definition.GetField(scheduleFieldId);
				if (field.IsHidden)
					continue;
				yield return new ScheduleFieldWrapper(field, this);
			}
		}
	}
}
