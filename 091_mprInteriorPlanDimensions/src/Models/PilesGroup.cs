using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprInteriorPlanDimensions.Enums;
using mprInteriorPlanDimensions.Models.Wrappers;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models
{
    /// <summary>
    /// Группа свай
    /// </summary>
    public class PilesGroup
    {
        private readonly List<PileWrappers> _piles;
        private XYZ _upDirection;
        private XYZ _rightDirection;
        private Autodesk.Revit.DB.View _view;

        private PilesGroup()
        {
            _piles = new List<PileWrappers>();
        }

        /// <summary>
        /// Создание группы свай
        /// </summary>
        /// <param name="pile">Свая</param>
        /// <param name="view">Вид, на котором будут построены размеры</param>
        public static PilesGroup Create(PileWrappers pile, Autodesk.Revit.DB.View view)
        {
            var result = new PilesGroup
            {
                _upDirection = pile.GetUpDirection(view.UpDirection),
                _rightDirection = pile.GetRightDirection(view.RightDirection),
                _view = view
            };
            result._piles.Add(pile);
            return result;
        }

        /// <summary>
        /// Попытка добавить сваю в группу
        /// </summary>
        /// <param name="advancedPile">Свая</param>
        /// <param name="configuration">Конфигурация</param>
        public bool TryAdd(PileWrappers advancedPile, Configurations.PilesConfiguration configuration)
        {
            // группировка свай разрешение для кратных по 90 градусам
            if (Math.Abs(advancedPile.MinRotation - _piles.First().MinRotation) > 0.0001)
                return false;

            // PileGroupConditionDistance is in millimetres; it is converted to feet to match the
            // ZeroPlaneLocationPoint distances. For example, 1000 mm becomes about 3.28 ft.
            var distance = configuration.PileGroupConditionDistance.MmToFt();

            // DistanceToEach requires the new pile to be within the distance of every pile already
            // in the group. Any other condition needs only one pile within the distance, so a
            // group can grow as a chain.
            if (configuration.PileGroupCondition == PileGroupCondition.DistanceToEach)
            {
                foreach (var addedPile in _piles)
                {
                    if (addedPile.ZeroPlaneLocationPoint.DistanceTo(advancedPile.ZeroPlaneLocationPoint) > distance)
                    {
                        return false;
                    }
                }

                // Если до всех остальных свай меньше заданной дистанции - сваю можно добавлять
                _piles.Add(advancedPile);
                return true;
            }

            foreach (var addedPile in _piles)
            {
                // The comparison is inclusive, so a pile at exactly the set distance joins the
                // group. The DistanceToEach branch also admits that pile, because it rejects only
                // piles that are strictly farther away.
                if (addedPile.ZeroPlaneLocationPoint.DistanceTo(advancedPile.ZeroPlaneLocationPoint) <= distance)
                {
                    _piles.Add(advancedPile);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Линии и ссылки размеров группы: по центрам свай вдоль направления вправо (над группой или под ней) и
        /// вдоль направления вверх (справа или слева), на отступе от крайней сваи, с ближайшей осью
        /// </summary>
        /// <param name="grids">Оси</param>
        /// <param name="offset">Отступ от крайней сваи</param>
        /// <param name="elevation">Отметка линий размеров</param>
        /// <param name="onTop">Горизонтальный размер над группой</param>
        /// <param name="onRight">Вертикальный размер справа от группы</param>
        public List<Tuple<Line, ReferenceArray>> GetDimensions(
            List<LinearGridWrapper> grids, double offset, double elevation, bool onTop, bool onRight)
        {
            return new List<Tuple<Line, ReferenceArray>>
            {
                GetDimension(grids, onTop ? _upDirection : _upDirection.Negate(), _upDirection, _rightDirection, offset, elevation),
                GetDimension(grids, onRight ? _rightDirection : _rightDirection.Negate(), _rightDirection, _upDirection, offset, elevation)
            };
        }

        private Tuple<Line, ReferenceArray> GetDimension(
            List<LinearGridWrapper> grids, XYZ side, XYZ rowDirection, XYZ measureDirection, double offset, double elevation)
        {
            var extremePile = _piles.OrderBy(p => p.ZeroPlaneLocationPoint.DotProduct(side)).Last();
            XYZ edge;
            try
            {
                edge = extremePile.SelectedElement.TransformXyz(extremePile.GetPointOnFace(side, elevation));
            }
            catch (Exception)
            {
                edge = extremePile.ZeroPlaneLocationPoint;
            }

            var dimPoint = new XYZ(extremePile.ZeroPlaneLocationPoint.X, extremePile.ZeroPlaneLocationPoint.Y, elevation) +
                           (side * ((edge - extremePile.ZeroPlaneLocationPoint).DotProduct(side) + offset));
            var line = Line.CreateBound(dimPoint - measureDirection, dimPoint + measureDirection);
            return Tuple.Create(line, GetReferences(grids, dimPoint, rowDirection, measureDirection));
        }

        /// <summary>
        /// Получить ссылки
        /// </summary>
        /// <param name="grids">Список осей (на том же уровне, что и базовая точка вида)</param>
        /// <param name="dimPt">Точка размера</param>
        /// <param name="upDirection">Направление вверх/вниз</param>
        /// <param name="rightDirection">Direction right or left</param>
        private ReferenceArray GetReferences(List<LinearGridWrapper> grids, XYZ dimPt, XYZ upDirection, XYZ rightDirection)
        {
            // Piles whose centres lie on one line along upDirection form a single bucket. Only one
            // pile per bucket gets a reference, so collinear piles do not produce zero-length
            // segments.
            var sortedPilesList = new List<List<PileWrappers>>();

            // Для оси с одинаковыми координатами Y(для горизонтального)
            foreach (var pile in _piles)
            {
                List<PileWrappers> sublist = null;
                foreach (var pileList in sortedPilesList)
                {
                    if (pileList.First().IsLieOnSameStraightLineWith(pile, upDirection))
                    {
                        sublist = pileList;
                        break;
                    }
                }

                if (sublist != null)
                    sublist.Add(pile);
                else
                    sortedPilesList.Add(new List<PileWrappers> { pile });
            }

            var references = new ReferenceArray();
            PileWrappers pileWrapper = null;
            foreach (var pileList in sortedPilesList)
            {
                // The pile nearest to dimPt represents each bucket. pileWrapper keeps the last
                // representative, and its document is used below to split grids into the same
                // document and other documents.
                pileWrapper = pileList.OrderBy(pile => pile.ZeroPlaneLocationPoint.DistanceTo(dimPt)).First();

                references.Append(pileWrapper.SelectedElement.TransformReference(pileWrapper.GetCenterNamedReference(rightDirection)));
            }

            LinearGridWrapper curGrid = null;
            var isUsed = false;

            // выбрать ближайшую ось, добавить в подготовленные точки
            // Поиск осей, лежащих на одной прямой, ось правее 
            foreach (var grid in grids
                .FindAll(g => g.SelectedElement.Document.Equals(pileWrapper?.SelectedElement.Document))
                .Where(g => g.IsParallelTo(upDirection)))
            {
                // If any pile intersects a parallel grid, no grid reference is added. isUsed also
                // stops the second loop from choosing a grid.
                if (_piles.Any(p => p.IsIntersectGrid(grid)))
                {
                    isUsed = true;
                    curGrid = null;
                    break;
                }

                if (curGrid == null || GetNearestDistanceTo(grid) < GetNearestDistanceTo(curGrid))
                {
                    curGrid = grid;
                }
            }

            // Отлавливание ближайшей оси. Прерывание цикла 
            foreach (var grid in grids
                .FindAll(g => !g.SelectedElement.Document.Equals(pileWrapper?.SelectedElement.Document))
                .Where(g => g.IsParallelTo(upDirection)))
            {
                if (_piles.Any(p => p.IsIntersectGrid(grid)))
                {
                    isUsed = true;
                    curGrid = null;
                    break;
                }

                if (curGrid == null || GetNearestDistanceTo(grid) < GetNearestDistanceTo(curGrid))
                {
                    curGrid = grid;
                }
            }

            // A grid is appended at most once, and always after all the pile references.
            if (curGrid != null && !isUsed)
            {
                references.Append(curGrid.Reference);
            }

            return references;
        }

        /// <summary>
        /// Расстояние до ближайшего
        /// </summary>
        /// <param name="grid">Ось</param>
        private double GetNearestDistanceTo(LinearGridWrapper grid)
        {
            // Rounding to 6 decimals makes grids that are practically equally distant compare as
            // equal, which keeps the first one found.
            return Math.Round(_piles
                    .Select(p => grid.GetNearestDistanceTo(p.ZeroPlaneLocationPoint))
                    .Min(),
                6);
        }
    }
}
