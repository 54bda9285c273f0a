using System.Linq;
using Autodesk.Revit.DB;

namespace mprMEPAlign.Models
{
    /// <summary>
    /// Обёртка MEP семейства (соединительной детали, арматуры, оборудования): работа идет по его коннектору,
    /// ближайшему к точке указания
    /// </summary>
    public class MepFamilyWrapper : IMepElement
    {
        private readonly Connector _connector;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="MepFamilyWrapper"/>
        /// </summary>
        /// <param name="familyInstance">Экземпляр MEP семейства</param>
        /// <param name="pickedPoint">Точка, в которой указан элемент</param>
        public MepFamilyWrapper(FamilyInstance familyInstance, XYZ pickedPoint)
        {
            Element = familyInstance;
            var connectors = familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>();
            _connector = pickedPoint == null
                ? connectors.First()
                : connectors.OrderBy(c => c.Origin.DistanceTo(pickedPoint)).First();
        }

        /// <inheritdoc />
        public Element Element { get; }

        /// <summary>
        /// Семейство не считается вертикальным: выравнивание вертикальных и горизонтальных пар идет только
        /// для линейных элементов
        /// </summary>
        public bool IsVertical => false;

        /// <inheritdoc />
        public XYZ Direction => _connector.CoordinateSystem.BasisZ;

        /// <inheritdoc />
        public Connector GetConnector() => _connector;

        /// <inheritdoc />
        public XYZ GetMidPoint() => (Element.Location as LocationPoint)?.Point ?? _connector.Origin;
    }
}
