using System.Linq;
using Autodesk.Revit.DB;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Поиск коннекторов MEP-элементов (кривых и экземпляров семейств) по точке
    /// </summary>
    public static class ConnectorExtensions
    {
        /// <summary>
        /// Ближайший к точке коннектор элемента или null, если коннекторов нет
        /// </summary>
        /// <param name="element">MEP-кривая или экземпляр семейства</param>
        /// <param name="point">Точка</param>
        public static Connector GetNearestConnector(this Element element, XYZ point) =>
            GetConnectorManager(element)?.Connectors.OfType<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();

        /// <summary>
        /// Ближайший к точке свободный коннектор элемента или null, если свободных нет
        /// </summary>
        /// <param name="element">MEP-кривая или экземпляр семейства</param>
        /// <param name="point">Точка</param>
        public static Connector GetNearestUnusedConnector(this Element element, XYZ point) =>
            GetConnectorManager(element)?.UnusedConnectors.OfType<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();

        /// <summary>
        /// Менеджер коннекторов MEP-кривой или экземпляра семейства, null у других элементов
        /// </summary>
        /// <param name="element">Элемент</param>
        internal static ConnectorManager GetConnectorManager(this Element element) => element switch
        {
            MEPCurve mepCurve => mepCurve.ConnectorManager,
            FamilyInstance familyInstance => familyInstance.MEPModel?.ConnectorManager,
            _ => null
        };
    }
}
