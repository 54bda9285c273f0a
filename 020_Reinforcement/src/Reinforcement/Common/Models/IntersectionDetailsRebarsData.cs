/*
 * Holds two lists of rebar creation data, one per detail, set once in the constructor and exposed
 * read-only.
 */
using System.Collections.Generic;

namespace Reinforcement.Common.Models;

public class IntersectionDetailsRebarsData
{
    /// <summary>
    /// The list references are kept as given, and nothing here checks them for null.
    /// </summary>
    public IntersectionDetailsRebarsData(List<RebarCreationData> firstDetailRebarData, List<RebarCreationData> secondDetailRebarData)
    {
        FirstDetailRebarData = firstDetailRebarData;
        SecondDetailRebarData = secondDetailRebarData;
    }

    public List<RebarCreationData> FirstDetailRebarData { get; }

    public List<RebarCreationData> SecondDetailRebarData { get; }
}
