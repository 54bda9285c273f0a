using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Enums;
using mprCopyElementsToOpenDocuments.Models;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Трансформация вставки элементов модели в целевой документ по выбранной точке привязки
    /// </summary>
    public static class InsertionTransformHelper
    {
        /// <summary>
        /// Трансформация из координат исходного документа в координаты целевого:
        /// <para>внутреннее начало - элементы встают туда, где они видны в основном документе (для связи - через
        /// трансформацию ее экземпляра, для основного документа - на то же место);</para>
        /// <para>точка базы проекта - точка базы исходного документа совмещается с точкой базы целевого;</para>
        /// <para>общие координаты - элементы встают на то же место в общих координатах.</para>
        /// </summary>
        /// <param name="originalDocument">Исходный документ</param>
        /// <param name="targetDocument">Целевой документ</param>
        /// <param name="insertionReference">Точка привязки</param>
        public static Transform GetInsertionTransform(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            InsertionReference insertionReference)
        {
            switch (insertionReference)
            {
                case InsertionReference.ProjectBasePoint:
                    var from = BasePoint.GetProjectBasePoint(originalDocument.Document).Position;
                    var to = BasePoint.GetProjectBasePoint(targetDocument.Document).Position;
                    return Transform.CreateTranslation(to - from);
                case InsertionReference.SharedCoordinates:
                    var toShared = originalDocument.Document.ActiveProjectLocation.GetTotalTransform();
                    var fromShared = targetDocument.Document.ActiveProjectLocation.GetTotalTransform().Inverse;
                    return fromShared.Multiply(toShared);
                default:
                    return originalDocument.LinkTransform;
            }
        }
    }
}
