/*
 * Caches block, layout, layer and color filter lists across command runs and ties them to the
 * drawing that was active when they were last used. Every getter and setter first compares the
 * active document's database with the remembered one. On a mismatch, all four lists are emptied
 * and the new database is remembered, so lists gathered in one drawing are not handed out while
 * another is active.
 */
namespace mpNumbering;

using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI;

public static class FilterStorage
{
    #region Static data
    private static List<Model.BlockData> _blockData = new();
    private static List<Model.LayoutData> _layoutData = new();
    private static List<Model.LayerData> _layerData = new();
    private static List<Model.ColorData> _colorData = new();
    #endregion

    #region Lazy data
    /// <summary>
    /// The database the cached lists belong to; null until the first property access.
    /// </summary>
    private static Database? _currentDatabase;
    #endregion

    #region Properties

    public static List<Model.ColorData> ColorData
    {
        get
        {
            CheckIfDocumentEqual();
            return _colorData;
        }
        set
        {
            CheckIfDocumentEqual();
            _colorData = value;
        }
    }

    public static List<Model.LayerData> LayerData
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

    public static List<Model.LayoutData> LayoutData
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

    public static List<Model.BlockData> BlockData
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
    #endregion

    #region Methods

    private static void CheckIfDocumentEqual()
    {
        // Requires an open active document, because MdiActiveDocument is used without a check.
        var document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var database = document.Database;
        // On any change all four lists are cleared together; setters check first, so a list
        // assigned here is kept until the active drawing differs.
        if (_currentDatabase is null || _currentDatabase != database)
        {
            _currentDatabase = database;
            // Clear empties the existing list objects in place, so a list reference obtained
            // earlier from a getter is emptied as well.
            _colorData.Clear();
            _layerData.Clear();
            _layoutData.Clear();
            _blockData.Clear();
        }
    }
    #endregion
}
