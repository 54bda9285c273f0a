using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using zenneTec.Models;
using RenbeRia.Utils;

namespace zenneTec.Utils
{
    /// <summary>
    /// Утилиты для подбора Revit-коннекторов и проверки совместимости сечений
    /// </summary>
    public static class ConnectorUtils
    {
        /// <summary>
        /// Возвращает текущий Revit-коннектор соседа по ссылке конца из снимка
        /// </summary>
        public static Connector GetNeighbourConnector(this CurveEndSnapshot snapshot, Document document)
        {
            // Without a recorded neighbour there is nothing to look up, so null here means "no
            // neighbour" rather than a failure.
            if (!snapshot.HasNeighbour)
                return null;

            var element = document.GetElement(snapshot.NeighbourId);
            // The neighbour may have been deleted or replaced since the snapshot was taken; a
            // missing or invalid element yields null instead of throwing.
            if (element is not { IsValidObject: true })
                return null;

            // The connector is matched by its recorded origin, not by id, so it stays findable as
            // long as the neighbour's connector has not moved.
            return element switch
            {
                MEPCurve curve => curve.GetNearestConnector(snapshot.NeighbourConnectorOrigin),
                FamilyInstance fittingOrAccessory => fittingOrAccessory.GetNearestConnector(snapshot.NeighbourConnectorOrigin),
                _ => null
            };
        }

        /// <summary>
        /// Проверяет, что коннекторы имеют одинаковый тип формы и одинаковые размеры сечения
        /// </summary>
        public static bool IsSameSize(this Connector first, Connector second)
        {
            // Different profile shapes are never the same size, even if their size lists happen to
            // have equal length.
            if (first == null || second == null || first.Shape != second.Shape)
                return false;

            // Both lists come from the same shape, so Zip pairs radius with radius or width with
            // width and height with height; no element is dropped.
            return first.GetSizeValues().Zip(second.GetSizeValues(), (a, b) => Math.Abs(a - b) < Tolerance.Size)
                .All(isEqual => isEqual);
        }

        /// <summary>
        /// Возвращает значения параметров сечения коннектора: радиус или ширину и высоту
        /// </summary>
        public static IEnumerable<double> GetSizeValues(this Connector connector)
        {
            // Round profiles compare by radius alone; every other shape compares by width and
            // height.
            return connector.Shape == ConnectorProfileType.Round
                ? new[] { connector.Radius }
                : new[] { connector.Width, connector.Height };
        }

        /// <summary>
        /// Возвращает значения сечения коннектора в порядке значений другого коннектора: радиус, или ширину и
        /// высоту, повернутые к осям другого коннектора
        /// </summary>
        public static double[] GetSizeValuesAlignedTo(this Connector connector, Connector other)
        {
            if (connector.Shape == ConnectorProfileType.Round)
                return new[] { connector.Radius };

            // Width runs along the X axis of a connector: when the X axes cross, the other's width is this height.
            var sameX = Math.Abs(connector.CoordinateSystem.BasisX.DotProduct(other.CoordinateSystem.BasisX)) > 0.5;
            return sameX ? new[] { connector.Width, connector.Height } : new[] { connector.Height, connector.Width };
        }

        /// <summary>
        /// Проверяет, что наборы значений сечения совпадают с допуском
        /// </summary>
        public static bool AreSizesEqual(double[] first, double[] second)
        {
            return first.Length == second.Length && first.Zip(second, (a, b) => Math.Abs(a - b) < Tolerance.Size).All(isEqual => isEqual);
        }

        /// <summary>
        /// Возвращает первый присоединенный end-коннектор другого элемента
        /// </summary>
        public static Connector GetRefConnector(this Connector connector)
        {
            if (connector is not { IsValidObject: true })
                return null;

            // Refs owned by the same element are skipped, and only end connectors count, so the
            // result is the neighbour across the joint or null.
            return connector.AllRefs
                .OfType<Connector>()
                .FirstOrDefault(c => c.Owner.Id != connector.Owner.Id
                    && (c.ConnectorType & ConnectorType.End) == ConnectorType.End);
        }

        /// <summary>
        /// Возвращает все присоединенные коннекторы других элементов
        /// </summary>
        public static IEnumerable<Connector> GetAllRefConnectors(this Connector connector)
        {
            if (connector is not { IsValidObject: true })
                return Array.Empty<Connector>();

            // Unlike GetRefConnector, this keeps every connector type, curve connectors included.
            return connector.AllRefs
                .OfType<Connector>()
                .Where(c => c.Owner.Id != connector.Owner.Id);
        }

        /// <summary>
        /// Безопасно разрывает соединение коннекторов, если оно существует
        /// </summary>
        public static void SafeDisconnect(this Connector first, Connector second)
        {
            if (first is not { IsValidObject: true }
                || second is not { IsValidObject: true })
                return;

            // Disconnecting connectors that are not joined is skipped, so the call is a no-op for
            // already separated pairs.
            if (!first.IsConnectedTo(second))
                return;

            try
            {
                // Any API failure is swallowed; callers get no signal whether the link was
                // actually removed.
                first.DisconnectFrom(second);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Безопасно соединяет коннекторы, если оба свободны и между ними еще нет соединения
        /// </summary>
        public static bool SafeConnect(this Connector first, Connector second)
        {
            if (first is not { IsValidObject: true }
                || second is not { IsValidObject: true })
                return false;

            // An existing link between these two counts as success, so repeated calls are
            // idempotent.
            if (first.IsConnectedTo(second))
                return true;

            // A connector already joined to something else is never re-linked, so existing
            // connections are not stolen.
            if (first.IsConnected || second.IsConnected)
                return false;

            try
            {
                first.ConnectTo(second);
                return true;
            }
            catch
            {
                // Any API failure is reported as false rather than thrown.
                return false;
            }
        }
    }
}
