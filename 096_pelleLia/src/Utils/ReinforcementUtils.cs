using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using pelleLia.Models;
using Reinforcement.Common.Models;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;

namespace pelleLia.Utils
{
    /// <summary>
    /// Вспомогательные методы для реализации функций по армированию плит
    /// </summary>
    public static class ReinforcementUtils
    {
        /// <summary>
        /// Выполняет получение данных для создания стержней
        /// </summary>
        /// <param name="boundaryRebarIntersections">Данные пересечения сторон внешнего контура плиты со стержнями</param>
        /// <param name="iterationIncrement">Шаг проходки по <paramref name="boundaryRebarIntersections"/></param>
        /// <param name="layoutDirection">Направление раскладки стержней</param>
        /// <param name="displacement">Смещение арматуры</param>
        /// <param name="hostObject">Основа, в которой создается арматура</param>
        /// <param name="shapeCreateFunc">Функция создания контура стержня</param>
        /// <returns>Коллекция данных для создания стержней</returns>
        public static List<RebarCreationData> GetSpecifiedShapeRebarSortedDataFromPoints(
            IReadOnlyList<BoundaryRebarIntersection> boundaryRebarIntersections,
            int iterationIncrement,
            XYZ layoutDirection,
            double displacement,
            HostObject hostObject,
            Func<XYZ, int, List<Curve>> shapeCreateFunc)
        {
            var returnValue = new List<RebarCreationData>();
            // The plane is normal to the layout direction, so shapes are compared in their own
            // section regardless of their position along the layout.
            var plane = Plane.CreateByNormalAndOrigin(layoutDirection, XYZ.Zero);

            // Временный текущий контур арматурного стержня
            List<Curve> currentCurve = null;

            // Количество стрежней
            int count = 0;

            // Расстояние между базовыми точками соседних стержней
            double interval = 0;
            
            // Ранее вычисленная базовая точка
            XYZ previousBasePoint = null;
            for (int i = 0; i < boundaryRebarIntersections.Count; i += iterationIncrement)
            {
                var boundaryToRebar = boundaryRebarIntersections[i];
                // The last intersection is shifted back and every other one forward, keeping the
                // end bars inside by the displacement.
                var thisEntrancePoint = i == boundaryRebarIntersections.Count - 1 
                    ? boundaryToRebar.BasePointForUShapedRebarOnSlabEnds - layoutDirection * displacement
                    : boundaryToRebar.BasePointForUShapedRebarOnSlabEnds + layoutDirection * displacement;
                var tempCurve = shapeCreateFunc.Invoke(thisEntrancePoint, i);
                // Null shapes are skipped, but previousBasePoint is not advanced for them.
                if (tempCurve is null)
                    continue;

                // Grouping starts at the first point that has a shape.
                if (count == 0)
                {
                    currentCurve = tempCurve;
                    previousBasePoint = thisEntrancePoint;
                    count++;
                    continue;
                }

                // Zero interval means the group has one bar; the second matching bar sets the
                // spacing, e.g. base points 0.5 ft apart give interval 0.5.
                if (Math.Abs(interval) < 0.01)
                {
                    // интервал еще не существует
                    if (RebarSketchUtils.IsDetailGeometryEqual(currentCurve, tempCurve, plane))
                    {
                        interval = thisEntrancePoint.DistanceTo(previousBasePoint);
                        count++;
                    }
                    else
                    {
                        returnValue.Add(new RebarCreationData(currentCurve, layoutDirection, count, hostObject, interval));
                        interval = 0;
                        count = 1;
                        
                        currentCurve = tempCurve;
                    }
                }
                else
                {
                    // A bar joins the group only when both its spacing (within 0.01 ft) and its
                    // shape match; otherwise the group is closed and a new one starts with this
                    // bar.
                    if (Math.Abs(thisEntrancePoint.DistanceTo(previousBasePoint) - interval) < 0.01)
                    {
                        // Тот же интервал. Выполнить последующие проверки
                        if (RebarSketchUtils.IsDetailGeometryEqual(currentCurve, tempCurve, plane))
                        {
                            count++;
                        }
                        else
                        {
                            if (currentCurve != null)
                                returnValue.Add(new RebarCreationData(currentCurve, layoutDirection, count, hostObject, interval));
                            
                            interval = 0;
                            count = 1;
                            
                            currentCurve = tempCurve;
                        }
                    }
                    else
                    {
                        // Разные Интервалы
                        if (currentCurve != null)
                            returnValue.Add(new RebarCreationData(currentCurve, layoutDirection, count, hostObject, interval));
                        interval = 0;
                        count = 1;
                        currentCurve = shapeCreateFunc.Invoke(thisEntrancePoint, i);
                    }
                }

                previousBasePoint = thisEntrancePoint;
            }

            // The last group is flushed after the loop.
            if (currentCurve != null)
                returnValue.Add(new RebarCreationData(currentCurve, layoutDirection, count, hostObject, interval));

            return returnValue;
        }

        /// <summary>
        /// Выполняет получение радиуса гиба для обычного металла
        /// </summary>
        /// <param name="rebarBarType">Тип арматурного стержня</param>
        /// <returns>Результат выполнения операции</returns>
        public static double GetRadiusForUShapedRebarInFt(RebarBarType rebarBarType)
        {
            double normativeBendRadiusFt = Reinforcement.Common.Services.RebarBendRuleService.Instance
                .GetNormativeBendRadiusInMm(rebarBarType).MmToFt();
            
            // The larger of the type's standard bend radius and the normative radius is used; e.g.
            // a normative 40 mm against a bend diameter of 100 mm gives 50 mm.
            return rebarBarType.StandardBendDiameter > 2 * normativeBendRadiusFt 
                     ? rebarBarType.StandardBendDiameter / 2 
                     : normativeBendRadiusFt;
        }
    }
}
