using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace zenneTec.Utils
{
    /// <summary>
    /// Утилиты для классификации MEP-кривых и безопасной работы с типами API
    /// </summary>
    public static class MepDomainUtils
    {
        /// <summary>
        /// Проверяет, что элемент является поддерживаемой MEP-кривой
        /// </summary>
        public static bool IsSupportedMepCurve(this Element element)
        {
            // Flexible ducts and pipes and insulation or lining elements are excluded even though
            // they derive from MEPCurve.
            return element is MEPCurve curve
                && curve is not FlexDuct
                && curve is not FlexPipe
                && curve is not InsulationLiningBase;
        }

        /// <summary>
        /// Проверяет, поддерживается ли MEP-кривая методом разрыва
        /// </summary>
        public static bool CanBreakCurve(this MEPCurve mepCurve)
        {
            return mepCurve is Duct or Pipe;
        }

        /// <summary>
        /// Разрывает MEP-кривую в точке и возвращает id новой кривой
        /// </summary>
        public static ElementId BreakCurve(this MEPCurve mepCurve, Document document, XYZ breakPoint)
        {
            // Only ducts and pipes have a break call; any other curve gets InvalidElementId, so
            // callers should check CanBreakCurve first.
            return mepCurve switch
            {
                Duct => Autodesk.Revit.DB.Mechanical.MechanicalUtils.BreakCurve(document, mepCurve.Id, breakPoint),
                Pipe => Autodesk.Revit.DB.Plumbing.PlumbingUtils.BreakCurve(document, mepCurve.Id, breakPoint),
                _ => ElementId.InvalidElementId
            };
        }
    }
}
