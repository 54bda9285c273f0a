/*
 * Caches the block, layout, layer and colour filter lists for the drawing in use, in static fields
 * shared by every caller. Every getter and setter first compares the active document's database
 * with the one it remembers. On first use, or after the user switches to another drawing, all four
 * lists are cleared and the new database is recorded. Lists therefore survive between runs of the
 * command in the same drawing but start empty in a different one.
 */
using solnoriaNumbering.Model;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Application = HostMgd.ApplicationServices.Application;

namespace solnoriaNumbering
{
    public static class FilterStorage
    {
        private static List<BlockData> _blockData = new List<BlockData>();
        private static List<LayoutData> _layoutData = new List<LayoutData>();
        private static List<LayerData> _layerData = new List<LayerData>();
        private static List<ColorData> _colorData = new List<ColorData>();

        /// <summary>
        /// Null until the first property access, and afterwards the database whose filters the four
        /// lists describe.
        /// </summary>
        private static Database _currentDatabase;

        public static List<ColorData> ColorData
        {
            get
            {
                CheckIfDocumentEqual();
                return _colorData;
            }
            // Setters run the document check before replacing the list, so a list set here is kept only
            // until a getter sees a different database.
            set
            {
                CheckIfDocumentEqual();
                _colorData = value;
            }
        }

        public static List<LayerData> LayerData
        {
            get
            {
                CheckIfDocumentEqual();
                return _layerData;
            }
            set
            {
                CheckIfDocumentEqual();
                _layerData = value;
            }
        }

        public static List<LayoutData> LayoutData
        {
            get
            {
                CheckIfDocumentEqual();
                return _layoutData;
            }
            set
            {
                CheckIfDocumentEqual();
                _layoutData = value;
            }
        }

        public static List<BlockData> BlockData
        {
            get
            {
                CheckIfDocumentEqual();
                return _blockData;
            }
            set
            {
                CheckIfDocumentEqual();
                _blockData = value;
            }
        }

        /// <summary>
        /// The check runs before any value is returned or stored, so no property can hand out lists
        /// that belong to another drawing.
        /// </summary>
        private static void CheckIfDocumentEqual()
        {
            var clsDoc = Application.DocumentManager.MdiActiveDocument;
            var clsBase = clsDoc.Database;
            // Clear empties the existing list objects rather than replacing them, so a caller
            // still holding an earlier reference also sees it emptied.
            if (_currentDatabase == null || _currentDatabase != clsBase)
            {
                _currentDatabase = clsBase;
                _colorData.Clear();
                _layerData.Clear();
                _layoutData.Clear();
                _blockData.Clear();
            }
        }
    }
}
