// The suite's CAD library: helpers of the editor and the user coordinate system.
#if NANOCAD
namespace ModPlus_nanoCAD
#else
namespace ModPlus.Helpers
#endif
{
#if NANOCAD
    using HostMgd.ApplicationServices;
    using HostMgd.EditorInput;
    using Teigha.Geometry;
#else
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
#endif

    /// <summary>
    /// Helpers of the active document's editor
    /// </summary>
#if NANOCAD
    public static class NanocadHelpers
#else
    public static class AutocadHelpers
#endif
    {
        /// <summary>
        /// True when the editor runs no command and waits for one (so a command may be started or the drawing changed)
        /// </summary>
        /// <param name="editor">The editor of a document</param>
        public static bool IsEditorIsQuiescent(Editor editor) => editor != null && editor.IsQuiescent;

        /// <summary>
        /// A point given in the current user coordinate system of the active document, in world coordinates
        /// </summary>
        /// <param name="point">Point in UCS</param>
        public static Point3d UcsToWcs(Point3d point) =>
            point.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
    }
}
