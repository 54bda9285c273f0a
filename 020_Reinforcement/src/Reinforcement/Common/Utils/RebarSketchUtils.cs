namespace Reinforcement.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using Models;
    using Models.ShapeHolders;
    using RenbeRia;
    using RenbeRia.Utils;

    /// <summary>
    /// Утилиты для создания данных армирования
    /// </summary>
    public static class RebarSketchUtils
    {
        /// <summary>
        /// Создает данные для стержней в АК на основе набора параллельных линий
        /// </summary>
        /// <param name="rebarLines">Набор линий предварительно рассчитанных. Этот список очищается после обработки</param>
        /// <param name="layoutDirection">Исходное направление линий. Необходим для определения порядка в наборе. Для трансверсального армирования - вектор оси элемента</param>
        /// <param name="host">Исходный элемент, для которого создается трансверсальное армирование</param>
        /// <param name="oneLinePerRebar">Признак того, что создавать отдельный набор данных для каждой линии</param>
        /// <returns>Список с данными для последующего создания стержней в АК</returns>
        public static List<RebarCreationData> CreateReinforcementDataFromParallelLines(
            List<Line> rebarLines,
            XYZ layoutDirection,
            Element host,
            bool oneLinePerRebar = false)
        {
            var rebarCreationDataList = new List<RebarCreationData>();

            // The caller's list is consumed: every pass removes the seed line and every line
            // matched to it, so the loop ends only when the list is empty.
            while (rebarLines.Any())
            {
                // Перебираем список линий
                // Выбираем линию, которая там первая
                var firstLine = rebarLines.First();

                // Выбранный набор линий
                rebarLines.Remove(firstLine);
                // The seed line always forms a group by itself, even when no other line matches
                // it.
                var selectedLines = new List<Line> { firstLine };

                // Линия с точками начала и конца, соответствующими началу и концу выбранной линии
                var rebarFullLine = Line.CreateBound(
                    firstLine.GetEndPoint(0) - (layoutDirection * 100000),
                    firstLine.GetEndPoint(0) + (layoutDirection * 100000));
                // Two lines of 100000 ft along layoutDirection through each end of the seed;
                // another line joins the group only if its ends fall on these, that is, it is the
                // seed shifted along layoutDirection.
                var rebarFullLine2 = Line.CreateBound(
                    firstLine.GetEndPoint(1) - (layoutDirection * 100000),
                    firstLine.GetEndPoint(1) + (layoutDirection * 100000));

                // Все равно идет добавление в один набор
                if (!oneLinePerRebar)
                {
                    // Перебираем все остальные линии
                    for (var i = rebarLines.Count - 1; i >= 0; i--)
                    {
                        // Первая точка совпадает
                        if (rebarFullLine.IsPointBelongs(rebarLines[i].GetEndPoint(0)) &&
                            rebarFullLine2.IsPointBelongs(rebarLines[i].GetEndPoint(1)))
                        {
                            selectedLines.Add(rebarLines[i]);

                            // Удаляем и переходим к следующей
                            rebarLines.RemoveAt(i);
                        }
                        else if (rebarFullLine.IsPointBelongs(rebarLines[i].GetEndPoint(1)) &&
                                 rebarFullLine2.IsPointBelongs(rebarLines[i].GetEndPoint(0)))
                        {
                            // A line matching with reversed ends is swapped so every line in the
                            // group runs the same way as the seed.
                            selectedLines.Add(rebarLines[i].GetSwapped());

                            // Удаляем и переходим к следующей
                            rebarLines.RemoveAt(i);
                        }
                    }
                }

                // Если для одного номера стержня несколько позиций - это нужно разделить
                // по позиции, оставляя один номер стержня
                if (selectedLines.Count > 1)
                {
                    // The far start of the guide line lies 100000 ft behind the seed, so distance
                    // from it orders the group along layoutDirection.
                    var basePoint = rebarFullLine.GetEndPoint(0);

                    // Сортируем, чтобы была правильная последовательность
                    selectedLines.Sort((l1, l2) =>
                        l1.GetEndPoint(0).DistanceTo(basePoint).CompareTo(l2.GetEndPoint(0).DistanceTo(basePoint)));
                    // Walk the sorted lines, counting runs of equal spacing; a run is emitted as
                    // one set of its first line, the bar count and the spacing.
                    var quantity = 0;
                    Line line = null;
                    double position = 0;
                    for (int i = 0; i < selectedLines.Count; i++)
                    {
                        if (i == 0)
                        {
                            line = selectedLines[i];
                            quantity++; 
                        }
                        else
                        {
                            // Задаем шаг
                            if (Math.Abs(position) < 0.01)
                            {
                                // The first gap after a run starts sets the run's spacing;
                                // positions 0, 0.5, 1.0, 1.6 ft give a set of 3 at 0.5 and then a
                                // single bar at 1.6.
                                position = selectedLines[i].GetEndPoint(0).DistanceTo(selectedLines[i - 1].GetEndPoint(0));
                                quantity++;
                            }
                            else
                            {
                                // Gaps must match the run spacing within 0.01 ft, the tolerance
                                // used throughout this file.
                                if (Math.Abs(position - selectedLines[i].GetEndPoint(0).DistanceTo(selectedLines[i - 1].GetEndPoint(0))) < 0.01)
                                {
                                    quantity++;
                                }
                                else
                                {
                                    // Если значение не совпадает, то отделение еденичной линии
                                    rebarCreationDataList.Add(new RebarCreationData(
                                    new List<Curve> { line }, layoutDirection, quantity, host, position));
                                    // The bar that broke the run starts a new run with count 1 and
                                    // no spacing yet.
                                    position = 0;
                                    quantity = 1;
                                    line = selectedLines[i];
                                }
                            }
                        }
                    }

                    // The last run is emitted after the loop, since only a change in spacing emits
                    // inside it.
                    rebarCreationDataList.Add(new RebarCreationData(
                                new List<Curve> { line }, layoutDirection, quantity, host, position));
                }
                else
                {
                    // если вариант с одним номером стержня
                    rebarCreationDataList.Add(new RebarCreationData(
                        new List<Curve> { selectedLines.First() }, layoutDirection, 1, host, 0));
                }
            }

            return rebarCreationDataList;
        }

        /// <summary>
        /// Создает данные для стержней в АК на основе списка плоских контуров. Контура должны быть параллельны друг другу
        /// </summary>
        /// <param name="shapeHolders">
        /// Предварительно подготовленный список с контурами. Гаранитрованно, что у них точки лежат на одной линии (т.е. все контуры нужно сдвигать на одно и 
        /// тоже расстояние по направлению layoutDirection, чтобы совпали SamePoint)
        /// </param>
        /// <param name="layoutDirection">Исходное направление вытягивания контура. Т.е. по сути направление армирования</param>
        /// <param name="host">Исходный элемент, к которому будет применятся армирование</param>
        /// <param name="setExtDataAction">Функция установки данных</param>
        /// <returns>Список с данными для последующего создания стержней в АК</returns>
        public static List<RebarCreationData> CreateReinforcementDataFromShapeLists(List<BaseShapeHolder> shapeHolders, XYZ layoutDirection, Element host, Action<RebarCreationData> setExtDataAction = null)
        {
            var rebarCreationDataList = new List<RebarCreationData>();

            XYZ sortPoint;
            // Sorting by distance to a point 10000 ft behind the first holder orders holders along
            // layoutDirection, as the points lie on one line in that direction.
            if (shapeHolders.Count > 1)
            {
                // Данные формы отличаются, то сортируем по ближайшей точке к первому одному элементу сдвинутого вектором layoutDirection, с допуском
                sortPoint = shapeHolders.First().SamePoint - (layoutDirection * 10000);
            }
            else if (shapeHolders.Count == 1)
            {
                // У нас данные формы одни, то отдаем без сортировки
                sortPoint = shapeHolders.First().SamePoint;
            }
            else
            {
                // An empty input gives an empty list.
                return rebarCreationDataList;
            }

            // Сортируем, чтобы правильно располагались над исходной вершиной ящика, т.к. контуры могут быть не совпадающие
            shapeHolders.Sort((h1, h2) => h1.SamePoint.DistanceTo(sortPoint).CompareTo(h2.SamePoint.DistanceTo(sortPoint)));

            // Проверяем геометрию (должна совпадать). Создаем вспомогательную плоскость, на которую все проецируем
            var helpPlane = Plane.CreateByNormalAndOrigin(layoutDirection, XYZ.Zero);
            List<Curve> previousCurves = new List<Curve>();
            int quantity = 0; // Количество стержней при создании позиции
            double position = 0; // Измерение при создании позиции
            bool isFirst = true;
            XYZ lastShapedPoint = null;

            // The loop mirrors GetSpecifiedShapeRebarSortedDataFromPoints: a holder joins the
            // current set when its spacing matches and its shape, projected on the plane normal to
            // layoutDirection, matches the previous one.
            for (var index = 0; index < shapeHolders.Count; index++)
            {
                var holder = shapeHolders[index];

                var samePoint = holder.SamePoint;
                var curves = holder.Shape;

                if (curves == null)
                {
                    // A holder without a shape is skipped, and does not count as the first holder.
                    continue;
                }

                // Если первый, то запоминаем
                if (isFirst)
                {
                    isFirst = false;
                    previousCurves = curves;
                    lastShapedPoint = samePoint;

                    // Задаем количество из 0 на 1
                    quantity++;

                    continue;
                }

                // The spacing is measured to the last holder before this one that had a shape.
                XYZ previousPoint = lastShapedPoint;
                lastShapedPoint = samePoint;

                // Задаем шаг
                if (position < 0.01)
                {
                    // Если "дельта" не задана, то задаем
                    if (IsDetailGeometryEqual(previousCurves, curves, helpPlane))
                    {
                        // The first equal neighbour fixes the set spacing; later holders must
                        // repeat it within 0.01 ft.
                        position = samePoint.DistanceTo(previousPoint);

                        // Увеличиваем количество стержней
                        quantity++;
                    }
                    else
                    {
                        // Если форма разная (например если один из параметров на одной из сторон испортил все уклонение)
                        // То создаем список с предыдущими значениями и создаем новый набор позиций
                        var rebarCreationData = new RebarCreationData(previousCurves, layoutDirection, quantity, host, position);
                        setExtDataAction?.Invoke(rebarCreationData);
                        rebarCreationDataList.Add(rebarCreationData);

                        position = 0;

                        // Обнуляем количество, т.к. это значение заносится в Revit
                        // Тут стоит не ноль, а один, чтобы не добавлять позже
                        quantity = 1;
                        previousCurves = curves;
                    }

                    continue;
                }

                var currentPosition = samePoint.DistanceTo(previousPoint);

                if (Math.Abs(currentPosition - position) < 0.01)
                {
                    // Позиция совпала. Надо проверить, что после скоса геометрия также совпадает
                    if (IsDetailGeometryEqual(previousCurves, curves, helpPlane))
                    {
                        // Увеличиваем количество стержней
                        quantity++;
                    }
                    else
                    {
                        // Если форма разная (например если один из параметров на одной из сторон испортил все уклонение)
                        // То создаем список с предыдущими значениями и создаем новый набор позиций

                        if (previousCurves != null)
                        {
                            var rebarCreationData = new RebarCreationData(previousCurves, layoutDirection, quantity, host, position);
                            setExtDataAction?.Invoke(rebarCreationData);
                            rebarCreationDataList.Add(rebarCreationData);
                        }

                        position = 0;

                        // Обнуляем количество, т.к. это значение заносится в Revit
                        // Тут стоит не ноль, а один, чтобы не добавлять позже
                        quantity = 1;

                        previousCurves = curves;
                    }

                    continue;
                }

                // Если позиция не совпала это значит, что что-то нарушилось, последовательность, форма (или этого нет)
                if (currentPosition < 0.01)
                {
                    // Coincident points with a different spacing are dropped as duplicates instead
                    // of starting a new set.
                    continue;
                }

                if (previousCurves != null)
                {
                    var rebarCreationData = new RebarCreationData(previousCurves, layoutDirection, quantity, host, position);
                    setExtDataAction?.Invoke(rebarCreationData);
                    rebarCreationDataList.Add(rebarCreationData);
                }

                position = 0;

                // Обнуляем количество, т.к. это значение заносится в Revit
                // Тут стоит не 0, а 1
                quantity = 1;

                // A spacing change closes the set and starts a new one from this holder's shape
                // with count 1.
                previousCurves = shapeHolders[index].Shape;
            }

            // The last open set is emitted after the loop; with no shaped holder at all this still
            // adds a set with count 0 and an empty curve list.
            if (previousCurves != null)
            {
                var rebarCreationData = new RebarCreationData(previousCurves, layoutDirection, quantity, host, position);
                setExtDataAction?.Invoke(rebarCreationData);
                rebarCreationDataList.Add(rebarCreationData);
            }

            return rebarCreationDataList;
        }

        /// <summary>
        /// Генерирует <see cref="RebarCreationData"/> на основе заданных точек для типового контура
        /// </summary>
        /// <param name="points">Набор точек для проверки. Должен отсортирован в правильном порядке для того, чтобы правильно разработать позиции!</param>
        /// <param name="layoutDirection">Направление для создания стержней</param>
        /// <param name="displacement">Смещение точек по направлению layoutDirection</param>
        /// <param name="host">Исходный элемент, для которого создается армирование</param>
        /// <param name="shapeCreateFunc">
        /// Функция создания контура на основе точки и индекса точки
        /// Функция принимает <see cref="XYZ"/> - смещенную точку
        /// Функция принимает <see cref="int"/> - индекс точки
        /// Функция возвращает <see cref="List{T}"/> Контур. Если null или пустой список, то точка пропускается
        /// </param>
        /// <returns>Набор <see cref="RebarCreationData"/> для последующего создания стержней</returns>
        public static List<RebarCreationData> GetSpecifiedShapeRebarSortedDataFromPoints(
            IReadOnlyList<XYZ> points,
            XYZ layoutDirection,
            double displacement,
            Element host,
            Func<XYZ, int, List<Curve>> shapeCreateFunc)
        {
            var rebarCreationDataList = new List<RebarCreationData>();
            XYZ lastShapedPoint = null;

            // Проверяем геометрию (должна совпадать). Создаем вспомогательную плоскость
            var helpPlane = Plane.CreateByNormalAndOrigin(layoutDirection, XYZ.Zero);
            List<Curve> previousCurves = new List<Curve>();
            int quantity = 0; // Количество стержней при создании позиции
            double position = 0; // Измерение при создании позиции

            for (var index = 0; index < points.Count; index++)
            {
                var pointOrigin = points[index];

                // Every point and its predecessor are shifted by the same displacement along
                // layoutDirection, so spacing compares the shifted positions.
                var samePoint = pointOrigin + (layoutDirection * displacement);
                var curves = shapeCreateFunc(samePoint, index);

                if (curves == null || curves.Count == 0)
                {
                    continue;
                }

                // Если первый, то запоминаем
                if (quantity == 0)
                {
                    previousCurves = curves;
                    lastShapedPoint = samePoint;

                    // Задаем количество из 0 на 1
                    quantity++;
                    continue;
                }

                var previousPoint = lastShapedPoint;
                lastShapedPoint = samePoint;

                // Задаем шаг
                if (position < 0.01)
                {
                    // Если "дельта" не задана, то задаем
                    if (IsDetailGeometryEqual(previousCurves, curves, helpPlane))
                    {
                        position = samePoint.DistanceTo(previousPoint);

                        // Увеличиваем количество стержней
                        quantity++;
                    }
                    else
                    {
                        // Если форма разная (например если один из параметров на одной из сторон испортил все уклонение)
                        // То создаем список с предыдущими значениями и создаем новый набор позиций
                        rebarCreationDataList.Add(new RebarCreationData(previousCurves, layoutDirection, quantity, host, position));

                        position = 0;

                        // Обнуляем количество, т.к. это значение заносится в Revit
                        // Тут стоит не ноль, а один, чтобы не добавлять позже
                        quantity = 1;
                        previousCurves = curves;
                    }

                    continue;
                }

                var currentPosition = samePoint.DistanceTo(previousPoint);

                if (Math.Abs(currentPosition - position) < 0.01)
                {
                    // Позиция совпала. Надо проверить, что после скоса геометрия также совпадает
                    if (IsDetailGeometryEqual(previousCurves, curves, helpPlane))
                    {
                        // Увеличиваем количество стержней
                        quantity++;
                    }
                    else
                    {
                        // Если форма разная (например если один из параметров на одной из сторон испортил все уклонение)
                        // То создаем список с предыдущими значениями и создаем новый набор позиций

                        if (previousCurves != null)
                            rebarCreationDataList.Add(new RebarCreationData(previousCurves, layoutDirection, quantity, host, position));

                        position = 0;

                        // Обнуляем количество, т.к. это значение заносится в Revit
                        // Тут стоит не ноль, а один, чтобы не добавлять позже
                        quantity = 1;

                        previousCurves = curves;
                    }

                    continue;
                }

                // Если позиция не совпала это значит, что что-то нарушилось, последовательность, форма (или этого нет)
                if (currentPosition < 0.01)
                {
                    continue;
                }

                if (previousCurves != null)
                    rebarCreationDataList.Add(new RebarCreationData(previousCurves, layoutDirection, quantity, host, position));

                position = 0;

                // Обнуляем количество, т.к. это значение заносится в Revit
                // Тут стоит не 0, а 1
                quantity = 1;

                // The shape function is called a second time for the point that starts a new set,
                // so it must give the same result for the same arguments.
                previousCurves = shapeCreateFunc(samePoint, index);
            }

            // The last open set is always emitted, with count 0 when no point produced a shape.
            if (previousCurves != null)
                rebarCreationDataList.Add(new RebarCreationData(previousCurves, layoutDirection, quantity, host, position));

            return rebarCreationDataList;
        }

        /// <summary>
        /// Признак того, что детали полностью совпадают по своему описанию в плейне
        /// </summary>
        /// <param name="curvesOfFirst">Контур</param>
        /// <param name="curvesOfSecond">Контур</param>
        /// <param name="helpPlane">Плоскость, в которую все значения проецируются и сравниваются полученные значения</param>
        public static bool IsDetailGeometryEqual(List<Curve> curvesOfFirst, List<Curve> curvesOfSecond, Plane helpPlane)
        {
            // Both contours are reduced to their curve end points projected onto helpPlane, so
            // shapes that differ only by an offset along the plane normal compare equal.
            if (curvesOfFirst == null || curvesOfSecond == null)
                return false;

            // Для перебора всех точек
            List<XYZ> projectedPointsOfFirst = new List<XYZ>();
            foreach (Curve curve in curvesOfFirst)
            {
                projectedPointsOfFirst.Add(helpPlane.ProjectOnto(curve.GetEndPoint(0)));
                projectedPointsOfFirst.Add(helpPlane.ProjectOnto(curve.GetEndPoint(1)));
            }

            var projectedPointsOfSecond = new List<XYZ>();
            foreach (Curve curve in curvesOfSecond)
            {
                projectedPointsOfSecond.Add(helpPlane.ProjectOnto(curve.GetEndPoint(0)));
                projectedPointsOfSecond.Add(helpPlane.ProjectOnto(curve.GetEndPoint(1)));
            }

            // Проверяем, что все точки совпадают
            var equalsCount = 0;
            foreach (XYZ firstPoint in projectedPointsOfFirst)
            {
                foreach (XYZ secondPoint in projectedPointsOfSecond)
                {
                    if (Math.Abs(firstPoint.DistanceTo(secondPoint)) < 0.01)
                    {
                        equalsCount++;
                        break;
                    }
                }
            }

            // Each point of the first contour needs some point of the second within 0.01 ft and
            // both contours must have as many points; several first points matching one second
            // point still give true.
            return projectedPointsOfFirst.Count == equalsCount && projectedPointsOfFirst.Count == projectedPointsOfSecond.Count;
        }

        /// <summary>
        /// Сокрашение стержней так, чтобы ни одна точка стержня не выходила за границу <see cref="Solid"/>
        /// </summary>
        /// <param name="checkedLine">Проверяемая линия</param>
        /// <param name="constPoint">Точка, до которой максимально нужно сокращать <paramref name="checkedLine"/></param>
        /// <param name="solid">Контур, за которые не должна выходить</param>
        /// <param name="coverInMm">Защитный слой</param>
        public static Line GetLineIntersectedWithSolid(Line checkedLine, XYZ constPoint, Solid solid, int coverInMm)
        {
            // Each inside segment is checked in turn; only one touching constPoint is trimmed,
            // keeping constPoint fixed and pulling the other end back by the cover.
            Line line = null;

            // "Режем"
            foreach (var curve in solid.IntersectWithCurve(checkedLine, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }))
            {
                if (!(curve is Line vCurve))
                {
                    continue;
                }

                // Если длина не изменилась, то возвращаем исходную линию
                if (Math.Abs(vCurve.Length - checkedLine.Length) < 0.01)
                    return checkedLine;

                // Если первая точка результирующей линии равна константной точке - принимаем ее длину больше чем ее (с запасом защитного слоя)
                if (Math.Abs(vCurve.GetEndPoint(0).DistanceTo(constPoint)) < 0.01)
                {
                    // The free end moves towards constPoint by the cover; 25 mm cover moves it by
                    // about 0.082 ft.
                    var endPoint = vCurve.GetEndPoint(1) + ((vCurve.GetEndPoint(0) - vCurve.GetEndPoint(1)).Normalize() * coverInMm.MmToFt());
                    line = GeometryUtils.TryCreateLine(constPoint, endPoint);
                    if (line != null)
                        return line;
                }
                else if (Math.Abs(vCurve.GetEndPoint(1).DistanceTo(constPoint)) < 0.01)
                {
                    var endPoint = vCurve.GetEndPoint(0) + ((vCurve.GetEndPoint(1) - vCurve.GetEndPoint(0)).Normalize() * coverInMm.MmToFt());
                    line = GeometryUtils.TryCreateLine(endPoint, constPoint);
                    if (line != null)
                        return line;
                }
            }

            // Если не удалось сократить, то возвращаем исходную линию
            return checkedLine;
        }

        /// <summary>
        /// Trims the line to the part inside the solid, and each end that was cut is pulled inward
        /// by the cover; an uncut end keeps its position.
        /// </summary>
        public static Line GetLineIntersectedWithSolid(Line checkedLine, Solid solid, int coverInMm)
        {
            try
            {
                List<XYZ> commonPoints = new List<XYZ>();
                foreach (var curve in solid.IntersectWithCurve(checkedLine, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }))
                {
                    commonPoints.Add(curve.GetEndPoint(0));
                    commonPoints.Add(curve.GetEndPoint(1));
                }

                if (commonPoints.Count > 1)
                {
                    // All inside segments are joined into one span between their two furthest end
                    // points, so gaps between segments are not kept.
                    Tuple<XYZ, XYZ> pointsForLine = commonPoints.GetFurthestPoints();
                    Line newLine = GeometryUtils.TryCreateLine(pointsForLine.Item1, pointsForLine.Item2);

                    // The span is turned to run the same way as checkedLine, so end 0 and end 1
                    // compare with the matching ends of the input.
                    if (Math.Abs(newLine.Direction.DotProduct(checkedLine.Direction) - 1) > 0.01)
                        newLine = newLine.GetSwapped();

                    // Если длина не изменилась, то возвращаем исходную линию
                    if (Math.Abs(newLine.Length - checkedLine.Length) < 0.01)
                        return checkedLine;


                    // An end that moved away from the input end was cut by the solid; only that
                    // end loses the cover.
                    if (newLine.GetEndPoint(1).DistanceTo(checkedLine.GetEndPoint(1)) > 0.01)
                    {
                        var endPoint = newLine.GetEndPoint(1) + ((newLine.GetEndPoint(0) - newLine.GetEndPoint(1)).Normalize() * coverInMm.MmToFt());
                        newLine = GeometryUtils.TryCreateLine(newLine.GetEndPoint(0), endPoint);
                    }

                    if (newLine != null && newLine.GetEndPoint(0).DistanceTo(checkedLine.GetEndPoint(0)) > 0.01)
                    {
                        var endPoint = newLine.GetEndPoint(0) + ((newLine.GetEndPoint(1) - newLine.GetEndPoint(0)).Normalize() * coverInMm.MmToFt());
                        newLine = GeometryUtils.TryCreateLine(endPoint, newLine.GetEndPoint(1));
                    }

                    // If a cover step left too short a line, TryCreateLine gives null and the
                    // input line is returned.
                    if (newLine != null)
                        return newLine;
                }

                return checkedLine;
            }
            catch (Exception exception)
            {
                // Не нашел другого способа проверить, что стержень сильно уринул - это такая ошибка
                // Вообще есть possible задать более строгие условия по углу и если угол далеко выходит - не добавлять
                // Но это если таких штрерни будет хватать
                if (exception.Message == "Error from cutGCurveWithGeometry")
                {
                    return checkedLine;
                }

                // Сюда теоретически не должны попасть, но на всякий случай
                throw;
            }
        }

        /// <summary>
        /// Выполняет проход по высоте с учетом утолщения у поверхностей
        /// </summary>
        /// <param name="firstBottomZ">Значение по оси Z для первого стержня (индикатор начала отсчета)</param>
        /// <param name="elementFullHeight">Полная высота элемента (в футах)</param>
        /// <param name="firstRebarOffset">Смещение от нуля для первого стержня (в футах)</param>
        /// <param name="lastRebarOffset">Смещение от верха для последнего стержня (в футах)</param>
        /// <param name="lastRebarOffsetIsSet">Признак того, что у последнего стержня задано смещение</param>
        /// <param name="mainStepInFt">Основной шаг стержней (в футах)</param>
        /// <param name="bottomThickening">Выполнять утолщение внизу</param>
        /// <param name="bottomThickeningHeight">Высота утолщения внизу (в футах)</param>
        /// <param name="bottomThickeningStepInFt">Шаг стержней в зоне утолщения внизу (в футах)</param>
        /// <param name="topThickening">Выполнять утолщение сверху</param>
        /// <param name="topThickeningHeight">Высота утолщения сверху (в футах)</param>
        /// <param name="topThickeningStepInFt">Шаг стержней в зоне утолщения сверху (в футах)</param>
        /// <param name="processZAction">Действие над полученным значением Z</param>
        public static void DivideByHeightWithThickening(
            double firstBottomZ,
            double elementFullHeight,
            double firstRebarOffset,
            double lastRebarOffset,
            bool lastRebarOffsetIsSet,
            double mainStepInFt,
            bool bottomThickening,
            double bottomThickeningHeight,
            double bottomThickeningStepInFt,
            bool topThickening,
            double topThickeningHeight,
            double topThickeningStepInFt,
            Action<double> processZAction)
        {
            // Создание снизу вверх
            var z = firstBottomZ + firstRebarOffset;
            // The first bar is always placed at firstBottomZ + firstRebarOffset, before any zone
            // check.
            processZAction(z);
            double currentDistanceFromOrigin = firstRebarOffset; // текущее смещение (начальное - это смещение firstRebarOffset)
            // Стержни снизу
            if (bottomThickening)
            {
                // The bottom zone is capped at the height of the last bar so bottom bars cannot
                // pass it.
                if (bottomThickeningHeight >= elementFullHeight - lastRebarOffset)
                    bottomThickeningHeight = elementFullHeight - lastRebarOffset;

                // Steps up while inside the bottom zone; the step past the zone is taken back
                // after the loop so main spacing continues from the last placed bar.
                while (currentDistanceFromOrigin <= bottomThickeningHeight)
                {
                    currentDistanceFromOrigin += bottomThickeningStepInFt;
                    if (currentDistanceFromOrigin <= bottomThickeningHeight)
                    {
                        z += bottomThickeningStepInFt;
                        processZAction(z);
                    }
                }

                currentDistanceFromOrigin -= bottomThickeningStepInFt;
            }

            // The top zone is capped in the same way, from the first bar offset downward.
            if (topThickeningHeight >= elementFullHeight - firstRebarOffset)
                topThickeningHeight = elementFullHeight - firstRebarOffset;

            // Верхняя граница, до которой нужно параметрически идти
            var maxHeight = elementFullHeight - lastRebarOffset;
            if (topThickening)
                maxHeight = elementFullHeight - topThickeningHeight;

            // With maxHeight not above one main step, no bars are placed at the main spacing.
            if (maxHeight > mainStepInFt)
            {
                // Само создание
                while (currentDistanceFromOrigin <= maxHeight)
                {
                    // Сначала равняем, а потом следим, что выше нельзя, но создание при этом не нужно пропускать
                    currentDistanceFromOrigin += mainStepInFt;
                    if (currentDistanceFromOrigin <= maxHeight)
                    {
                        z += mainStepInFt;
                        processZAction(z);
                    }
                }

                currentDistanceFromOrigin -= mainStepInFt;
            }

            // Стержни сверху
            if (topThickening)
            {
                // Сверху вниз
                currentDistanceFromOrigin = lastRebarOffset;
                // Top bars are built downward from the last bar height; the step is added first
                // because the loop subtracts it before use.
                var zTop = firstBottomZ + elementFullHeight - lastRebarOffset + topThickeningStepInFt;
                var zListBuilder = new List<double>();
                while (currentDistanceFromOrigin <= topThickeningHeight)
                {
                    currentDistanceFromOrigin += topThickeningStepInFt;
                    zTop -= topThickeningStepInFt;

                    // Исключаем варианты, когда стержень выходит за пределы
                    if (zTop > z)
                        zListBuilder.Add(zTop);
                }

                // Если из-за округления они совпали, то среднее нужно оставить между ними
                // Для этого суммируем
                if (zListBuilder.Count > 0)
                {
                    var lastValue = zListBuilder.Last();
                    // If the gap to the last lower bar is under one top step, every top bar except
                    // the highest is raised by that gap.
                    if (lastValue - z < topThickeningStepInFt)
                    {
                        var up = lastValue - z;

                        for (int i = 1; i < zListBuilder.Count; i++)
                        {
                            zListBuilder[i] += up;
                        }
                    }
                }

                // Так проходим снизу вверх
                zListBuilder.Reverse();
                foreach (var start in zListBuilder)
                {
                    processZAction(start);
                }
            }
            else
            {
                if (lastRebarOffsetIsSet)
                {
                    var topLevelZ = firstBottomZ + elementFullHeight - lastRebarOffset;
                    // The last bar is added at the set offset only if it is over 0.01 ft above the
                    // last placed bar.
                    if (topLevelZ - z > 0.01)
                    {
                        z = topLevelZ;
                        currentDistanceFromOrigin = elementFullHeight - lastRebarOffset;
                        processZAction(z);
                    }
                }
                else
                {
                    // With no last offset set, one extra bar goes a full main step above the last
                    // one, only if it stays over 0.01 ft below the top of the element.
                    if (elementFullHeight - currentDistanceFromOrigin - mainStepInFt > 0.01)
                    {
                        z += mainStepInFt;
                        currentDistanceFromOrigin += mainStepInFt;
                        processZAction(z);
                    }
                }
            }
        }
    }
}
