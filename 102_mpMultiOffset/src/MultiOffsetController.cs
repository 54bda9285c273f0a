/*
 * Coordinates one run of the command. Execute takes the active document and gathers sources from
 * the pick set or a prompt, then opens a modal window that drives the rest. Each time the window
 * sets Distances, the text is parsed and the preview rebuilt, and ApplyOffsets writes the offsets
 * into the drawing. The document, source ids and parsed distances are shared state filled by
 * Execute and the setter, so the window's calls rely on Execute having run first.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI.Windows;
using mpMultiOffset.Data;
using mpMultiOffset.Managers;
using mpMultiOffset.Parsing;
using mpMultiOffset.Services;
using mpMultiOffset.UI;
using mpMultiOffset.Utils;

namespace mpMultiOffset
{
    /// <summary>
    /// Controller for offset operations
    /// </summary>
    public class MultiOffsetController
    {
        private readonly OffsetService _offsetService;
        private readonly TransientPreviewManager _transientPreviewManager;
        private readonly OffsetDistanceParser _offsetDistanceParser;
        private OffsetDistances _distances;
        private List<ObjectId> _offsetObjects;
        private Document _document;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiOffsetController"/> class
        /// </summary>
        public MultiOffsetController()
        {
            _offsetService = new OffsetService();
            _transientPreviewManager = new TransientPreviewManager();
            _offsetDistanceParser = new OffsetDistanceParser();
        }

        /// <summary>
        /// Sets the distances text and updates the preview
        /// </summary>
        public string Distances
        {
            set
            {
                // Blank or unreadable text yields an empty set, which makes UpdatePreview clear
                // the preview instead of drawing.
                _distances = _offsetDistanceParser.Parse(value);
                UpdatePreview();
            }
        }

        /// <summary>
        /// Executes the offset command
        /// </summary>
        public void Execute()
        {
            _document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (_document == null)
                return;

            _offsetObjects = SelectionUtils.GetSourceEntities(_document);

            // Nothing is selected or the prompt was cancelled, so no window is shown.
            if (_offsetObjects.Count == 0)
                return;

            var window = new MultiOffsetWindow(this);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(window);

            // This runs once the modal window has closed, whether offsets were applied or not, so
            // no transients remain.
            _transientPreviewManager.ClearPreview();
        }

        /// <summary>
        /// Applies the offsets to the drawing
        /// </summary>
        public void ApplyOffsets()
        {
            // Nothing is applied when no valid distance has been entered yet.
            if (_distances == null || _distances.Distances.Count == 0)
                return;

            try
            {
                using (_document.LockDocument())
                {
                    _offsetService.AddOffsetsToDrawing(_document, _offsetObjects, _distances);
                }
            }
            catch (System.Exception exception)
            {
                // A failure is shown to the user and not rethrown, so the preview is still cleared
                // below.
                ExceptionBox.Show(exception);
            }
            
            _transientPreviewManager.ClearPreview();
        }

        private void UpdatePreview()
        {
            if (_distances == null || _distances.Distances.Count == 0)
            {
                _transientPreviewManager.ClearPreview();
                return;
            }

            _transientPreviewManager.UpdatePreview(_document, _offsetObjects, _distances);
        }
    }
}
