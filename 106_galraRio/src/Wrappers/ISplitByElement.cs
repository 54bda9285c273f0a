using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    /// <summary>
    /// Элемент, по которому выполняется разрезание: горизонтальная плоскость на высоте Z
    /// </summary>
    public interface ISplitByElement
    {
        /// <summary>Идентификатор элемента (InvalidElementId для расчетной высоты)</summary>
        ElementId Id { get; }

        /// <summary>Плоскость разреза</summary>
        Plane Plane { get; }

        /// <summary>Высота разреза</summary>
        double Z { get; }
    }
}
