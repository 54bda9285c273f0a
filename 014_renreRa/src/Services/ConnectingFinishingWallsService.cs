namespace renreRa.Services
{
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using Models;

    /// <summary>
    /// Соединение отделочных стен соседних сегментов границы помещения (при создании соединения отключаются)
    /// </summary>
    public class ConnectingFinishingWallsService
    {
        private readonly Document _doc;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectingFinishingWallsService"/> class.
        /// </summary>
        /// <param name="doc">Документ</param>
        public ConnectingFinishingWallsService(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Разрешает соединение стен предыдущего и текущего сегментов на их сходящихся концах
        /// </summary>
        /// <param name="previous">Предыдущий сегмент границы</param>
        /// <param name="current">Текущий сегмент границы</param>
        /// <param name="wallJoinsType">Тип соединения</param>
        public void ConnectWalls(BoundarySegmentWrapper previous, BoundarySegmentWrapper current, WallJoinsType wallJoinsType)
        {
            if (wallJoinsType == WallJoinsType.None || ReferenceEquals(previous, current))
                return;

            foreach (var wall in previous.CreateWalls.Select(w => w.WallWrapper.Wall).Where(w => w.IsValidObject && Equals(w.Document, _doc)))
            {
                foreach (var nextWall in current.CreateWalls.Select(w => w.WallWrapper.Wall).Where(w => w.IsValidObject && w.Id != wall.Id))
                {
                    if (!(wall.Location is LocationCurve curve) || !(nextWall.Location is LocationCurve nextCurve))
                        continue;
                    var tolerance = wall.Width + nextWall.Width;
                    for (var end = 0; end < 2; end++)
                    {
                        for (var nextEnd = 0; nextEnd < 2; nextEnd++)
                        {
                            var point = curve.Curve.GetEndPoint(end);
                            var nextPoint = nextCurve.Curve.GetEndPoint(nextEnd);
                            if (new XYZ(point.X, point.Y, 0).DistanceTo(new XYZ(nextPoint.X, nextPoint.Y, 0)) > tolerance)
                                continue;
                            WallUtils.AllowWallJoinAtEnd(wall, end);
                            WallUtils.AllowWallJoinAtEnd(nextWall, nextEnd);
                        }
                    }
                }
            }
        }
    }
}
