using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprMEPAlign.Models
{
    /// <summary>
    /// Обёртка линейного MEP элемента (воздуховода, трубы, лотка, короба)
    /// </summary>
    public class MepCurveElWrapper : IMepElement
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="MepCurveElWrapper"/>
        /// </summary>
        /// <param name="element">Линейный MEP элемент</param>
        public MepCurveElWrapper(Element element)
        {
            Element = element;
        }

        /// <inheritdoc />
        public Element Element { get; }

        /// <summary>
        /// Id элемента
        /// </summary>
        public ElementId Id => Element.Id;

        /// <summary>
        /// Ось элемента
        /// </summary>
        public Line Line => (Line)((LocationCurve)Element.Location).Curve;

        /// <inheritdoc />
        public XYZ Direction => (Line.GetEndPoint(1) - Line.GetEndPoint(0)).Normalize();

        /// <inheritdoc />
        public bool IsVertical => Direction.IsParallelTo(XYZ.BasisZ);

        /// <summary>
        /// Коннектор в начале оси
        /// </summary>
        public Connector ConnectorFirst => GetEndConnector(Line.GetEndPoint(0));

        /// <summary>
        /// Коннектор в конце оси
        /// </summary>
        public Connector ConnectorSecond => GetEndConnector(Line.GetEndPoint(1));

        /// <summary>
        /// Элемент повернут на ребро: ширина сечения (ось X коннектора) стоит ближе к вертикали, чем высота
        /// </summary>
        public bool OnEdge
        {
            get
            {
                var coordinateSystem = ConnectorFirst.CoordinateSystem;
                return System.Math.Abs(coordinateSystem.BasisX.Z) > System.Math.Abs(coordinateSystem.BasisY.Z);
            }
        }

        /// <inheritdoc />
        public Connector GetConnector() => ConnectorFirst;

        /// <inheritdoc />
        public XYZ GetMidPoint() => (Line.GetEndPoint(0) + Line.GetEndPoint(1)) / 2;

        /// <summary>
        /// Сделать элемент вертикальным: конец, к которому что-то присоединено (иначе - начало), остается на месте,
        /// другой конец встает над ним (или под ним) на своей высоте. Горизонтальный элемент не меняется
        /// </summary>
        public void SetVerticalPosition()
        {
            var keepFirst = ConnectorFirst.IsConnected || !ConnectorSecond.IsConnected;
            var fixedPoint = Line.GetEndPoint(keepFirst ? 0 : 1);
            var movedPoint = Line.GetEndPoint(keepFirst ? 1 : 0);
            if (System.Math.Abs(movedPoint.Z - fixedPoint.Z) < 1e-6)
                return;
            var newPoint = new XYZ(fixedPoint.X, fixedPoint.Y, movedPoint.Z);
            ((LocationCurve)Element.Location).Curve = keepFirst
                ? Line.CreateBound(fixedPoint, newPoint)
                : Line.CreateBound(newPoint, fixedPoint);
        }

        private Connector GetEndConnector(XYZ point)
        {
            return ((MEPCurve)Element).ConnectorManager.Connectors
                .OfType<Connector>()
                .Where(c => c.ConnectorType == ConnectorType.End)
                .OrderBy(c => c.Origin.DistanceTo(point))
                .First();
        }
    }
}
