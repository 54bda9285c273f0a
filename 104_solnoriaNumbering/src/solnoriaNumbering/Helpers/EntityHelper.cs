/*
 * Reads and edits drawing objects of the active document through the top transaction of its
 * transaction manager, so a caller must already have a transaction open; no method here starts or
 * commits one. Text-bearing objects (multiline text, single-line text, attribute references,
 * dimensions and multileaders) get a reference point from GetPositionFromEntity and new text from
 * ApplyNumbering, which combines the numbering with the existing text through
 * FormatHelper.AppendNumbering. Before this, ChangeValidBlockToValidAttributes swaps block
 * references in a selection for the ids of their attributes. Further methods list layers, layouts
 * in tab order, block definitions with attributes and the distinct colors of text objects. A
 * second class writes a user configuration to an XML file chosen in a save dialog and reads one
 * back.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace solnoriaNumbering.Helpers
{
    using System.Collections.Generic;
    using Teigha.Colors;
    using solnoriaNumbering.Enum;
    using HostMgd.ApplicationServices;
    using System.Linq;
    using Color = Teigha.Colors.Color;

    /// <summary>
    /// Helper for entities
    /// </summary>
    public static class EntityHelper
    {
        /// <summary>
        /// Get entities with write
        /// </summary>
        /// <param name="ids">Ids</param>
        /// <param name="forWrite">for write</param>
        /// <returns></returns>
        public static List<Entity> GetEntitiesFromIds(List<ObjectId> ids, bool forWrite = false)
        {
            // The top transaction of the active document is used, so the returned entities stay
            // usable only while the caller's transaction is open.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var entities = new List<Entity>();

            for (var i = 0; i < ids.Count; i++)
            {
                // Each id is cast straight to Entity, so every id must refer to an entity. It is
                // opened for read first so that the layer check can run before any upgrade.
                var entity = (Entity)tr.GetObject(ids[i], OpenMode.ForRead);
                if (forWrite)
                {
                    // In write mode, entities on locked layers are left out without notice, so the
                    // result can be shorter than ids. For example, three ids with one on a locked
                    // layer give two entities.
                    if (!CheckIfObjectOnLockedLayer(entity))
                    {
                        // UpgradeOpen turns the object already opened for read into one open for
                        // write within the same transaction.
                        entity.UpgradeOpen();
                        entities.Add(entity);
                    }
                }
                else
                {
                    // In read mode, every id gives one entity, in input order.
                    entities.Add(entity);
                }
            }

            return entities;
        }

        /// <summary>
        /// Check if object is on locked layer
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static bool CheckIfObjectOnLockedLayer(Entity entity)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            // A layer that does not open as a LayerTableRecord counts as locked, so its entities
            // are also kept out of write mode.
            var layerTable = tr.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;
            return layerTable == null || layerTable.IsLocked;
        }

        /// <summary>
        /// Get position from entity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static Point3d GetPositionFromEntity(DBObject entity)
        {
            // Each supported type gives the point where its text sits. Any other object gives
            // default, the origin. The AttributeReference arm comes before DBText because an
            // attribute reference is also a DBText, and the later arm would otherwise catch it and
            // skip the setting-dependent position.
            return entity switch
            {
                MText mText => mText.Location,
                AttributeReference attribute => GetPointFromAttributeReference(attribute),
                DBText dbText => dbText.Position,
                Dimension dimension => dimension.TextPosition,
                MLeader mLeader => mLeader.TextLocation,
                _ => default
            };
        }

        /// <summary>
        /// Get point from attribute reference, depending on the location setting method
        /// </summary>
        /// <param name="attribute">Attribute</param>
        /// <returns></returns>
        private static Point3d GetPointFromAttributeReference(AttributeReference attribute)
        {
            var configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // Only the AttributePosition setting uses the attribute's own point. Any other value
            // of the setting uses the insertion point of the owning block.
            return configuration.BlockAttributePositionMethod == BlockAttributePositionMethod.AttributePosition
                ? attribute.Position
                : GetPositionOfBlockFromAttributeReference(attribute);
        }

        /// <summary>
        /// Get position of block from attribute
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        private static Point3d GetPositionOfBlockFromAttributeReference(AttributeReference attribute)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var ownerId = attribute.OwnerId;
            // The owner's class is checked before the cast. An attribute whose owner is not a
            // block reference falls back to its own position.
            if (!ownerId.ObjectClass.Equals(RXObject.GetClass(typeof(BlockReference))))
            {
                return attribute.Position;
            }

            var blk = (BlockReference)tr.GetObject(ownerId, OpenMode.ForRead);
            return blk.Position;
        }

        /// <summary>
        /// Apply numbering to entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="numbering"></param>
        public static void ApplyNumbering(DBObject entity, string numbering)
        {
            // Each supported type reads its text, passes the numbering and the text to
            // FormatHelper.AppendNumbering, and writes the result back. The object must already be
            // open for write, as GetEntitiesFromIds gives it with forWrite true. Other types are
            // left unchanged. AttributeReference is matched before DBText for the same reason as
            // in GetPositionFromEntity.
            switch (entity)
            {
                case MText mText:
                    {
                        var contents = mText.Contents;
                        var resultString = FormatHelper.AppendNumbering(numbering, contents);
                        mText.Contents = resultString;
                        break;
                    }
                case AttributeReference attribute:
                    {
                        var text = attribute.TextString;
                        var resultString = FormatHelper.AppendNumbering(numbering, text);
                        attribute.TextString = resultString;
                        break;
                    }
                case DBText dbText:
                    {
                        var text = dbText.TextString;
                        var resultString = FormatHelper.AppendNumbering(numbering, text);
                        dbText.TextString = resultString;
                        break;
                    }
                case Dimension dimension:
                    {
                        // The dimension's DimensionText property is edited here, not the measured
                        // value.
                        var text = dimension.DimensionText;
                        var resultString = FormatHelper.AppendNumbering(numbering, text);
                        dimension.DimensionText = resultString;
                        break;
                    }
                case MLeader mLeader:
                    {
                        var mText = mLeader.MText;
                        // A multileader that has no multiline text content is left untouched and
                        // the method returns at once.
                        if (mText == null)
                            return;
                        var contents = mText.Contents;
                        var resultString = FormatHelper.AppendNumbering(numbering, contents);
                        mText.Contents = resultString;
                        // The edited content is assigned back to the multileader so that the
                        // leader holds the new text.
                        mLeader.MText = mText;
                        break;
                    }
            }
        }

        /// <summary>
        /// Change ObjectIds for valid block references to their valid attribute references
        /// </summary>
        /// <param name="ids">List of ObjectIds to check</param>
        public static void ChangeValidBlockToValidAttributes(List<ObjectId> ids)
        {
            // A null or empty list returns with nothing changed.
            var configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;

            if (ids == null || ids.Count == 0)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            // The class is compared exactly, so an object whose class only derives from
            // BlockReference is not treated as a block here.
            var blockClass = RXObject.GetClass(typeof(BlockReference));
            var blockIds = ids
                .Select(id => id)
                .Where(id => id.ObjectClass == blockClass).ToList();
            // The blocks are opened before their ids are removed. The list is then edited in
            // place: block ids come out and attribute ids are appended at the end. For example,
            // [text1, block1, text2], where block1 has two visible attributes with text, becomes
            // [text1, text2, attrA, attrB].
            var blocks = blockIds.Select(id => (BlockReference)tr.GetObject(id, OpenMode.ForRead)).ToList();

            foreach (var id in blockIds)
            {
                ids.Remove(id);
            }

            // With filtering switched on, FilterHelper decides which attribute ids to add.
            // Otherwise each block adds every visible attribute that has text.
            if (configuration.BlockAttributeFilterNeeded)
            {
                ids.AddRange(FilterHelper.FilterBlocksBySettings(blocks));
            }
            else
            {
                for (var index = 0; index < blocks.Count; index++)
                {
                    var block = blocks[index];
                    ids.AddRange(GetValidBlockAttributeIds(block));
                }
            }
        }

        /// <summary>
        /// Get all valid block attribute IDs
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        public static List<ObjectId> GetValidBlockAttributeIds(BlockReference block)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var attributeIds = new List<ObjectId>();

            // Attributes are kept in the order of the block's attribute collection. Hidden
            // attributes and attributes with empty text are dropped, so they never receive
            // numbering.
            foreach (ObjectId objectId in block.AttributeCollection)
            {
                var id = (AttributeReference)tr.GetObject(objectId, OpenMode.ForRead);
                if (id.Visible && !string.IsNullOrEmpty(id.TextString))
                {
                    attributeIds.Add(objectId);
                }

                // Only the id is kept, so the opened attribute object is disposed after the check.
                id.Dispose();
            }

            return attributeIds;
        }

        /// <summary>
        /// Get all valid block attributes
        /// </summary>
        /// <param name="btr"></param>
        /// <returns></returns>
        public static List<AttributeDefinition> GetValidBlockAttributes(BlockTableRecord btr)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var attributes = new List<AttributeDefinition>();

            // Every object in the block definition is scanned and only attribute definitions are
            // kept, in definition order. Unlike GetValidBlockAttributeIds, no visibility or text
            // filter applies.
            foreach (var objectId in btr)
            {
                if (tr.GetObject(objectId, OpenMode.ForRead) is not AttributeDefinition attribute)
                {
                    continue;
                }

                attributes.Add(attribute);
            }

            return attributes;
        }
        
        /// <summary>
        /// Get all layer names
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllLayerNames()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var result = new List<string>();
            
            // An empty list is returned when the layer table id is invalid or does not open as a
            // LayerTable.
            if (!db.LayerTableId.IsValid || tr.GetObject(db.LayerTableId, OpenMode.ForRead) is not LayerTable lt)
            {
                return result;
            }

            foreach (var layerId in lt)
            {
                // A layer that fails to open is skipped instead of ending the listing, so the
                // result can hold fewer names than the table has entries.
                try
                {
                    var dbObject = tr.GetObject(layerId, OpenMode.ForRead);
                    if (dbObject is not LayerTableRecord ltr)
                    {
                        continue;
                    }

                    // Besides erased layers, records whose erase status was changed during the
                    // open transaction are also skipped.
                    if (dbObject.IsErased || dbObject.IsEraseStatusToggled)
                    {
                        continue;
                    }

                    result.Add(ltr.Name);
                }
                catch 
                {
                    // ignored
                }
            }

            return result;
        }

        /// <summary>
        /// Get all document layouts
        /// </summary>
        /// <returns></returns>
        public static List<Layout> GetAllLayouts()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var result = new List<Layout>();
            // An empty list is returned when the layout dictionary is missing or is not a
            // DBDictionary.
            if (!db.LayoutDictionaryId.IsValid
                || tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) is not DBDictionary lt)
                return result;

            foreach (var layoutEntry in lt)
            {
                // Entries that fail to open are skipped and the rest are still collected.
                try
                {
                    var id = layoutEntry.Value;
                    var layout = tr.GetObject(id, OpenMode.ForRead) as Layout;
                    result.Add(layout);
                }
                catch
                {
                    // ignored
                }
            }

            // Layouts are sorted by TabOrder, lowest first, so the list follows the order of the
            // layout tabs.
            return result.OrderBy(l => l.TabOrder).ToList();
        }

        /// <summary>
        /// Get all blocks that has attributes
        /// </summary>
        /// <returns>BlockTableRecords</returns>
        public static List<BlockTableRecord> GetAllBlocksWithAttributes()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var result = new List<BlockTableRecord>();

            if (!db.BlockTableId.IsValid || tr.GetObject(db.BlockTableId, OpenMode.ForRead) is not BlockTable bt)
                return result;

            foreach (var btrId in bt)
            {
                try
                {
                    // A record that fails to open or cast is skipped by the catch below.
                    var dbObject = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                    // Layout records and anonymous blocks are excluded, so only named block
                    // definitions that hold attribute definitions are returned.
                    if (!dbObject.IsLayout
                        && !dbObject.IsAnonymous
                        && dbObject.HasAttributeDefinitions)
                    {
                        result.Add(dbObject);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return result;
        }

        /// <summary>
        /// Get list of text objects used colors
        /// </summary>
        /// <returns></returns>
        public static List<Color> GetTextObjectsColors()
        {
            var colors = new List<Color>();
            // If selecting all text objects fails, an empty list is returned. Otherwise the found
            // ids are opened for read only.
            if (!SelectionHelper.SelectAllTextObjects(out var ids))
            {
                return colors;
            }

            var entities = GetEntitiesFromIds(ids);
            foreach (var entity in entities)
            {
                // Colors are collected without repeats, in the order first seen. Contains compares
                // colors with Color equality.
                if (!colors.Contains(entity.Color))
                {
                    colors.Add(entity.Color);
                }
            }

            return colors;
        }

        /// <summary>
        /// Get layout of object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Layout GetTextObjectsLayout(DBObject obj)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            // An ordinary entity is owned by the block table record that holds it. An attribute
            // reference is owned by its block reference, so one more step is taken below.
            var ownerId = obj.OwnerId;
            var owner = tr.GetObject(ownerId, OpenMode.ForRead) as BlockTableRecord;

            switch (obj)
            {
                // AtttributeReference in BlockReference
                case AttributeReference:
                    {
                        var block = tr.GetObject(ownerId, OpenMode.ForRead);
                        // For an attribute, the owner becomes the record that contains the block
                        // reference.
                        owner = tr.GetObject(block.OwnerId, OpenMode.ForRead) as BlockTableRecord;
                        break;
                    }
            }

            // Null is returned when the holder is not a BlockTableRecord or is not a layout, as
            // for text inside a block definition.
            if (owner == null || !owner.IsLayout)
                return null;

            // The layout record's LayoutId leads to the Layout object itself.
            return tr.GetObject(owner.LayoutId, OpenMode.ForRead) as Layout;
        }
    }

    /// <summary>
    /// Helper for export and import operations
    /// </summary>
    public class ExportImportHelper
    {
        /// <summary>
        /// Export configuration to XML file
        /// </summary>
        /// <param name="configuration">Configuration</param>
        public static void ExportConfigurationToXmlFile(UserConfiguration configuration)
        {
            // The dialog opens in the user data directory and suggests the configuration name as
            // the file name. Cancelling returns without writing anything.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "xml|*.xml",
                AddExtension = true,
                OverwritePrompt = true,
                InitialDirectory = ModPlusAPI.Constants.UserDataDirectory,
                FileName = configuration.ConfigurationName + ".xml"
            };
            if (saveFileDialog.ShowDialog() != true)
                return;

            // FileMode.Create truncates an existing file. Overwriting has already been confirmed
            // through OverwritePrompt.
            using (var fs = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create,
                       System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                // By default XmlSerializer names the root element after the type, which matches
                // the root name that the import checks.
                var xs = new System.Xml.Serialization.XmlSerializer(typeof(UserConfiguration));
                xs.Serialize(fs, configuration);
            }
        }

        /// <summary>
        /// Import configuration from XML file
        /// </summary>
        /// <returns></returns>
        public static UserConfiguration ImportConfigurationFromXmlFile()
        {
            // Cancelling the dialog returns null.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "xml|*.xml",
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() != true) return null;
            // Загружаем файл как XDocument и читаем его как еще один элемент userdata
            var file = System.Xml.Linq.XElement.Load(openFileDialog.FileName);

            // Проверка на соответствие файла. Если в корневом элементе будет что-то кроме UserConfiguration, 
            // то что-то тут не так
            if (file.Name != "UserConfiguration")
            {
                // A file with any other root element shows a message and returns null, so callers
                // must be ready for null.
                ModPlusAPI.Windows.MessageBox.Show(ModPlusAPI.Language.GetItem("msg1"), ModPlusAPI.Windows.MessageBoxIcon.Alert);
                return null;
            }

            // Для чтения данных из выбранного файла создаем временный сериализатор
            var xs = new System.Xml.Serialization.XmlSerializer(typeof(UserConfiguration));
            // После чего читаем информацию из файла и передаем ее приложению
            return xs.Deserialize(file.CreateReader()) as UserConfiguration;
        }
    }
}
