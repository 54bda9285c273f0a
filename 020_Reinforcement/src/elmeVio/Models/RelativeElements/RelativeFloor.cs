using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace elmeVio.Models.RelativeElements
{
    /// <inheritdoc />
    public class RelativeFloor : BaseRelativeElement
    {
        private XYZ _spanDirection;
        private XYZ _perpendicularSpanDirection;
        private readonly Transform _transform;

        /// <inheritdoc />
        public RelativeFloor(Floor floor, RevitLinkInstance revitLinkInstance = null)
            : base(floor, revitLinkInstance)
        {
            Floor = floor;
            _transform = revitLinkInstance?.GetTotalTransform() ?? Transform.Identity;
            GetFaces();
            GetDataFromParameters();
            IsFoundationPlate = floor.Category.Is(BuiltInCategory.OST_StructuralFoundation);
            // The angle is in radians, as Revit reports it; directions derive from it lazily.
            SpanDirectionAngle = floor.SpanDirectionAngle;
        }

        public Floor Floor { get; }

        /// <summary>
        /// Угол относительно мировой оси X
        /// </summary>
        public double SpanDirectionAngle { get; }

        /// <summary>
        /// Вид направления вдоль основания
        /// </summary>
        public XYZ LongitudinalDirection
        {
            get
            {
                if (_spanDirection == null)
                {
                    Transform rotation =
                        Transform.CreateRotationAtPoint(XYZ.BasisZ, SpanDirectionAngle, XYZ.Zero);
                    // Rotating the X axis by the span angle around Z at the origin; e.g. π/2 gives
                    // (0,1,0) in the floor's model, then turned with the link into host coordinates.
                    _spanDirection = _transform.OfVector(rotation.OfPoint(new XYZ(1, 0, 0))).Normalize();
                }

                return _spanDirection;
            }
        }

        /// <summary>
        /// Вид направления поперёк основания
        /// </summary>
        public XYZ TransverseDirection =>
            _perpendicularSpanDirection ?? (_perpendicularSpanDirection =
                LongitudinalDirection.CrossProduct(XYZ.BasisZ).Normalize());

        /// <summary>
        /// Толщина из параметра Structural Thickness
        /// </summary>
        public double Thickness { get; private set; }

        /// <summary>
        /// Верхняя плоская грань
        /// </summary>
        public PlanarFace TopFace { get; private set; }

        /// <summary>
        /// Нижняя плоская грань
        /// </summary>
        public PlanarFace BottomFace { get; private set; }

        /// <summary>
        /// Элемент является плитой фундамента
        /// </summary>
        public bool IsFoundationPlate { get; }

        /// <summary>
        /// Верхняя Plane
        /// </summary>
        public Plane GetTopPlane()
        {
            // Throws when TopFace is null, i.e. when no planar top face was found. The face is in the
            // floor's own model, so the plane is moved with the link into host coordinates.
            return Plane.CreateByNormalAndOrigin(_transform.OfVector(TopFace.FaceNormal), _transform.OfPoint(TopFace.Origin));
        }

        private void GetDataFromParameters()
        {
            var paramThickness = Floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
            // Stored in millimetres, unlike faces and solids which stay in feet; NaN when the
            // parameter is absent.
            Thickness = paramThickness?.AsDouble().FtToMm() ?? double.NaN;
        }

        private void GetFaces()
        {
            // Only the first top or bottom face is used, and faces are read from the floor itself,
            // in the coordinates of its own (linked) model; GetTopPlane moves the top one into
            // host coordinates. Non-planar faces leave the property null.
            Reference reference = HostObjectUtils.GetTopFaces(Floor).FirstOrDefault();

            if (reference != null)
            {
                if (Floor.GetGeometryObjectFromReference(reference) is PlanarFace topFace)
                {
                    TopFace = topFace;
                }
            }

            Reference reference2 = HostObjectUtils.GetBottomFaces(Floor).FirstOrDefault();

            if (reference2 != null)
            {
                if (Floor.GetGeometryObjectFromReference(reference2) is PlanarFace bottomFace)
                {
                    BottomFace = bottomFace;
                }
            }
        }
    }
}
