/*
 * Wraps a Revit beam family instance as a linear element for reinforcement work and links it to
 * the beam intersections held by the main view model. The constructor only stores the instance and
 * creates the relations object; Geometry stays null until TryToInitialize runs, so LocationLine,
 * Width, Solid and UpDirection are usable only after that call.
 * DetermineWhetherBeamBelongsToIntersections then fills the end intersections and the cross
 * intersections from the view model's BeamsIntersections. GetDependedSolids reads those results to
 * yield the solids of the other elements in them. The two grouping properties read a beam
 * parameter whose name comes from Settings and turn its value into text.
 */
using elraBex.Application;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using elraBex.ViewModels;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;

namespace elraBex.Models
{
    /// <summary>
    /// advanced beam
    /// </summary>
    public class AdvancedBeam : BaseLinearAdvancedElement
    {
        /// <summary>
        /// Source of the BeamsIntersections list that is searched when this beam's end and cross
        /// intersections are assigned.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Beams start selected; a change raises a notification through the Selected setter.
        /// </summary>
        private bool _selected = true;

        /// <summary>
        /// Инициализация нового экземпляра advanced beam
        /// </summary>
        /// <param name="familyInstance">Экземпляр семейства, который определяет Revit как балку</param>
        /// <param name="mainViewModel">The main view model</param>
        public AdvancedBeam(
            FamilyInstance familyInstance,
            MainViewModel mainViewModel)
        {
            // Beam and Element are set to the same instance, and Relations is built with this
            // before Geometry exists.
            _mainViewModel = mainViewModel;
            Beam = familyInstance;
            Element = familyInstance;
            Relations = new AdvancedBeamRelations(this);
        }

        /// <inheritdoc />
        public override Line LocationLine => Geometry.LongitudinalCentroidLine;

        /// <inheritdoc />
        public override double Width => Geometry.RectangularProfile.HorizontalLine.Length;

        /// <inheritdoc />
        public override ElementId Id => Beam.Id;

        /// <inheritdoc />
        public override Element Element { get; }

        /// <inheritdoc />
        public override Solid Solid => Geometry.Solid;

        /// <inheritdoc />
        public override XYZ UpDirection
        {
            get
            {
                // The cross product gives a vector perpendicular to both orientations, but its
                // sign depends on the order of the operands.
                var result = Geometry.FaceOrientation.CrossProduct(Geometry.HandOrientation);

                // Flips the vector so it never points downward, e.g. (0, 0, -1) becomes (0, 0, 1);
                // a horizontal result with a dot product of exactly 0 is kept as it is.
                if (result.DotProduct(XYZ.BasisZ) < 0)
                    result = result.Negate();

                return result;
            }
        }

        /// <summary>
        /// Признак выбора
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // Skips the notification when the value does not change.
                if (Equals(value, _selected)) return;
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Исходный элемент
        /// </summary>
        public FamilyInstance Beam { get; }

        /// <summary>
        /// Свойства
        /// </summary>
        public AdvancedBeamGeometry Geometry { get; private set; }

        /// <summary>
        /// Связи
        /// </summary>
        public AdvancedBeamRelations Relations { get; }

        /// <summary>
        /// Данные для армирования
        /// </summary>
        public ReinforcementAdvancedData.BeamReinforcementData ReinforcementData { get; set; }

        /// <summary>
        /// Уровень
        /// </summary>
        public string Level { get; private set; }

        /// <summary>
        /// Значение группировочного параметра
        /// </summary>
        public string GroupParameterValue
        {
            get
            {
                // With grouping switched off, every beam returns the same empty string, so all
                // beams fall into one group.
                if (!Settings.Instance.BeamsGroupByParameter)
                    return string.Empty;

                var param = Settings.Instance.BeamsGroupParameter;
                if (!string.IsNullOrEmpty(param))
                {
                    // The parameter is looked up by name; a blank name or a missing parameter
                    // gives an empty string.
                    var parameter = Beam.LookupParameter(param);
                    if (parameter != null)
                    {
                        switch (parameter.StorageType)
                        {
                            case StorageType.Double:
                                // Double values use the display string with units, so values that
                                // differ below the display precision give the same text.
                                return parameter.AsValueString();
                            case StorageType.Integer:
                                return parameter.AsInteger().ToString();
                            case StorageType.String:
                                return parameter.AsString();
                            case StorageType.ElementId:
                                // For an ElementId, the name of the referenced element in the
                                // active document is used; if that element is not found, the
                                // result is null rather than an empty string.
                                return RenbeRia.ModPlus.UiApplication
                                    .ActiveUIDocument
                                    .Document
                                    .GetElement(parameter.AsElementId())
                                    ?.Name;
                            default:
                                return string.Empty;
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Значение параметра группировки для пересечений
        /// </summary>
        public string IntersectionGroupParameterValue
        {
            get
            {
                // Same conversion as GroupParameterValue, but controlled by the intersection
                // grouping settings.
                if (!Settings.Instance.IntersectionsGroupByBeamParameter)
                    return string.Empty;

                var param = Settings.Instance.IntersectionsGroupParameter;
                if (!string.IsNullOrEmpty(param))
                {
                    var parameter = Beam.LookupParameter(param);
                    if (parameter != null)
                    {
                        switch (parameter.StorageType)
                        {
                            case StorageType.Double:
                                return parameter.AsValueString();
                            case StorageType.Integer:
                                return parameter.AsInteger().ToString();
                            case StorageType.String:
                                return parameter.AsString();
                            case StorageType.ElementId:
                                return RenbeRia.ModPlus.UiApplication
                                    .ActiveUIDocument
                                    .Document
                                    .GetElement(parameter.AsElementId())
                                    ?.Name;
                            default:
                                return string.Empty;
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Try to initialize data
        /// </summary>
        /// <param name="useSymbolGeometry">Use symbol geometry</param>
        /// <param name="errorMessage">Error message</param>
        public bool TryToInitialize(bool useSymbolGeometry, out string errorMessage)
        {
            // Geometry is replaced on every call and assigned before the check, so after a failure
            // it still holds the new object.
            Geometry = new AdvancedBeamGeometry(this);
            if (!Geometry.TryGetGeometryData(useSymbolGeometry, out errorMessage))
                return false;
            // Level is the display string of the top level parameter, or an empty string when that
            // parameter is absent.
            Level = Beam.get_Parameter(BuiltInParameter.SCHEDULE_TOP_LEVEL_PARAM)?.AsValueString() ?? string.Empty;

            // The out parameter must be assigned, so it is reset to null on success.
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Определение - является ли балка элементом пересечения
        /// </summary>
        public void DetermineWhetherBeamBelongsToIntersections()
        {
            // For each end, the first intersection whose polygon contains that end is used, or
            // null if none does.
            AdvancedEnd0Intersection = GetWallsIntersectionAtBeamEnd(0);
            AdvancedEnd1Intersection = GetWallsIntersectionAtBeamEnd(1);
            // The list is cleared before it is refilled so that repeated calls do not add
            // duplicates.
            CrossIntersectionsWithThisWall.Clear();
            CrossIntersectionsWithThisWall.AddRange(GetCrossIntersectionsWithThisBeam());
        }

        /// <inheritdoc />
        public override double GetDetailBindingInFt(RebarBarType rebarBarType)
        {
            // Offset equals side cover converted from mm to feet plus half the bar diameter; for
            // example, a cover of 25 mm adds about 0.082 ft. ReinforcementData must be assigned
            // before this is called.
            return ReinforcementData.SideWorkingRebarCover.MmToFt() +
                   RebarUtils.GetDiameter(rebarBarType) / 2;
        }

        /// <inheritdoc />
        public override int GetIntersectionDetailsEndCover()
        {
            // The end cover is returned as stored, without the unit conversion applied to the side
            // cover.
            return ReinforcementData.EndsWorkingRebarCover;
        }

        /// <inheritdoc />
        protected override IEnumerable<Solid> GetDependedSolids()
        {
            // Solids are yielded lazily; an element that sits in both end intersections is yielded
            // twice.
            if (AdvancedEnd0Intersection != null)
            {
                foreach (var element in AdvancedEnd0Intersection.Elements)
                {
                    // Skips this beam by reference, so only neighbouring elements contribute
                    // solids.
                    if (element == this)
                        continue;
                    yield return element.Solid;
                }
            }

            if (AdvancedEnd1Intersection != null)
            {
                foreach (var element in AdvancedEnd1Intersection.Elements)
                {
                    if (element == this)
                        continue;
                    yield return element.Solid;
                }
            }

            foreach (var advancedIntersection in CrossIntersectionsWithThisWall)
            {
                foreach (var element in advancedIntersection.Elements)
                {
                    if (element == this)
                        continue;
                    yield return element.Solid;
                }
            }
        }

        /// <inheritdoc />
        public override void ClearAnalysisCache()
        {
            // Resets the cached plane and union solid so the next analysis recomputes them.
            _locationPlane = null;
            _unionSolid = null;
        }

        private BeamsIntersection GetWallsIntersectionAtBeamEnd(int endIndex)
        {
            // The first matching intersection in list order wins.
            foreach (var advancedIntersection in _mainViewModel.BeamsIntersections.Value)
            {
                if (advancedIntersection.IsElementEndBelongsToIntersectionPolygon(this, endIndex))
                    return advancedIntersection;
            }

            return null;
        }

        // Получение перекрестых пересечений с данной балкой
        private List<BeamsIntersection> GetCrossIntersectionsWithThisBeam()
        {
            var result = new List<BeamsIntersection>();
            // Collects every intersection that contains this beam's Id, whatever the position of
            // the beam in it.
            foreach (var advancedIntersection in _mainViewModel.BeamsIntersections.Value)
            {
                if (advancedIntersection.HasElement(Id))
                    result.Add(advancedIntersection);
            }

            // Iterates backward so that RemoveAt does not shift items that have not been visited
            // yet. Removes intersections where either end lies inside the polygon, so only
            // intersections the beam passes through remain; e.g. [A, B] with end 0 inside A gives
            // [B].
            for (var i = result.Count - 1; i >= 0; i--)
            {
                if (!result[i].IsElementEndBelongsToIntersectionPolygon(this, 0) &&
                    !result[i].IsElementEndBelongsToIntersectionPolygon(this, 1))
                    continue;

                result.RemoveAt(i);
            }

            return result;
        }
    }
}
