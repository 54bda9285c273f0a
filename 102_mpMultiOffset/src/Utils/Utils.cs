using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using ModPlusAPI;

namespace mpMultiOffset.Utils
{
    /// <summary>
    /// Constants for the multi-offset plugin.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Interval in milliseconds used for updating the dynamic preview.
        /// </summary>
        public const int PreviewDelay = 300;

        /// <summary>
        /// Selection filter for entities that can be offset.
        /// </summary>
        public static readonly SelectionFilter Filter =
            new SelectionFilter(new[]
            {
                new TypedValue((int)DxfCode.Start, "LINE,ARC,CIRCLE,LWPOLYLINE,POLYLINE,SPLINE,ELLIPSE")
            });
    }

    /// <summary>
    /// Utilities for entity selection
    /// </summary>
    public static class SelectionUtils
    {
        /// <summary>
        /// Gets the selection of source entities to be offset.
        /// </summary>
        /// <param name="document">The document to get the selection from.</param>
        /// <returns>The list of selected object IDs.</returns>
        public static List<ObjectId> GetSourceEntities(Document document)
        {
            var editor = document.Editor;
            var selectionResult = editor.SelectImplied();

            // A pickfirst set is taken as is, without the type filter, so non-curve ids can reach
            // the service, which skips them.
            if (selectionResult is { Status: PromptStatus.OK, Value: not null })
            {
                var selectedIds = selectionResult.Value
                    .Cast<SelectedObject>()
                    .Select(o => o.ObjectId)
                    .ToList();

                if (selectedIds.Count > 0)
                    return selectedIds;
            }

            return GetEntitiesFromUser(editor);
        }

        private static List<ObjectId> GetEntitiesFromUser(Editor editor)
        {
            var opts = new PromptSelectionOptions
            {
                MessageForAdding = Language.GetItem("msg1")
            };

            // Cancelling or an empty pick gives an empty list, which ends the command.
            var result = editor.GetSelection(opts, Constants.Filter);

            if (result.Status != PromptStatus.OK || result.Value == null)
                return new List<ObjectId>();

            return result.Value
                .Cast<SelectedObject>()
                .Select(o => o.ObjectId)
                .ToList();
        }
    }
}
