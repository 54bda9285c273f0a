using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using dorsaNix.Utils;

namespace dorsaNix.Models
{
    /// <summary>
    /// Curve with the indication of from link or from current document
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class BoundaryElementExt : IEquatable<BoundaryElementExt>
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public BoundaryElementExt(ElementId id, RevitLinkInstance revitLinkInstance, Curve curve)
        {
            Id = id;
            RevitLinkInstance = revitLinkInstance;
            Curve = curve;
            // Null when the element is in the current document; Element and GetProjectedGeometry
            // read from this document when IsFromLink is true.
            LinkDocument = revitLinkInstance?.GetLinkDocument();
            IsFromLink = revitLinkInstance != null;
        }

        public ElementId Id { get; }
        
        private Element _element;
        public Element Element
        {
            get
            {
                if (_element is not null)
                    return _element;
                // Resolved once and cached; a null result is not cached, so the lookup repeats on
                // each access.
                _element = IsFromLink
                    ? LinkDocument.GetElement(Id)
                    : RevitInterop.Document.GetElement(Id);
                return _element;
            }
        }

        public RevitLinkInstance RevitLinkInstance { get; }
        public Document LinkDocument { get; }
        public bool IsFromLink { get; }
        public Curve Curve { get; }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(BoundaryElementExt other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// Equality uses the element id and the link instance id only; Curve is ignored, so two
			// boundaries of the same element compare equal.
			return Equals(Id, other.Id) && Equals(RevitLinkInstance?.Id, other.RevitLinkInstance?.Id);
		}

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
		{
		    switch (obj)
		    {
		        case null:
		            return false;
		        case { } when ReferenceEquals(this, obj):
		            return true;
		    }

		    return obj.GetType() == GetType() && Equals((BoundaryElementExt)obj);
		}

        /// <summary>Serves as the default hash function.</summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Matches Equals: the link id is mixed in only when there is a link. For Id hash 5
                // and link hash 7, the result is (5 * 397) ^ 7 = 1978.
                return RevitLinkInstance is not null
                    ? (Id.GetHashCode() * 397) ^ RevitLinkInstance.Id.GetHashCode()
                    : Id.GetHashCode();
            }
        }

        private readonly Dictionary<Plane, List<Curve>> _projectedCurves =
            new Dictionary<Plane, List<Curve>>();
        
        public List<Curve> GetProjectedGeometry(Plane plane)
        {
            // Results are cached per plane, keyed by the Plane object reference, so an equal but
            // separate plane recomputes.
            if (_projectedCurves.TryGetValue(plane, out var curves))
                return curves;

            var geomElement = 
                (IsFromLink
                    ? LinkDocument.GetElement(Id)
                    : RevitInterop.Document.GetElement(Id)).get_Geometry(Constants.GetOptions(false, false));
            // Linked geometry is moved into host coordinates with the link's total transform;
            // local geometry gets the identity transform.
            geomElement = IsFromLink ? 
                geomElement.GetTransformed(RevitLinkInstance.GetTotalTransform()) : 
                geomElement.GetTransformed(Transform.Identity);

            var allGeomCurves = new List<Curve>();
            foreach (var geometryObject in geomElement)
            {
                if (geometryObject is Curve curve)
                {
                    allGeomCurves.Add(curve);
                    continue;
                }

                // Solids with zero volume are skipped, so only real solids contribute their edges.
                if (geometryObject is Solid solid && solid.Volume > 0)
                {
                    allGeomCurves.AddRange(solid.Edges.Cast<Edge>().Select(edge => edge.AsCurve()));
                }
            }

            curves = allGeomCurves.GetOnPlane(plane).ToList();
            _projectedCurves.Add(plane, curves);
            return curves;
        }
    }
}
