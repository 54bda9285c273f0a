/*
 * Returns a curve element's geometry curve, either as it is or moved by a transform given at
 * construction. With a transform, each GetCurve call creates a new transformed curve.
 */
namespace renreRa.Models
{
    using Autodesk.Revit.DB;

    public class RoomSeparatorWrapper
    {
        private readonly CurveElement _curveElement;
        private readonly Transform? _transform;

        public RoomSeparatorWrapper(CurveElement curveElement)
        {
            _curveElement = curveElement;
        }

        public RoomSeparatorWrapper(CurveElement curveElement, Transform transform)
        {
            _curveElement = curveElement;
            _transform = transform;
        }

        public Curve GetCurve()
        {
            if (_transform == null)
            {
                return _curveElement.GeometryCurve;
            }

            return _curveElement.GeometryCurve.CreateTransformed(_transform);
        }
    }
}
