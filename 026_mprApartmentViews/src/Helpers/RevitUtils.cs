/*
 * Collapses boundary segments into wrappers by merging pairs that belong to the same wall and
 * touch at an end point. After each merge the scan restarts from the first wrapper, so the loop
 * ends only when a full pass merges nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using mprApartmentViews.Models;

namespace mprApartmentViews.Helpers
{
    /// <summary>
    /// Provides useful functions for working with Revit.
    /// </summary>
    public static class RevitUtils
    {
        /// <summary>
        /// Returns wrappers of the specified segments, merging segments of the same wall
        /// that share an end point.
        /// </summary>
        public static List<BoundarySegmentWrapper> GetJoinSegments(List<BoundarySegment> segments)
        {
            var joinSegments = segments.Select(s => new BoundarySegmentWrapper(s)).ToList();
            bool merged;
            do
            {
                merged = false;
                for (var i = 0; i < joinSegments.Count; i++)
                {
                    var current = joinSegments[i];

                    // For a linked boundary the wall test looks inside the link document; an
                    // unloaded link yields a null document, so the segment is skipped.
                    if (current.BoundaryElement is RevitLinkInstance rli)
                    {
                        var linkDoc = rli.GetLinkDocument();
                        var linkedElement = linkDoc?.GetElement(current.LinkElementId);
                        if (linkedElement is not Wall)
                            continue;
                    }
                    else
                    {
                        if (current.BoundaryElementType != Enums.BoundaryElementType.Wall)
                            continue;
                    }

                    for (var j = i + 1; j < joinSegments.Count; j++)
                    {
                        var other = joinSegments[j];

                        var currentId = current.LinkElementId != ElementId.InvalidElementId
                            ? current.LinkElementId
                            : current.BoundaryElementId;
                        var otherId = other.LinkElementId != ElementId.InvalidElementId
                            ? other.LinkElementId
                            : other.BoundaryElementId;

                        // A different element ends the inner search, so only the segments right
                        // after current are tried; for the first wrapper the search goes on,
                        // letting it reach a matching segment at the end of the list.
                        if (currentId != otherId)
                        {
                            if (i == 0)
                                continue;

                            break;
                        }

                        if (!current.Curve.HasSameEndPoint(other.Curve, 1e-09))
                            continue;

                        // Matching ids alone are not enough: the same linked id could come from
                        // another link instance, so the boundary element ids must match too.
                        if (current.BoundaryElementId != other.BoundaryElementId)
                            continue;

                        try
                        {
                            // Merging changes current's curve, so the pass breaks out and
                            // restarts, letting the grown segment meet neighbours it did not touch
                            // before.
                            current.MergeWith(other);
                            joinSegments.RemoveAt(j);
                            merged = true;
                        }
                        catch (Exception exception)
                        {
                            throw new Exception("Error when merging segments: " + exception.Message);
                        }

                        break;
                    }

                    if (merged)
                        break;
                }
            } while (merged);

            return joinSegments;
        }
    }
}
