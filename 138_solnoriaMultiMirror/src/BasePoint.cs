/*
 * Lists the mirror axis orientations and the bounding-box points a mirror line can pass through.
 */
namespace solnoriaMultiMirror
{
    public enum MirrorOrientation { Vertical, Horizontal }
    public enum BasePoint { Center, BottomLeft, TopLeft, TopRight, BottomRight, BottomMiddle, TopMiddle, LeftMiddle, RightMiddle, CenterOrBlockInsertion }
}
