// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): internal helpers (focus, undo marks, annotation scales).
#if NANOCAD
namespace HostMgd.Internal
#else
namespace Autodesk.AutoCAD.Internal
#endif
{
#if NANOCAD
    using Teigha.DatabaseServices;
#else
    using Autodesk.AutoCAD.DatabaseServices;
#endif

    public static class Utils
    {
        /// <summary>Gives the focus to the drawing (no window here).</summary>
        public static void SetFocusToDwgView()
        {
        }

        /// <summary>Starts (true) or ends (false) an undo group (no undo here beyond transactions).</summary>
        public static void SetUndoMark(bool start)
        {
        }
    }

    public static class ObjectContexts
    {
        /// <summary>Adds an annotation scale to an annotative object.</summary>
        public static void AddContext(DBObject obj, AnnotationScale context) => obj.AddContext(context);
    }
}

#if !NANOCAD
namespace Autodesk.AutoCAD.GraphicsSystem
{
    /// <summary>The graphics system's view of a viewport (nothing is shown here).</summary>
    public class View
    {
    }
}
#endif
