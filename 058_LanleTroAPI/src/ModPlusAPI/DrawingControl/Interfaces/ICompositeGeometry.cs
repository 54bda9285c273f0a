using System.Collections.Generic;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Составная геометрия (группа геометрий)
    /// </summary>
    public interface ICompositeGeometry : IGeometry
    {
        /// <summary>
        /// Составляющие геометрии
        /// </summary>
        List<IGeometry> Children { get; }
    }
}
