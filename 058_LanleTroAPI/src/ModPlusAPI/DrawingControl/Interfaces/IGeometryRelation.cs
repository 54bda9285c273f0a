using System;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Связь точки с другой геометрией: по ней геометрия, от которой зависит точка, возвращает
    /// точку на себе
    /// </summary>
    public interface IGeometryRelation
    {
        /// <summary>
        /// GUID геометрии, к которой привязана точка
        /// </summary>
        Guid GeometryGuid { get; }

        /// <summary>
        /// Связь внутри составной геометрии (не удаляется при очистке связей ручки)
        /// </summary>
        bool IsInternalCompositeRelation { get; }

        /// <summary>
        /// Копия связи, привязанная к другой геометрии того же вида
        /// </summary>
        /// <param name="newGeom">Геометрия, к которой привязывается копия</param>
        /// <param name="bIsInternalCompositeRelation">Признак связи внутри составной геометрии</param>
        /// <returns>Новая связь или null, если геометрия другого вида</returns>
        IGeometryRelation Clone(IGeometry newGeom, bool bIsInternalCompositeRelation);
    }
}
