using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Обертка для цилиндрической грани
    /// </summary>
    public class CylindricalFaceWrapper : BaseFaceWrapper
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="CylindricalFaceWrapper"/> .
        /// </summary>
        /// <param name="cylindricalFace">Цилиндрическая грань</param>
        public CylindricalFaceWrapper(CylindricalFace cylindricalFace)
            : base(cylindricalFace)
        {
            CylindricalFace = cylindricalFace;
        }

        /// <summary>
        /// Цилиндрическая грань
        /// </summary>
        public CylindricalFace CylindricalFace { get; }
    }
}
