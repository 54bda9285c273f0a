/*
 * Writes the selected text styles, dimension styles, multileader styles and layer sets from the
 * model lists into the active drawing, and separately makes chosen styles current.
 * AddStandardsToDwg does all of its writing in one transaction under a document lock. Text styles
 * come first, both the standalone ones and those carried by dimension and multileader styles,
 * because the later style loops look up their text style id by name in the same table. Layers
 * follow, and the newly created ones can be gathered into a layer group through GetLayersIds and
 * CreateLayersGroup. SetCurrentStyles is a separate call that picks the current styles by name in
 * their own transaction.
 */
namespace peldeNia.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Teigha.DatabaseServices;
    using Teigha.LayerManager;
    using Teigha.Runtime;
    using Exception = System.Exception;

    /// <summary>
    /// Сервис создания и обновления стандартов
    /// </summary>
    public static class StandardCreationService
    {
        /// <summary>
        /// Добавить стандарты в текущий документ
        /// </summary>
        /// <param name="layersLists">Список наборов слоев</param>
        /// <param name="textStyles">Список текстовых стилей</param>
        /// <param name="dimStyles">Список размерных стилей</param>
        /// <param name="mLeaderStyles">Список выносок</param>
        /// <param name="makeLayersGroup">Создавать ли группу из слоев набора</param>
        /// <param name="showInfo">Выводить сообщения в командную строку</param>
        /// <param name="updateExisting">Пробовать обновить существующий</param>
        public static void AddStandardsToDwg(
            IList<LayersList> layersLists,
            IList<TextStyleItem> textStyles,
            IList<DimStyleItem> dimStyles,
            IList<MLeaderStyleItem> mLeaderStyles,
            bool makeLayersGroup,
            bool showInfo,
            bool updateExisting)
        {
            // Only the active document is used; the lock spans the whole transaction so the
            // database can be changed from this call.
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            using (doc.LockDocument())
            {
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // The text style table stays open for the whole nested block because the
                    // dimension and multileader sections below index it by name to get text style
                    // ids.
                    using (var txtTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite))
                    {
                        // Only selected items are handled. A name already in the table is updated
                        // in place when updateExisting is true and skipped otherwise, so a style
                        // is never added twice.
                        foreach (var textStyle in textStyles.Where(s => s.Selected))
                        {
                            if (txtTable.Has(textStyle.Name))
                            {
                                if (updateExisting)
                                {
                                    // Обновление
                                    textStyle.TextStyle
                                        .ApplyTo((TextStyleTableRecord)tr.GetObject(txtTable[textStyle.Name], OpenMode.ForWrite));
                                }

                                // Иначе ничего не делаем
                            }
                            else
                            {
                                // Создать
                                var txtStyle = textStyle.TextStyle.CreateRecord();
                                // The record is added to the table and then registered with the
                                // transaction; both steps are needed for the new record to be
                                // committed with the transaction.
                                txtTable.Add(txtStyle);
                                tr.AddNewlyCreatedDBObject(txtStyle, true);
                                if (showInfo)
                                    ed.WriteMessage($"\n{Language.GetItem("p1")} - {textStyle.TextStyle.Name}");
                            }
                        }

                        // Each dimension style carries its own text style, which is ensured here
                        // so the lookup before the dimension style is written can find it. If two
                        // items share a text style name, the first creates it and later ones only
                        // update it when updateExisting is true.
                        foreach (var dimStyle in dimStyles.Where(s => s.Selected))
                        {
                            if (txtTable.Has(dimStyle.TextStyle.Name))
                            {
                                if (updateExisting)
                                {
                                    // Обновление
                                    dimStyle.TextStyle
                                        .ApplyTo((TextStyleTableRecord)tr.GetObject(txtTable[dimStyle.TextStyle.Name], OpenMode.ForWrite));
                                }

                                // Иначе ничего не делаем
                            }
                            else
                            {
                                // Создать
                                var txtStyle = dimStyle.TextStyle.CreateRecord();
                                txtTable.Add(txtStyle);
                                tr.AddNewlyCreatedDBObject(txtStyle, true);
                                if (showInfo)
                                    ed.WriteMessage($"\n{Language.GetItem("p1")} - {dimStyle.TextStyle.Name}");
                            }
                        }

                        // Same as above for the text styles used by multileader styles, which must
                        // exist before their ids are assigned further down.
                        foreach (var mLeaderStyle in mLeaderStyles.Where(s => s.Selected))
                        {
                            if (txtTable.Has(mLeaderStyle.TextStyle.Name))
                            {
                                if (updateExisting)
                                {
                                    // Обновление
                                    mLeaderStyle.TextStyle
                                        .ApplyTo((TextStyleTableRecord)tr.GetObject(txtTable[mLeaderStyle.TextStyle.Name], OpenMode.ForWrite));
                                }

                                // Иначе ничего не делаем
                            }
                            else
                            {
                                // Создать
                                var txtStyle = mLeaderStyle.TextStyle.CreateRecord();
                                txtTable.Add(txtStyle);
                                tr.AddNewlyCreatedDBObject(txtStyle, true);
                                if (showInfo)
                                    ed.WriteMessage($"\n{Language.GetItem("p1")} - {mLeaderStyle.TextStyle.Name}");
                            }
                        }

                        // Runs after all three text style loops, so the text table lookup below
                        // finds the style whether it was already present, newly created or
                        // updated.
                        using (var dimTable = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForWrite))
                        {
                            foreach (var dimStyle in dimStyles.Where(s => s.Selected))
                            {
                                // The dimension text style is pointed at this drawing's text style
                                // id before ApplyTo or CreateRecord, so the written record refers
                                // to a record that exists in this database.
                                dimStyle.DimStyle.Dimtxsty = txtTable[dimStyle.TextStyle.Name];
                                if (dimTable.Has(dimStyle.Name))
                                {
                                    if (updateExisting)
                                    {
                                        // Обновить
                                        dimStyle.DimStyle
                                            .ApplyTo((DimStyleTableRecord)tr.GetObject(dimTable[dimStyle.Name], OpenMode.ForWrite));
                                    }

                                    // Иначе ничего не делаем
                                }
                                else
                                {
                                    // Создать
                                    var dimStyle1 = dimStyle.DimStyle.CreateRecord();
                                    dimTable.Add(dimStyle1);
                                    tr.AddNewlyCreatedDBObject(dimStyle1, true);
                                    if (showInfo)
                                        ed.WriteMessage($"\n{Language.GetItem("p2")} - {dimStyle.DimStyle.Name}");
                                }
                            }
                        }

                        // Multileader styles are kept in a named dictionary rather than a symbol
                        // table, hence Contains and the indexer by name instead of Has.
                        using (var mleaderStyleDictionary = (DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForWrite))
                        {
                            foreach (var mLeaderStyle in mLeaderStyles.Where(s => s.Selected))
                            {
                                // As with dimension styles, the text style id is taken from this
                                // drawing's table before the style is applied or created.
                                mLeaderStyle.MLeaderStyle.TextStyleId = txtTable[mLeaderStyle.TextStyle.Name];
                                if (mleaderStyleDictionary.Contains(mLeaderStyle.Name))
                                {
                                    if (updateExisting)
                                    {
                                        // Обновить
                                        mLeaderStyle.MLeaderStyle
                                            .ApplyTo((MLeaderStyle)tr.GetObject(mleaderStyleDictionary[mLeaderStyle.Name], OpenMode.ForWrite));
                                    }

                                    // Иначе ничего не делаем
                                }
                                else
                                {
                                    // Создать
                                    try
                                    {
                                        // PostMLeaderStyleToDb stores the new style in the
                                        // database under the given name, and then the transaction
                                        // registers it. Any exception in this block is caught and
                                        // dropped, so one failing style does not stop the others
                                        // or the commit, and no message is printed for it.
                                        var mls = mLeaderStyle.MLeaderStyle.CreateStyle();
                                        mls.PostMLeaderStyleToDb(db, mLeaderStyle.Name);
                                        tr.AddNewlyCreatedDBObject(mls, true);
                                        if (showInfo)
                                            ed.WriteMessage($"\n{Language.GetItem("p3")} - {mLeaderStyle.Name}");
                                    }
                                    catch
                                    {
                                        // ignore
                                    }
                                }
                            }
                        }
                    }

                    // The layer table is opened for read and only upgraded to write around each
                    // Add below.
                    using (var layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable)
                    {
                        if (layerTable != null)
                        {
                            foreach (var layersList in layersLists.Where(s => s.Selected))
                            {
                                // These lists are kept per layer set: the names of layers created
                                // in this call, which feed the group, and the message lines
                                // printed after the set.
                                var lNamesForLayersGroup = new List<string>();
                                var info = new List<string>();
                                foreach (var layer in layersList.Layers)
                                {
                                    // Existing layers are updated or skipped but never added to
                                    // lNamesForLayersGroup, so the group holds only new layers.
                                    // For example, a set of three layers where one already exists
                                    // gives a group with two layers.
                                    if (layerTable.Has(layer.Name))
                                    {
                                        if (updateExisting)
                                        {
                                            // Обновить
                                            layer.ApplyTo((LayerTableRecord)tr.GetObject(layerTable[layer.Name], OpenMode.ForWrite));
                                        }

                                        // Иначе пропускаем слой
                                    }
                                    else
                                    {
                                        var layer1 = layer.CreateRecord();
                                        // The table is switched to write only for the Add and then
                                        // back to read, matching the read mode it was opened with.
                                        layerTable.UpgradeOpen();
                                        layerTable.Add(layer1);
                                        layerTable.DowngradeOpen();

                                        // Registers the new layer with the transaction; its name
                                        // is remembered so GetLayersIds can find its id later.
                                        tr.AddNewlyCreatedDBObject(layer1, true);
                                        lNamesForLayersGroup.Add(layer.Name);

                                        if (showInfo)
                                            info.Add($"\n     - {layer.Name}");
                                    }
                                }

                                // info is filled only when showInfo is true, so with messages off
                                // this block prints nothing.
                                if (info.Any())
                                {
                                    if (showInfo)
                                        ed.WriteMessage($"\n{Language.GetItem("p4")} - {layersList.Name} {Language.GetItem("p5")}");
                                    // Each entry already begins with a newline and indent, so the
                                    // created layers are listed under the header line.
                                    info.ForEach(ed.WriteMessage);
                                }

                                if (makeLayersGroup)
                                {
                                    // GetLayersIds uses the same transaction, so layers added
                                    // above are already visible in the table and their ids are
                                    // found.
                                    CreateLayersGroup(db, layersList.Name, GetLayersIds(lNamesForLayersGroup, tr, db));
                                    if (showInfo)
                                        ed.WriteMessage($"\n{Language.GetItem("p6")} - {layersList.Name}");
                                }
                            }
                        }
                    }

                    // Commits every change from the sections above at once; if an exception
                    // escapes earlier, disposing the uncommitted transaction discards them.
                    tr.Commit();
                }

                ed.WriteMessage("\n");
            }
        }

        /// <summary>
        /// Задать текущие стили в файле
        /// </summary>
        /// <param name="showInfo">Выводить информацию в командную строку</param>
        /// <param name="currentTxtStyle">Текущий текстовый стиль</param>
        /// <param name="currentDimStyle">Текущий размерный стиль</param>
        /// <param name="currentMLeaderStyle">Текущий стиль выносок</param>
        /// <param name="tmpDimStyleId">Id временного размерного стиля</param>
        public static void SetCurrentStyles(bool showInfo, string currentTxtStyle, string currentDimStyle, string currentMLeaderStyle, ObjectId tmpDimStyleId)
        {
            // For each of the three styles, a name equal to the localized "no" item means that
            // current style is left unchanged, except for the dimension style branch.
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            using (doc.LockDocument())
            {
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // Текстовый стиль
                    if (!currentTxtStyle.Equals(Language.GetItem("no")))
                    {
                        using (var txtTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite))
                        {
                            // Finds the record by a linear scan with case-sensitive name
                            // comparison; the first match becomes current and the loop stops. With
                            // no match, the current text style stays as it was.
                            foreach (var id in txtTable)
                            {
                                if (tr.GetObject(id, OpenMode.ForRead) is TextStyleTableRecord textStyleTableRecord)
                                {
                                    if (textStyleTableRecord.Name.Equals(currentTxtStyle))
                                    {
                                        db.Textstyle = textStyleTableRecord.ObjectId;
                                        if (showInfo)
                                            ed.WriteMessage("\n" + Language.GetItem("p7") + " - " + textStyleTableRecord.Name);

                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Стиль размера
                    if (!currentDimStyle.Equals(Language.GetItem("no")))
                    {
                        using (var dimTable = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForWrite))
                        {
                            // Same linear, case-sensitive search as for text styles; an unknown
                            // name leaves the current dimension style unchanged.
                            foreach (var id in dimTable)
                            {
                                if (tr.GetObject(id, OpenMode.ForRead) is DimStyleTableRecord dimStyleTableRecord)
                                {
                                    if (dimStyleTableRecord.Name.Equals(currentDimStyle))
                                    {
                                        db.Dimstyle = dimStyleTableRecord.ObjectId;
                                        // Besides the current style id, the record's values are
                                        // copied into the database's dimension variables.
                                        db.SetDimstyleData(dimStyleTableRecord);
                                        if (showInfo)
                                            ed.WriteMessage("\n" + Language.GetItem("p8") + " - " + dimStyleTableRecord.Name);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // задать временный для устранения непоказа 1-го размера
                        if (tmpDimStyleId != ObjectId.Null)
                        {
                            // This runs only when a non-null id is given and it opens as a
                            // dimension style record; otherwise nothing changes.
                            if (tr.GetObject(tmpDimStyleId, OpenMode.ForRead) is DimStyleTableRecord dimStyleTableRecord)
                            {
                                db.Dimstyle = dimStyleTableRecord.ObjectId;
                                db.SetDimstyleData(dimStyleTableRecord);
                            }
                        }
                    }

                    // Стиль выноски
                    if (!currentMLeaderStyle.Equals(Language.GetItem("no")))
                    {
                        var dictMlStyle = (DBDictionary)tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead);
                        foreach (DBDictionaryEntry dictEntry in dictMlStyle)
                        {
                            // Both the dictionary key and the style's own Name must equal the
                            // requested name before it is made current.
                            if (dictEntry.Key.Equals(currentMLeaderStyle))
                            {
                                if (tr.GetObject(dictMlStyle.GetAt(dictEntry.Key), OpenMode.ForRead) is MLeaderStyle mLeaderStyle)
                                {
                                    if (mLeaderStyle.Name.Equals(currentMLeaderStyle))
                                    {
                                        db.MLeaderstyle = mLeaderStyle.ObjectId;
                                        if (showInfo)
                                            ed.WriteMessage("\n" + Language.GetItem("p9") + " - " + mLeaderStyle.Name);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // All the current style changes are committed together in this transaction.
                    tr.Commit();
                }

                ed.WriteMessage("\n");
            }
        }

        // Получение коллекции Id слоёв по их именам
        private static ObjectIdCollection GetLayersIds(ICollection<string> lNames, Transaction tr, Database db)
        {
            // Scans every layer in the table and keeps the ids whose names are in lNames. The
            // result follows the table's order, not the order of lNames, and an empty lNames gives
            // an empty collection.
            var oids = new ObjectIdCollection();
            using (var layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable)
            {
                if (layerTable != null)
                {
                    foreach (var id in layerTable)
                    {
                        if (tr.GetObject(id, OpenMode.ForRead) is LayerTableRecord layerTableRecord)
                        {
                            if (lNames.Contains(layerTableRecord.Name))
                            {
                                oids.Add(id);
                            }
                        }
                    }
                }
            }

            return oids;
        }

        // Создание группы слоёв
        private static void CreateLayersGroup(Database db, string groupName, ICollection lids)
        {
            // Any exception is shown in a message box and swallowed, so the caller goes on and its
            // transaction can still commit.
            try
            {
                // With no new layers, no group is created.
                if (lids.Count == 0)
                    return;

                // The filter tree is read from the database, changed, and then assigned back to
                // the database; the new group is stored in the database when the tree is assigned
                // back.
                var lft = db.LayerFilters;
                var root = lft.Root;
                var nf = root.NestedFilters;
                // The group takes the name of the layer set and holds only the ids passed in.
                var lg = new LayerGroup { Name = groupName };

                foreach (ObjectId id in lids)
                {
                    lg.LayerIds.Add(id);
                }

                nf.Add(lg);
                db.LayerFilters = lft;
            }
            catch (Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        }
    }
}
