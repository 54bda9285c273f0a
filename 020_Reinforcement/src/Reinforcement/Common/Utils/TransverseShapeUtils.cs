/*
 * Maps a transverse shape image name, together with a hook type, to a RebarNamedShape through an
 * ordered chain of checks. Horizontal and vertical variants of a shape give the same result. Only
 * the C-shaped and S-shaped pairs also look at the hook type.
 */
namespace Reinforcement.Common.Utils
{
    using System;
    using Enums;
    using Models.TransverseShapes;

    /// <summary>
    /// Being an extension method, ToNamedShape can be called directly on a TransverseShapeImageName
    /// value.
    /// </summary>
    public static class TransverseShapeUtils
    {
        /// <summary>
        /// Получение <see cref="RebarNamedShape"/> из <see cref="TransverseShapeImageName"/>
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static RebarNamedShape ToNamedShape(this TransverseShapeImageName imageName, TransverseShapeHookType hookType)
        {
            if (imageName == TransverseShapeImageName.Circle_Girth)
                return RebarNamedShape.Circle;

            if (imageName == TransverseShapeImageName.Circle_Spiral)
                return RebarNamedShape.Spiral;

            if (imageName == TransverseShapeImageName.Horizontal_Two_Straight ||
                imageName == TransverseShapeImageName.Vertical_Two_Straight)
                return RebarNamedShape.Straight;

            // RevitHook chooses the RevitHook variant; any other hook type falls through to the
            // SketchHook variant.
            if (imageName == TransverseShapeImageName.Horizontal_Two_Cshaped ||
                     imageName == TransverseShapeImageName.Vertical_Two_Cshaped)
            {
                if (hookType == TransverseShapeHookType.RevitHook)
                    return RebarNamedShape.CShapedWithRevitHook;

                return RebarNamedShape.CShapedWithSketchHook;
            }

            // Same hook rule as the C-shaped pair: only RevitHook gives the RevitHook variant.
            if (imageName == TransverseShapeImageName.Horizontal_Two_Sshaped ||
                imageName == TransverseShapeImageName.Vertical_Two_Sshaped)
            {
                if (hookType == TransverseShapeHookType.RevitHook)
                    return RebarNamedShape.SShapedWithRevitHook;

                return RebarNamedShape.SShapedWithSketchHook;
            }

            if (imageName == TransverseShapeImageName.Horizontal_Three ||
                imageName == TransverseShapeImageName.Vertical_Three)
                return RebarNamedShape.Triangular;

            if (imageName == TransverseShapeImageName.Horizontal_Girth ||
                imageName == TransverseShapeImageName.Vertical_Girth)
                return RebarNamedShape.Girth;

            // Only the horizontal 45° girth is checked here; it returns Rhombus rather than Girth.
            if (imageName == TransverseShapeImageName.Horizontal_Girth45)
                return RebarNamedShape.Rhombus;

            // Any image name not matched above ends here, so a new enum value needs its own branch
            // before this line.
            throw new ArgumentOutOfRangeException();
        }
    }
}
