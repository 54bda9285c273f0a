using System;
using Autodesk.Revit.DB;

namespace mprApartmentViews.Models
{
    /// <summary>
    /// Wall wrapper
    /// </summary>
    public class WallWrapper
    {
        /// <summary>
        /// Initializes a new instance of <see cref="WallWrapper"/>
        /// </summary>
        /// <param name="wall">Element</param>
        public WallWrapper(Wall wall)
        {
            Wall = wall ?? throw new ArgumentNullException(nameof(wall));
            Transform = Transform.Identity;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="WallWrapper"/>
        /// </summary>
        /// <param name="wall">Element</param>
        /// <param name="sourceRevitLinkInstance">Source revit link instance</param>
        public WallWrapper(Wall wall, RevitLinkInstance sourceRevitLinkInstance)
        {
            Wall = wall ?? throw new ArgumentNullException(nameof(wall));
            // A null link instance falls back to the identity transform, the same as the
            // host-model constructor.
            Transform = sourceRevitLinkInstance?.GetTotalTransform() ?? Transform.Identity;
        }

        /// <summary>
        /// Element
        /// </summary>
        public Wall Wall { get; }

        /// <summary>
        /// Element position transformation matrix
        /// </summary>
        public Transform Transform { get; }

        /// <summary>
        /// A key that uniquely identifies the wall between the main and linked models
        /// </summary>
        public string UniqueKey => $"{Wall.Document.Title}:{Wall.Id}";

        /// <summary>
        /// Wall width
        /// </summary>
        public double Width => Wall.Width;

        /// <summary>
        /// Location curve
        /// </summary>
        public Curve LocationCurve
        {
            get
            {
                // Walls without a location curve, or with a null curve, give null.
                if (!(Wall.Location is LocationCurve locationCurve) || locationCurve.Curve == null)
                    return null;

                // Linked walls are returned in host coordinates.
                return Transform.IsIdentity ? locationCurve.Curve : locationCurve.Curve.CreateTransformed(Transform);
            }
        }

        public VerticalExtent? GetVerticalExtent()
        {
            // The bounding box is taken without a view, in model coordinates, and moved by the
            // same transform as the curve.
            return VerticalExtent.FromBoundingBox(Wall.get_BoundingBox(null), Transform);
        }
    }
}
