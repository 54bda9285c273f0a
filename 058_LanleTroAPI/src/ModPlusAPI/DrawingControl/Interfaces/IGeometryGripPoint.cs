using System;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Ручка геометрии: владелец и индекс ручки в нем
    /// </summary>
    public interface IGeometryGripPoint
    {
        /// <summary>
        /// GUID геометрии, которой принадлежит ручка
        /// </summary>
        Guid GeometryGuid { get; }

        /// <summary>
        /// Индекс ручки (он же ключ в зависимостях геометрии)
        /// </summary>
        int GripIndex { get; }
    }
}
