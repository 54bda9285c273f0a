/*
 * Holds the state for splitting by picked floors and beams. Two flags choose which kinds the user
 * is asked to pick, and PickElements runs up to two prompts in a row, floors first, then beams.
 * Each picked reference is resolved in the current document and wrapped. The setters raise change
 * notifications so bound controls stay in step.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using galraRio.Enums;
using galraRio.SelectionFilters;
using galraRio.Wrappers;
using ModPlusAPI;

namespace galraRio.Context
{
    /// <summary>
    /// Разрезание по выбранным перекрытиям и балкам: часть выше начинается от верха перекрытия или балки
    /// </summary>
    public class ByElementsContext : PartContextBase
    {
        private bool _useFloors = true;
        private bool _useBeams = true;

        /// <inheritdoc />
        public override SplitMethod SplitMethod => SplitMethod.ByElements;

        /// <summary>Выбирать перекрытия</summary>
        public bool UseFloors
        {
            get => _useFloors;
            set
            {
                _useFloors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Выбирать балки</summary>
        public bool UseBeams
        {
            get => _useBeams;
            set
            {
                _useBeams = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Выбранные перекрытия</summary>
        public List<FloorWrapper> Floors { get; private set; } = new List<FloorWrapper>();

        /// <summary>Выбранные балки</summary>
        public List<BeamWrapper> Beams { get; private set; } = new List<BeamWrapper>();

        /// <inheritdoc />
        public override void PickElements(Selection selection)
        {
            var doc = RenbeRia.ModPlus.GetCurrentDocument();
            // A disabled kind gets a new empty list, so picks from an earlier run do not carry
            // over; the casts rely on the selection filters admitting only floors and family
            // instances.
            Floors = UseFloors
                ? selection.PickObjects(ObjectType.Element, new FloorSelectionFilter(), Language.GetItem("h3"))
                    .Select(r => new FloorWrapper((Floor)doc.GetElement(r))).ToList()
                : new List<FloorWrapper>();
            // If the beam prompt is cancelled, PickObjects throws and Beams keeps its old value,
            // although Floors has already been replaced.
            Beams = UseBeams
                ? selection.PickObjects(ObjectType.Element, new BeamSelectionFilter(), Language.GetItem("h4"))
                    .Select(r => new BeamWrapper((FamilyInstance)doc.GetElement(r))).ToList()
                : new List<BeamWrapper>();
        }
    }
}
