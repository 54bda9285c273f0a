using System;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Relations
{
    /// <summary>
    /// Базовый класс связей для геометрии
    /// </summary>
    public abstract class BaseGeomRelation : IGeometryRelation
    {
        /// <summary>
        /// GUID Геометрии, для которой используется связь
        /// </summary>
        private Guid m_GeometryGUID = Guid.Empty;

        /// <summary>
        /// Является ли связь существующей для какой-либо постоянной связи
        /// </summary>
        private readonly bool m_IsInternalCompositeRelation = false;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected BaseGeomRelation(Guid geomGUID, bool bIsInternalCompositeRelation)
        {
            // The GUID is set only here. Subclasses compare it with a geometry's GUID before
            // computing a point, and Clone builds a new relation rather than re-targeting this
            // one.
            m_GeometryGUID = geomGUID;
            // Clone receives this flag as a new argument instead of copying it.
            m_IsInternalCompositeRelation = bIsInternalCompositeRelation;
        }

        /// <summary>
        /// Copies this instance and return new non-binded relation object
        /// </summary>
        public abstract IGeometryRelation Clone(IGeometry newGeom, bool bIsInternalCompositeRelation);

        /// <summary>
        /// Публичный геттер м_GeometryGUID
        /// </summary>
        public Guid GeometryGuid => m_GeometryGUID;

        /// <summary>
        /// Публичный геттер м_IsInternalCompositeRelation
        /// </summary>
        public bool IsInternalCompositeRelation => m_IsInternalCompositeRelation;
    }
}
