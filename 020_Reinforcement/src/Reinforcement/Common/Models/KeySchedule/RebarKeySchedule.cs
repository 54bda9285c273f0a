/*
 * Wraps one Revit schedule view and exposes the key values that rebar elements can pick from it.
 * The constructor reads the view's definition, document and key parameter name. Values is built on
 * first read by scanning the document for rows owned by this view. The list always starts with an
 * empty entry, and the rest is sorted by name. IsRebarKeySchedule tells a key schedule for the
 * rebar category apart from other schedules. Clone deep-copies the loaded values and restores the
 * selection by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ICloneable = ModPlusAPI.Abstractions.ICloneable<Reinforcement.Common.Models.KeySchedule.RebarKeySchedule>;

namespace Reinforcement.Common.Models.KeySchedule
{
    public class RebarKeySchedule : ObservableObject, ICloneable
    {
        private readonly ScheduleDefinition _scheduleDefinition;
        private readonly Document _doc;
        private List<RebarKeyValue> _values;
        private readonly ViewSchedule _viewSchedule;
        private RebarKeyValue _selectedRebarKeyValue;

        public RebarKeySchedule(ViewSchedule viewSchedule)
        {
            _viewSchedule = viewSchedule;
            _scheduleDefinition = viewSchedule.Definition;
            _doc = viewSchedule.Document;
            // Read once here, so a later change to the view's key parameter is not seen by this
            // instance.
            KeyParameter = viewSchedule.get_Parameter(BuiltInParameter.KEY_SCHEDULE_PARAMETER).AsString();
        }

        public string KeyParameter { get; }

        /// <summary>
        /// Lazy cache: the collector runs only on the first read, and the same list is returned
        /// after that.
        /// </summary>
        public List<RebarKeyValue> Values => _values ?? (_values = GetValues());

        public RebarKeyValue SelectedRebarKeyValue
        {
            get => _selectedRebarKeyValue;
            set
            {
                // Compared by reference, so assigning a different object that has the same Name
                // still raises PropertyChanged.
                if (ReferenceEquals(_selectedRebarKeyValue, value))
                    return;
                _selectedRebarKeyValue = value;
                OnPropertyChanged();
            }
        }

        public bool IsRebarKeySchedule()
        {
            // Both checks must pass: a key schedule of another category, or a rebar schedule that
            // is not a key schedule, gives false.
            return _scheduleDefinition.IsKeySchedule &&
                   _scheduleDefinition.CategoryId.Is(BuiltInCategory.OST_Rebar);
        }

        public RebarKeySchedule Clone()
        {
            // The clone shares the same ViewSchedule, so it reads the same KeyParameter and
            // document.
            var clone = new RebarKeySchedule(_viewSchedule);
            // Reading Values here forces this instance to load its own list first, and each entry
            // is copied so the two lists are independent.
            clone._values = new List<RebarKeyValue>(Values.Select(v => v.Clone()));
            // The selection is matched by Name, not by reference. A null selection is looked up as
            // an empty name, which matches the leading entry built from null. First() is the
            // fallback, and it cannot fail because GetValues always adds that leading entry.
            clone._selectedRebarKeyValue = clone.Values.FirstOrDefault(v => v.Name == (SelectedRebarKeyValue?.Name ?? string.Empty)) ??
                                           clone.Values.First();
            return clone;
        }

        private List<RebarKeyValue> GetValues()
        {
            // Index 0 is an entry built from null: it has an empty Name and InvalidElementId, and
            // it stays first because it is added before the sort.
            var list = new List<RebarKeyValue>
            {
                new RebarKeyValue(null)
            };
            // Key rows are taken as non-type elements that have no category, carry
            // REF_TABLE_ELEM_NAME and are owned by this schedule view. They are ordered by Name
            // with OrdinalStringComparer.
            list.AddRange(new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .Where(e => e.Category == null &&
                            e.get_Parameter(BuiltInParameter.REF_TABLE_ELEM_NAME) != null &&
                            e.OwnerViewId == _viewSchedule.Id)
                .Select(e => new RebarKeyValue(e))
                .OrderBy(e => e.Name, new OrdinalStringComparer()));

            return list;
        }
    }
}
