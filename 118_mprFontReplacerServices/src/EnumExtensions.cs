/*
 * Translates the plugin's own font alignment and background enums into Revit API values. Each
 * horizontal and vertical alignment has two targets, an alignment-style enum and a text-alignment
 * enum, so callers choose the method that matches the Revit type they need. Any value other than
 * the listed members throws ArgumentOutOfRangeException instead of falling back to a default.
 */
using System;
using Autodesk.Revit.DB;
using mprFontReplacer.Enum;

namespace mprFontReplacer.Services
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Maps Left, Center and Right by name onto HorizontalAlignmentStyle; for example, Center
        /// yields HorizontalAlignmentStyle.Center.
        /// </summary>
        public static HorizontalAlignmentStyle ConvertAlignmentStyle(this FontHorizontalAlignment alignmentStyle)
        {
            return alignmentStyle switch
            {
                FontHorizontalAlignment.Left => HorizontalAlignmentStyle.Left,
                FontHorizontalAlignment.Center => HorizontalAlignmentStyle.Center,
                FontHorizontalAlignment.Right => HorizontalAlignmentStyle.Right,
                _ => throw new ArgumentOutOfRangeException(nameof(alignmentStyle), alignmentStyle, null)
            };
        }

        /// <summary>
        /// Uses the same mapping as ConvertAlignmentStyle but returns HorizontalTextAlignment. The
        /// method name differs because C# cannot overload on return type alone.
        /// </summary>
        public static HorizontalTextAlignment ConvertTextAlignment(this FontHorizontalAlignment alignmentStyle)
        {
            return alignmentStyle switch
            {
                FontHorizontalAlignment.Left => HorizontalTextAlignment.Left,
                FontHorizontalAlignment.Center => HorizontalTextAlignment.Center,
                FontHorizontalAlignment.Right => HorizontalTextAlignment.Right,
                _ => throw new ArgumentOutOfRangeException(nameof(alignmentStyle), alignmentStyle, null)
            };
        }

        /// <summary>
        /// The vertical counterpart maps Top, Middle and Bottom by name, and overloads the
        /// horizontal method through its extended type.
        /// </summary>
        public static VerticalAlignmentStyle ConvertAlignmentStyle(this FontVerticalAlignment alignmentStyle)
        {
            return alignmentStyle switch
            {
                FontVerticalAlignment.Top => VerticalAlignmentStyle.Top,
                FontVerticalAlignment.Middle => VerticalAlignmentStyle.Middle,
                FontVerticalAlignment.Bottom => VerticalAlignmentStyle.Bottom,
                _ => throw new ArgumentOutOfRangeException(nameof(alignmentStyle), alignmentStyle, null)
            };
        }

        public static VerticalTextAlignment ConvertTextAlignment(this FontVerticalAlignment alignmentStyle)
        {
            return alignmentStyle switch
            {
                FontVerticalAlignment.Top => VerticalTextAlignment.Top,
                FontVerticalAlignment.Middle => VerticalTextAlignment.Middle,
                FontVerticalAlignment.Bottom => VerticalTextAlignment.Bottom,
                _ => throw new ArgumentOutOfRangeException(nameof(alignmentStyle), alignmentStyle, null)
            };
        }

        /// <summary>
        /// Returns an int rather than an enum, taken from GetHashCode of the matching
        /// TextElementBackground member, for callers that need the background as a plain integer.
        /// </summary>
        public static int Convert(this FontBackground textElementBackground)
        {
            return textElementBackground switch
            {
                FontBackground.Opaque => TextElementBackground.TBGR_OPAQUE.GetHashCode(),
                FontBackground.Transparent => TextElementBackground.TBGR_TRANSPARENT.GetHashCode(),
                _ => throw new ArgumentOutOfRangeException(nameof(textElementBackground), textElementBackground, null)
            };
        }
    }
}
