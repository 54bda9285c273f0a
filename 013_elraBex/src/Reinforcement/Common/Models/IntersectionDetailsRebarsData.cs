/*
 * Holds the rebar creation data for the two details meeting at a connection, one list each, stored
 * exactly as given to the constructor.
 */
using System.Collections.Generic;

namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Данные арматуры деталей для соединения
    /// </summary>
    public class IntersectionDetailsRebarsData
    {
        public IntersectionDetailsRebarsData(
            List<RebarCreationData> firstDetailRebarData, 
            List<RebarCreationData> secondDetailRebarData)
        {
            FirstDetailRebarData = firstDetailRebarData;
            SecondDetailRebarData = secondDetailRebarData;
        }
        public List<RebarCreationData> FirstDetailRebarData { get; }
        public List<RebarCreationData> SecondDetailRebarData { get; }
    }
}
