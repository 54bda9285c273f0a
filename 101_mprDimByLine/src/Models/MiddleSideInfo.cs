/*
 * Groups one middle geometry object with a list of side objects of the same type and a side
 * distance.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprDimByLine.Models
{
    public class MiddleSideInfo<T> where T : GeometryObject
    {
        public MiddleSideInfo()
        {
            Side = new List<T>();
        }

        public T Middle { get; set; }
        public List<T> Side { get; }
        public double SideDistance { get; set; }
    }
}
