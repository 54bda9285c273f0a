/*
 * Caches the block, layout, layer and color lists that fill the settings window's drop-downs, tied
 * to one drawing. Every get and set first compares the active document's database with the one
 * last seen. When they differ, all four lists are cleared and the new database is remembered, so
 * entries gathered for another drawing are never returned. The class only stores and clears these
 * lists; filling them is left to the callers of the setters.
 */
namespace mpNumbering
{
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Model;
    using System.Collections.Generic;

    /// <summary>
    /// Хранилище для заполнения выпадающих списков в палитре выбора настроек
    /// </summary>
    public static class FilterStorage
    {
        private static List<BlockData> _blockData = new List<BlockData>();
        private static List<LayoutData> _layoutData = new List<LayoutData>();
        private static List<LayerData> _layerData = new List<LayerData>();
        private static List<ColorData> _colorData = new List<ColorData>();
        /// <summary>
        /// Database the cached lists belong to; it stays null until the first property access.
        /// </summary>
        private static Autodesk.AutoCAD.DatabaseServices.Database? _currentDatabase;

        /// <summary>
        /// Список цвета
        /// </summary>
        public static List<ColorData> ColorData
        {
            get
            {
                CheckIfDocumentEqual();
                return _colorData;
            }
            // The check runs before assigning, so a list set right after a drawing switch is kept;
            // only the previous lists get cleared.
            set
            {
                CheckIfDocumentEqual();
                _colorData = value;
            }
        }

        /// <summary>
        /// Список слоев
        /// </summary>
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
        
        /// <summary>
        /// Список вкладок
        /// </summary>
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

        /// <summary>
        /// Список блоков
        /// </summary>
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
        /// Resets every cache when the active document's database differs from the remembered one;
        /// switching to another drawing and back still clears them.
        /// </summary>
        private static void CheckIfDocumentEqual()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            
            if (_currentDatabase == null || _currentDatabase != db)
            {
                _currentDatabase = db;
                // Clear empties the lists in place, so a reference obtained from an earlier get is
                // emptied too.
                _colorData.Clear();
                _layerData.Clear();
                _layoutData.Clear();
                _blockData.Clear();
            }
        }
    }
}
