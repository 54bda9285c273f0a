using Autodesk.Revit.DB;

namespace dorsaNix.Models
{
    public class EntranceDoor
    {
        public EntranceDoor(
            OpeningWrapper openingWrapper, 
            XYZ outDirection)
        {
            OpeningWrapper = openingWrapper;
            OutDirection = outDirection;
            // Z is set to zero so the distance is measured in plan, ignoring the elevation of the
            // door.
            ZeroPlaneLocationPoint = new XYZ(openingWrapper.LocationPoint.X, openingWrapper.LocationPoint.Y, 0);
        }

        /// <summary> Данные об отверстии </summary>
        public OpeningWrapper OpeningWrapper { get; }

        /// <summary> Направление (наружу) </summary>
        public XYZ OutDirection { get; }

        /// <summary> Точка на нулевом уровне </summary>
        public XYZ ZeroPlaneLocationPoint { get; }

        /// <summary> Находит расстояние до другого отверстия </summary>
        public double DistanceTo(EntranceDoor otherDoor)
        {
            // Both doors are projected to Z = 0, so doors at (0,0,3) and (3,4,0) are 5 apart.
            return ZeroPlaneLocationPoint.DistanceTo(otherDoor.ZeroPlaneLocationPoint);
        }
    }
}
