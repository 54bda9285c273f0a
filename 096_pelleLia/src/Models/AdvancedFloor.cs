/*
 * Wraps a Revit floor, or a structural-foundation slab, for reinforcement work by collecting its
 * thickness, perimeter, bottom elevation, geometry, span directions and openings. A caller builds
 * it from a Floor and then calls TryToInitialize. That call reads the parameters, builds an
 * AdvancedFloorGeometry around this object, turns the geometry's top inner boundaries into
 * FloorOpening objects and fills slab reinforcement data from the supplied defaults. Small
 * openings that lie near each other are merged into grouped openings before the FloorOpening
 * objects are created. The span and transverse direction vectors are computed on first read from
 * Geometry.UpDirection and stay cached until ClearAnalysisCache resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using pelleLia.Enums;
using RenbeRia.Utils;
using Reinforcement.Common.Models;
using NumericExtensions = RenbeRia.Utils.NumericExtensions;

namespace pelleLia.Models
{
    /// <summary>
    /// Конструкция с расширенными параметрами
    /// </summary>
    public class AdvancedFloor : ObservableObject, IAdvancedElement
    {
        /// <summary>
        /// Every floor starts out selected for reinforcement.
        /// </summary>
        private bool _selected = true;
        /// <summary>
        /// Cache behind LongitudinalDirection; null means not yet computed, or reset by
        /// ClearAnalysisCache.
        /// </summary>
        private XYZ _spanDirection;
        /// <summary>
        /// Cache behind TransverseDirection, filled on first read and reset together with
        /// _spanDirection.
        /// </summary>
        private XYZ _perpendicularSpanDirection;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AdvancedFloor"/>
        /// </summary>
        /// <param name="floor">Перекрытие</param>
        public AdvancedFloor(Floor floor)
        {
            Id = floor.Id;
            Floor = floor;
            // Only the structural foundation category marks the element as a plate; floors of
            // every other category get false.
            IsPlate = floor.Category.Id.Is(BuiltInCategory.OST_StructuralFoundation);
            // HelpLines is created once and receives this instance, so it lives as long as the
            // floor wrapper.
            HelpLines = new AdvancedFloorHelpLines(this);
            // The angle is read once here, so later changes to the floor's span direction in the
            // model are not picked up.
            SpanDirectionAngle = floor.SpanDirectionAngle;
        }

        /// <summary>
        /// Id перекрытия
        /// </summary>
        public ElementId Id { get; }

        /// <inheritdoc />
        public Element Element => Floor;

        /// <inheritdoc />
        public Solid Solid => Geometry.Solid;

        /// <summary>
        /// Перекрытие
        /// </summary>
        public Floor Floor { get; }

        /// <summary>
        /// Геометрия перекрытия
        /// </summary>
        public AdvancedFloorGeometry Geometry { get; private set; }

        /// <summary>
        /// Данные об армировании
        /// </summary>
        public ReinforcementAdvancedData.SlabReinforcementData ReinforcementData { get; private set; }

        /// <summary>
        /// Вспомогательные линии
        /// </summary>
        public AdvancedFloorHelpLines HelpLines { get; }

        /// <summary>
        /// Отверстия в перекрытии
        /// </summary>
        public List<FloorOpening> Openings { get; private set; }

        /// <summary>
        /// Угол направления пролета перекрытия
        /// </summary>
        public double SpanDirectionAngle { get; }

        /// <summary>
        /// Направление пролета
        /// </summary>
        public XYZ LongitudinalDirection
        {
            get
            {
                // Needs Geometry, which is set only by TryToInitialize, so this must not be read
                // before initialization has reached the geometry step.
                if (_spanDirection == null)
                {
                    // The rotation axis passes through the origin, so applying it to a direction
                    // vector with OfPoint gives the same result as rotating the vector itself.
                    var directionRotation =
                        Transform.CreateRotationAtPoint(Geometry.UpDirection, SpanDirectionAngle, XYZ.Zero);
                    // The Y axis crossed with the up normal gives a vector lying in the slab
                    // plane; for a flat slab with up (0,0,1), (0,1,0)×(0,0,1) = (1,0,0), the X
                    // axis.
                    var spanDirection = new XYZ(0, 1, 0).CrossProduct(Geometry.UpDirection);
                    // The base vector is turned by the span angle about the up direction; for
                    // example, an angle of π/2 with up (0,0,1) turns (1,0,0) into (0,1,0).
                    _spanDirection = directionRotation.OfPoint(spanDirection).Normalize();
                }

                return _spanDirection;
            }
        }

        /// <summary>
        /// Поперечное направление
        /// </summary>
        public XYZ TransverseDirection => _perpendicularSpanDirection = 
            _perpendicularSpanDirection ?? LongitudinalDirection.CrossProduct(Geometry.UpDirection).Normalize();

        /// <summary>
        /// Толщина перекрытия, мм
        /// </summary>
        public double Thickness { get; private set; }

        /// <summary>
        /// Периметр перекрытия
        /// </summary>
        public double Perimeter { get; private set; }

        /// <summary>
        /// Отметка низа перекрытия (в компоновке, т.е. строкой)
        /// </summary>
        public string ElevationAtBottom { get; private set; }

        /// <summary>
        /// Перекрытие является плитой
        /// </summary>
        public bool IsPlate { get; }

        /// <summary>
        /// Выбор для армирования
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // Returns early when the value is unchanged, so no PropertyChanged is raised.
                if (_selected == value)
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Попытка зарузить данные о перекрытии
        /// </summary>
        /// <param name="defaultReinforcementData">Данные по-умолчанию для расчета и черчения армирования</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        /// <returns>Возвращает false, если какие-то критические данные получить не получилось</returns>
        public bool TryToInitialize(ReinforcementAdvancedData.SlabReinforcementData defaultReinforcementData, 
            out string errorMessage)
        {
            try
            {
                // Parameters are read first because the thickness check depends on them; a NaN
                // thickness means the thickness parameter was not found.
                GetDataFromParameters();
                if (double.IsNaN(Thickness))
                {
                    errorMessage = Language.GetItem("e3");
                    return false;
                }

                // Geometry is assigned before its data is extracted, so it stays set on this
                // object even when extraction fails and false is returned.
                Geometry = new AdvancedFloorGeometry(this);
                if (!Geometry.TryGetGeometryData(out errorMessage))
                {
                    return false;
                }

                try
                {
                    // Openings fit for reinforcement come first. If building the openings fails,
                    // only an error box is shown and Openings stays null, which ClearCachedData
                    // would then hit.
                    Openings = GetOpenings().OrderBy(o => !o.IsValidForCreateReinforcement).ToList();
                }
                catch (Exception exception)
                {
                    // A failure while building openings is only shown to the user; initialization
                    // goes on and can still return true.
                    ExceptionBox.ShowInExceptionBox(exception);
                }

                // Reinforcement data is set up last, after geometry and openings, and SetFrom
                // receives this floor along with the defaults.
                ReinforcementData = new ReinforcementAdvancedData.SlabReinforcementData();
                ReinforcementData.SetFrom(defaultReinforcementData, this);

                errorMessage = null;
                return true;
            }
            catch (Exception exception)
            {
                // Any exception from parameter reading, geometry construction or reinforcement
                // setup ends here as a false result carrying its message.
                errorMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Очистка закешированных данных
        /// </summary>
        public void ClearCachedData()
        {
            // Requires Geometry and Openings to be set, which means a prior TryToInitialize that
            // reached the openings step.
            HelpLines.Clear();

            // Only outer boundaries of both faces plus each opening's boundaries and bounding box
            // are reset; BottomInnerBoundaries are left untouched.
            foreach (var boundary in Geometry.TopOuterBoundaries)
            {
                boundary.ClearIntersectionData();
            }
            
            foreach (var boundary in Geometry.BottomOuterBoundaries)
            {
                boundary.ClearIntersectionData();
            }
            
            foreach (var floorOpening in Openings)
            {
                foreach (var boundary in floorOpening.Boundaries)
                {
                    boundary.ClearIntersectionData();
                }
                floorOpening.BoundingBox.ClearIntersectionData();
            }
        }

        /// <summary>
        /// Проверяет, существует ли перекрытие в документе
        /// </summary>
        /// <returns>True - да, существует</returns>
        public bool StillExists()
        {
            // Looks the Id up in the active UI document, and a null result from GetElement means
            // the element is gone.
            return RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(Id) != null;
        }

        /// <summary>
        /// Очищает кешированные данные геометрического анализа
        /// </summary>
        public void ClearAnalysisCache()
        {
            // Only the direction caches are cleared; the next read recomputes them from the
            // current Geometry.UpDirection and SpanDirectionAngle.
            _spanDirection = null;
            _perpendicularSpanDirection = null;
        }

        #region private

        private void GetDataFromParameters()
        {
            var parameter = Floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
            // The value is converted from feet to millimetres; a missing parameter yields NaN,
            // which TryToInitialize treats as failure.
            Thickness = parameter?.AsDouble().FtToMm() ?? double.NaN;
            parameter = Floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM);
            // AsValueString gives the value formatted for display, which is why the elevation is
            // kept as a string.
            ElevationAtBottom = parameter?.AsValueString();
            parameter = Floor.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED);
            // Perimeter stays in Revit's internal length units and, unlike Thickness, is not
            // converted.
            Perimeter = parameter.AsDouble();
        }

        /// <summary>
        /// Создает отверстия в конструкции
        /// </summary>
        /// <returns></returns>
        private IEnumerable<FloorOpening> GetOpenings()
        {
            // Each top inner boundary is tried on its own: an exception is reported and skips only
            // that boundary, and geometries that are not IsValid are dropped.
            var openingsGeometries = new List<FloorOpeningGeometry>();
            foreach (var boundary in Geometry.TopInnerBoundaries)
            {
                try
                {
                    var openObject = new FloorOpeningGeometry(boundary, this);
                    if (openObject.IsValid)
                        openingsGeometries.Add(openObject);
                }
                catch (Exception ex)
                {
                    ExceptionBox.ShowInExceptionBox(ex);
                }
            }

            // Получаем группы проемов
            var groupsOfOpeningGeometries = new List<List<FloorOpeningGeometry>>();
            // Grouping pass: an entry that has been taken into a group is set to null, so later
            // iterations skip it and only ungrouped entries remain as single openings.
            for (int i = 0; i < openingsGeometries.Count; i++)
            {
                if (openingsGeometries[i] == null)
                    continue;

                // Крупные проемы не группируем
                if (openingsGeometries[i].Height.FtToMm() > 300 &&
                    openingsGeometries[i].Length.FtToMm() > 300)
                    continue;

                // Searches for a first partner; openings whose Height and Length both exceed 300
                // mm are never grouped, while one measuring 400 × 200 mm still can be.
                for (int j = 0; j < openingsGeometries.Count; j++)
                {
                    if (i == j)
                        continue;
                    if (openingsGeometries[j] == null)
                        continue;
                    if (openingsGeometries[j].Height.FtToMm() > 300 &&
                        openingsGeometries[j].Length.FtToMm() > 300)
                        continue;

                    // The first compatible partner starts a group, and both entries are nulled so
                    // that neither is considered again.
                    if (openingsGeometries[i].CanBeGrouped(openingsGeometries[j]))
                    {
                        var group = new List<FloorOpeningGeometry> { openingsGeometries[i], openingsGeometries[j] };
                        openingsGeometries[i] = null;
                        openingsGeometries[j] = null;
                        var hasAllowableForGroup = true;
                        var index = 0;
                        // Sweeps all remaining candidates again after each growth, because
                        // IsAllowableForGroup is checked against the whole current group; the loop
                        // stops after a sweep that adds nothing.
                        while (hasAllowableForGroup)
                        {
                            hasAllowableForGroup = false;
                            for (int k = openingsGeometries.Count - 1; k >= 0; k--)
                            {
                                if (openingsGeometries[k] == null)
                                    continue;

                                // Крупные проемы не группируем
                                if (openingsGeometries[k].Height.FtToMm() > 300 &&
                                    openingsGeometries[k].Length.FtToMm() > 300)
                                    continue;

                                if (!openingsGeometries[k].IsAllowableForGroup(group))
                                    continue;
                                group.Add(openingsGeometries[k]);
                                openingsGeometries[k] = null;
                                hasAllowableForGroup = true;
                            }
                            // чтобы наверняка (иногда наблюдался длительный перебор)
                            if (++index >= 1000)
                            {
                                // Hard cap of 1000 sweeps, so a group search cannot run without
                                // end.
                                break;
                            }
                        }
                        groupsOfOpeningGeometries.Add(group);
                        // Once i has formed a group, the partner search stops;
                        // openingsGeometries[i] is now null, and the outer loop moves on.
                        break;
                    }
                }
            }

            // Removes grouped entries from the end backwards, so each removal does not shift
            // indexes that are still to be visited.
            for (int i = openingsGeometries.Count - 1; i >= 0; i--)
            {
                if (openingsGeometries[i] == null)
                    openingsGeometries.RemoveAt(i);
            }
            
            // Default opening reinforcement data is loaded once and shared by every opening
            // created below.
            var defaultReinforcementData =
                Reinforcement.Common.Services.ReinforcementDataStorageService
                    .LoadDefault<ReinforcementAdvancedData.FloorOpeningReinforcementData>(null);
            // Single openings are yielded before grouped ones; because this is an iterator, the
            // whole body runs only when TryToInitialize enumerates it.
            foreach (var floorOpeningGeometry in openingsGeometries)
            {
                yield return new FloorOpening(this, floorOpeningGeometry, defaultReinforcementData);
            }

            foreach (var groupsOfOpeningGeometry in groupsOfOpeningGeometries)
            {
                yield return new FloorOpening(this, groupsOfOpeningGeometry, defaultReinforcementData);
            }
        }

        #endregion
    }
}
