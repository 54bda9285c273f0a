using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace elveRa.Services
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Merging of dimensions that lie on one line: dimensions of one view and type whose dimension lines are
    /// collinear become one dimension through all their references
    /// </summary>
    public class MergeDimService
    {
        /// <summary>
        /// Merges the dimensions in a transaction and returns the ids of the dimensions left: the merged ones and
        /// those that had nothing to merge with (or could not be merged)
        /// </summary>
        /// <param name="dimensions">Dimensions</param>
        /// <param name="doc">Document</param>
        public IEnumerable<ElementId> MergeExecute(List<Dimension> dimensions, Document doc)
        {
            var result = dimensions.Where(d => !(d.Curve is Line)).Select(d => d.Id).ToList();
            var groups = new List<List<Dimension>>();
            foreach (var dimension in dimensions.Where(d => d.Curve is Line))
            {
                var group = groups.FirstOrDefault(g =>
                    g[0].OwnerViewId == dimension.OwnerViewId &&
                    g[0].GetTypeId() == dimension.GetTypeId() &&
                    AreCollinear((Line)g[0].Curve, (Line)dimension.Curve));
                if (group == null)
                    groups.Add(new List<Dimension> { dimension });
                else
                    group.Add(dimension);
            }

            using (var t = new Transaction(doc, "Merge dimensions"))
            {
                t.Start();
                foreach (var group in groups)
                {
                    if (group.Count == 1)
                    {
                        result.Add(group[0].Id);
                        continue;
                    }

                    var references = new ReferenceArray();
                    var added = new HashSet<string>();
                    foreach (var dimension in group)
                    {
                        foreach (Reference reference in dimension.References)
                        {
                            if (added.Add(reference.ConvertToStableRepresentation(doc)))
                                references.Append(reference);
                        }
                    }

                    var merged = doc.Create.NewDimension(
                        (View)doc.GetElement(group[0].OwnerViewId),
                        (Line)group[0].Curve,
                        references,
                        doc.GetElement(group[0].GetTypeId()) as DimensionType);
                    if (merged == null)
                    {
                        result.AddRange(group.Select(d => d.Id));
                        continue;
                    }

                    doc.Delete(group.Select(d => d.Id).ToList());
                    result.Add(merged.Id);
                }

                t.Commit();
            }

            return result;
        }

        private static bool AreCollinear(Line first, Line second)
        {
            var direction = first.Direction;
            if (!direction.CrossProduct(second.Direction).IsZeroLength())
                return false;
            var toSecond = second.Origin - first.Origin;
            return toSecond.IsZeroLength() || toSecond.CrossProduct(direction).IsZeroLength();
        }
    }
}
