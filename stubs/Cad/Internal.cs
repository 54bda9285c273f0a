// Stand-in of the AutoCAD .NET API: helpers of the Autodesk.AutoCAD.Internal namespace (focus, undo marks, annotation scales).
#if !NANOCAD
namespace Autodesk.AutoCAD.Internal
{
    using Autodesk.AutoCAD.DatabaseServices;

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

namespace Autodesk.AutoCAD.GraphicsSystem
{
}
#endif
