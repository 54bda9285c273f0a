using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprMEPAlign.Models;

namespace mprMEPAlign.Services
{
    /// <summary>
    /// Ведение нескольких параллельных трасс к указанным точкам: концы трасс выравниваются по линии,
    /// перпендикулярной трассам, затем от них строятся новые участки с отводами, повернутые к точке; указание
    /// точки позади концов отменяет последний поворот. Всё строится в плоскости активного вида
    /// </summary>
    internal class MultiAlignMepCurvecesService : BaseMepAlignService
    {
        private const double Tolerance = 1e-6;

        private readonly Stack<Turn> _turns = new Stack<Turn>();
        private MepCurveElWrapper _supportCurve;
        private (List<MepCurveElWrapper> Wrappers, MepCurveElWrapper SupportCurve, Turn[] Turns) _beforeStep;

        /// <summary>
        /// Все элементы параллельны плоскости разреза
        /// </summary>
        public bool IsAllCurvesParallelToSection(List<MepCurveElWrapper> mepCurves)
        {
            return mepCurves.All(m => Math.Abs(m.Direction.DotProduct(ViewDirection)) < 1e-3);
        }

        /// <summary>
        /// Концы трасс уже выровнены и точка лежит в стороне от оси опорной трассы: от концов строятся новые
        /// участки. Иначе (концы не выровнены или точка на продолжении трасс) концы выравниваются по точке
        /// </summary>
        public bool IsAlignEnds(List<MepCurveElWrapper> mepCurves, XYZ point)
        {
            var reference = _supportCurve != null && mepCurves.Contains(_supportCurve) ? _supportCurve : mepCurves[0];
            var (end, direction) = GetFreeEnd(reference, point);
            if (mepCurves.Any(m => Math.Abs((GetFreeEnd(m, point).End - end).DotProduct(direction)) > 1e-3))
                return false;
            var toPoint = ToViewPlane(point - end);
            return (toPoint - (toPoint.DotProduct(direction) * direction)).GetLength() > 1e-3;
        }

        /// <summary>
        /// Точка позади концов трасс отменяет последний поворот: его участки и отводы удаляются, трассы
        /// возвращаются к прежним концам. Возвращает прежние трассы и опорную трассу или null, если отменять
        /// нечего
        /// </summary>
        public (List<MepCurveElWrapper>, MepCurveElWrapper) CheckAngleAndCheckCancellation(List<MepCurveElWrapper> mepCurves, XYZ point)
        {
            _beforeStep = (mepCurves, _supportCurve ?? mepCurves.FirstOrDefault(), _turns.ToArray());
            if (_turns.Count == 0)
                return (null, null);
            var (end, direction) = GetFreeEnd(_turns.Peek().NewSupportCurve, point);
            if (ToViewPlane(point - end).DotProduct(direction) >= 0)
                return (null, null);

            var turn = _turns.Pop();
            Document.Delete(turn.CreatedIds);
            for (var i = 0; i < turn.MepCurves.Count; i++)
                SetFreeEnd(turn.MepCurves[i], turn.FreeEnds[i]);
            _supportCurve = turn.SupportCurve;
            return (turn.MepCurves, turn.SupportCurve);
        }

        /// <summary>
        /// Поворот трасс к точке: каждая трасса обрезается (или продлевается) до угла поворота, от угла строится
        /// копия трассы новым участком до линии через точку, перпендикулярной новому направлению, участки
        /// соединяются отводом. Опорная трасса поворачивает в своем конце и идет на точку (с ограничением углов -
        /// на ближайший разрешенный угол), остальные - параллельно ей на прежних расстояниях
        /// </summary>
        /// <param name="mepCurves">Трассы с выровненными концами</param>
        /// <param name="supportCurve">Опорная трасса; заменяется ее новым участком</param>
        /// <param name="point">Точка</param>
        /// <param name="userAngles">Разрешенные углы поворота в градусах или null</param>
        /// <returns>Новые участки трасс в том же порядке</returns>
        public List<MepCurveElWrapper> CreateMepCurves(
            List<MepCurveElWrapper> mepCurves, ref MepCurveElWrapper supportCurve, XYZ point, List<double> userAngles)
        {
            var normal = ViewDirection.Normalize();
            var (supportEnd, supportDirection) = GetFreeEnd(supportCurve, point);
            var direction = ToViewPlane(supportDirection).Normalize();
            var side = normal.CrossProduct(direction);
            var toPoint = ToViewPlane(point - supportEnd);
            var angle = Math.Atan2(toPoint.DotProduct(side), toPoint.DotProduct(direction));
            if (userAngles != null && userAngles.Count > 0)
            {
                var allowed = userAngles.Select(a => a * Math.PI / 180)
                    .OrderBy(a => Math.Abs(a - Math.Abs(angle))).First();
                angle = Math.Sign(angle) * allowed;
            }

            if (Math.Abs(angle) < 1e-3 || Math.Abs(angle) > (Math.PI / 2) + 1e-3)
                throw new InvalidOperationException("The runs can't turn back or go straight at a turn");
            var newDirection = (direction * Math.Cos(angle)) + (side * Math.Sin(angle));

            var turn = new Turn { MepCurves = mepCurves, SupportCurve = supportCurve };
            var newMepCurves = new List<MepCurveElWrapper>();
            MepCurveElWrapper newSupportCurve = null;
            foreach (var mepCurve in mepCurves)
            {
                var (end, _) = GetFreeEnd(mepCurve, point);
                turn.FreeEnds.Add(end);

                // the corners of parallel runs lie on the bisector of the turn through the support's corner
                var offset = (end - supportEnd).DotProduct(side);
                var corner = end - (offset * Math.Tan(angle / 2) * direction);
                var length = (point - corner).DotProduct(newDirection);
                if (length < 1e-3)
                    throw new InvalidOperationException("The point is too close to the turn");
                var freeConnector = SetFreeEnd(mepCurve, corner);

                var newId = ElementTransformUtils.CopyElement(Document, mepCurve.Id, XYZ.Zero).First();
                var newElement = Document.GetElement(newId);
                ((LocationCurve)newElement.Location).Curve = Line.CreateBound(corner, corner + (length * newDirection));
                var newMepCurve = new MepCurveElWrapper(newElement);
                var elbow = Document.Create.NewElbowFitting(freeConnector, newMepCurve.ConnectorFirst);
                turn.CreatedIds.Add(newId);
                if (elbow != null)
                    turn.CreatedIds.Add(elbow.Id);

                newMepCurves.Add(newMepCurve);
                if (mepCurve == supportCurve)
                    newSupportCurve = newMepCurve;
            }

            turn.NewSupportCurve = newSupportCurve;
            _turns.Push(turn);
            supportCurve = _supportCurve = newSupportCurve;
            return newMepCurves;
        }

        /// <summary>
        /// Выравнивание концов трасс по линии через точку, перпендикулярной трассам: каждая трасса обрезается
        /// или продлевается по своей оси
        /// </summary>
        public void EndAlign(List<MepCurveElWrapper> mepCurves, XYZ point)
        {
            foreach (var mepCurve in mepCurves)
            {
                var (end, direction) = GetFreeEnd(mepCurve, point);
                SetFreeEnd(mepCurve, end + ((point - end).DotProduct(direction) * direction));
            }
        }

        /// <summary>
        /// Трассы и опорная трасса до шага, изменения которого откатились: отмененный шагом поворот
        /// возвращается в историю, сделанный шагом - убирается из нее
        /// </summary>
        public (List<MepCurveElWrapper>, MepCurveElWrapper) GetOldMepCurveWrappers()
        {
            _turns.Clear();
            foreach (var turn in _beforeStep.Turns.Reverse())
                _turns.Push(turn);
            _supportCurve = _beforeStep.SupportCurve;
            return (_beforeStep.Wrappers, _beforeStep.SupportCurve);
        }

        /// <summary>
        /// Свободный конец трассы (из двух свободных - ближайший к точке) и направление трассы к нему
        /// </summary>
        private static (XYZ End, XYZ Direction) GetFreeEnd(MepCurveElWrapper mepCurve, XYZ point)
        {
            var first = mepCurve.ConnectorFirst;
            var second = mepCurve.ConnectorSecond;
            var isFirstFree = !first.IsConnected &&
                              (second.IsConnected || first.Origin.DistanceTo(point) < second.Origin.DistanceTo(point));
            return isFirstFree
                ? (first.Origin, (first.Origin - second.Origin).Normalize())
                : (second.Origin, (second.Origin - first.Origin).Normalize());
        }

        /// <summary>
        /// Перенести свободный конец трассы в точку на ее оси; возвращает коннектор этого конца
        /// </summary>
        private static Connector SetFreeEnd(MepCurveElWrapper mepCurve, XYZ point)
        {
            var line = mepCurve.Line;
            var (end, direction) = GetFreeEnd(mepCurve, point);
            var isFirst = end.IsAlmostEqualTo(line.GetEndPoint(0));
            var fixedEnd = line.GetEndPoint(isFirst ? 1 : 0);
            if ((point - fixedEnd).DotProduct(direction) < 1e-3)
                throw new InvalidOperationException("The run is too short to reach the point");
            ((LocationCurve)mepCurve.Element.Location).Curve = isFirst
                ? Line.CreateBound(point, fixedEnd)
                : Line.CreateBound(fixedEnd, point);
            return isFirst ? mepCurve.ConnectorFirst : mepCurve.ConnectorSecond;
        }

        private XYZ ToViewPlane(XYZ vector)
        {
            var normal = ViewDirection.Normalize();
            var projected = vector - (vector.DotProduct(normal) * normal);
            return projected.GetLength() < Tolerance ? XYZ.Zero : projected;
        }

        /// <summary>
        /// Поворот трасс: трассы до него с их свободными концами, созданные участки и отводы
        /// </summary>
        private class Turn
        {
            public List<MepCurveElWrapper> MepCurves { get; set; }

            public MepCurveElWrapper SupportCurve { get; set; }

            public MepCurveElWrapper NewSupportCurve { get; set; }

            public List<XYZ> FreeEnds { get; } = new List<XYZ>();

            public List<ElementId> CreatedIds { get; } = new List<ElementId>();
        }
    }
}
