/*
 * Chooses the wrapper class for a Revit element by its runtime type, and the first matching case
 * wins. Unsupported types throw ArgumentException naming the type. The link instance, null by
 * default, is passed to the wrapper unchanged.
 */
using RenbeRia.Utils;
using System;

namespace lanvaZo.Wrappers
{
    /// <summary>
    /// Фабрика обвёрток
    /// </summary>
    public static class WrapperFactory
    {
        /// <summary>
        /// Создание обвёртки
        /// </summary>
        /// <param name="element"></param>
        /// <param name="linkInstance"></param>
        /// <returns></returns>
        public static Wrapper CreateWrapper(Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.RevitLinkInstance linkInstance = null)
        {
            switch (element)
            {
                case Autodesk.Revit.DB.SpatialElement spatialElement:
                    return new RoomWrapper(spatialElement, linkInstance);
                case Autodesk.Revit.DB.Wall wall:
                    return new WallWrapper(wall, linkInstance);
                case Autodesk.Revit.DB.Floor floor:
                    return new FloorWrapper(floor, linkInstance);
                // A family instance outside both column categories matches no case and reaches the
                // exception.
                case Autodesk.Revit.DB.FamilyInstance fi when fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Columns)
                                                           || fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns):
                    return new ColumnWrapper(fi, linkInstance);
            }

            throw new ArgumentException($"Unsupported element type: {element.GetType()}");
        }
    }
}
