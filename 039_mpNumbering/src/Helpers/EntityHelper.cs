/*
 * Reads and edits text-bearing objects in the active AutoCAD drawing, and lists the drawing's
 * layers, layouts, attributed block definitions, text colours and owning layouts. Every method
 * that opens objects does so through the database's TopTransaction, so callers must have a
 * transaction running before calling any of them. GetPositionFromEntity and
 * ChangeValidBlockToValidAttributes read SettingsWindowViewModel's current configuration to decide
 * how blocks and attributes are treated. ApplyNumbering hands the text composition to FormatHelper
 * and writes the result back, so its entities need to be open for write, as GetEntitiesFromIds
 * returns them when forWrite is true.
 */
namespace mpNumbering.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using Enum;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
    using SelectionFilter = Autodesk.AutoCAD.EditorInput.SelectionFilter;

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// AutoCAD Entity helper
    /// </summary>
    public static class EntityHelper
    {
        /// <summary>
        /// Get entities from object ids list
        /// </summary>
        /// <param name="ids">Objects ids to select</param>
        /// <param name="forWrite">Is needed entities for write</param>
        /// <returns>Return entity collection</returns>
        public static List<Entity> GetEntitiesFromIds(List<ObjectId> ids, bool forWrite = false)
        {
            // Needs an active transaction: with none, TopTransaction is null and the first
            // GetObject call throws.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var result = new List<Entity>();
            for (var j = 0; j < ids.Count; j++)
            {
                // Each entity is opened for read first so its layer can be checked before any
                // upgrade to write; an id that is not an Entity makes the cast throw.
                var entity = (Entity)tr.GetObject(ids[j], OpenMode.ForRead);
                if (forWrite)
                {
                    // In write mode, entities on locked layers are left out without notice, so the
                    // result can be shorter than ids: five ids with two on a locked layer give
                    // three entities.
                    if (!CheckIfObjectOnLockedLayer(entity))
                    {
                        // UpgradeOpen switches the object that is already open for read to write
                        // within the same transaction, so it does not need to be opened a second
                        // time.
                        entity.UpgradeOpen();
                        result.Add(entity);
                    }
                }
                else
                    result.Add(entity);
            }

            return result;
        }

        /// <summary>
        /// Check entity layer
        /// </summary>
        /// <param name="entity">Entity for check</param>
        /// <returns>True - if entity on lockRecord layer, otherwise - false</returns>
        private static bool CheckIfObjectOnLockedLayer(Entity entity)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            // If the layer id does not resolve to a LayerTableRecord, the entity counts as locked,
            // which keeps it out of a write result.
            if (tr.GetObject(entity.LayerId, OpenMode.ForRead) is LayerTableRecord layerTableRecord)
                return layerTableRecord.IsLocked;
            return true;
        }

        /// <summary>
        /// Get Position from entity
        /// </summary>
        /// <param name="entity">Entity for position</param>
        /// <returns>Point</returns>
        public static Point3d GetPositionFromEntity(DBObject entity)
        {
            // AttributeReference derives from DBText, so its case must stay above the DBText case
            // or attributes would take DBText.Position. Any type not listed gives Point3d.Origin.
            return entity switch
            {
                MText text => text.Location,
                AttributeReference attribute => GetPointFromAttributeReference(attribute),
                DBText dbText => dbText.Position,
                Dimension dim => dim.TextPosition,
                MLeader mLeader => mLeader.TextLocation,
                _ => Point3d.Origin
            };
        }

        /// <summary>
        /// Get position of attribute (block or attribute)
        /// </summary>
        /// <param name="attribute">Attribute reference</param>
        /// <returns>Point 3d</returns>
        private static Point3d GetPointFromAttributeReference(AttributeReference attribute)
        {
            // The configuration picks either the attribute's own position or the insertion point
            // of the block reference that owns it.
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            if (config.BlockAttributePositionMethod == BlockAttributePositionMethod.AttributePosition)
                return attribute.Position;
            return GetPositionOfBlockFromAttributeReference(attribute);
        }

        /// <summary>
        /// Get position of attribute (block or attribute)
        /// </summary>
        /// <param name="attribute">Attribute reference</param>
        /// <returns>Point 3d</returns>
        private static Point3d GetPositionOfBlockFromAttributeReference(AttributeReference attribute)
        {
            // Get blockReference
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var ownerId = attribute.OwnerId;

            // Block reference
            var owner = attribute.OwnerId;
            // The owner's class is read from its ObjectId without opening it; an attribute whose
            // owner is not a BlockReference falls back to its own position.
            if (!owner.ObjectClass.Equals(RXObject.GetClass(typeof(BlockReference))))
                return attribute.Position;
            // The class check above guarantees the owner is a BlockReference, so this cast holds.
            var blockReference = (BlockReference)tr.GetObject(ownerId, OpenMode.ForRead);
            return blockReference.Position;
        }

        /// <summary>
        /// Apply numbering for entity
        /// </summary>
        /// <param name="entity">Entity for insert</param>
        /// <param name="numbering">Numbering for insert</param>
        public static void ApplyNumbering(DBObject entity, string numbering)
        {
            // Each case reads the current text, combines it with the numbering through
            // FormatHelper.AppendNumbering and writes the result back. AttributeReference is
            // matched before DBText for the same inheritance reason as in GetPositionFromEntity,
            // and other types are left unchanged.
            switch (entity)
            {
                case MText mText:
                    var mTextText = mText.Contents;
                    var mTextNewText = FormatHelper.AppendNumbering(numbering, mTextText);
                    mText.Contents = mTextNewText;

                    break;
                case AttributeReference attributeReference:
                    var attributeText = attributeReference.TextString;
                    var attributeNewText = FormatHelper.AppendNumbering(numbering, attributeText);
                    attributeReference.TextString = attributeNewText;

                    break;
                case DBText dbText:
                    var dbTextText = dbText.TextString;
                    var dbTextNewText = FormatHelper.AppendNumbering(numbering, dbTextText);
                    dbText.TextString = dbTextNewText;

                    break;
                case Dimension dimension:
                    // DimensionText is the dimension's override string, so the numbering is
                    // applied to that override rather than to the measured value.
                    var dimensionText = dimension.DimensionText;
                    var dimensionNewText = FormatHelper.AppendNumbering(numbering, dimensionText);
                    dimension.DimensionText = dimensionNewText;

                    break;
                case MLeader mLeader:
                {
                    // A leader with no MText content is skipped without any change.
                    if (mLeader.MText == null)
                        return;
                    var mLeaderMText = mLeader.MText;
                    var mLeaderText = mLeaderMText.Contents;
                    var mLeaderNewText = FormatHelper.AppendNumbering(numbering, mLeaderText);
                    mLeaderMText.Contents = mLeaderNewText;
                    mLeader.MText = mLeaderMText;
                    break;
                }
            }
        }

        /// <summary>
        /// Filter ObjectId collection and change all valid blocks to valid attributes
        /// </summary>
        /// <param name="ids">ObjectId collection</param>
        public static void ChangeValidBlockToValidAttributes(List<ObjectId> ids)
        {
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // A null or empty list is returned untouched.
            if (ids == null || ids.Count == 0)
                return;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;

            var blockClass = RXObject.GetClass(typeof(BlockReference));

            // Block references are picked out by the class recorded in each ObjectId, so no object
            // is opened to split the list.
            List<ObjectId> blockReferenceIds = 
                ids.Select(id => id).Where(id => id.ObjectClass == blockClass).ToList();

            // The block references are opened before their ids are removed from the list, so they
            // remain available to the filtering step below.
            List<BlockReference> blockReferences =
                blockReferenceIds.Select(id => (BlockReference)tr.GetObject(id, OpenMode.ForRead)).ToList();

            // The caller's list is changed in place: block ids are removed and attribute ids are
            // appended at the end, so [text1, block1, text2] becomes [text1, text2, attributes of
            // block1].
            foreach (var id in blockReferenceIds)
            {
                ids.Remove(id);
            }

            // With filtering on, FilterHelper decides which attribute ids are added; otherwise
            // every visible attribute with text from each block is added.
            if (config.BlockAttributeFilterNeeded)
                ids.AddRange(FilterHelper.FilterBlocksBySettings(blockReferences));
            else
            {
                for (var i = 0; i < blockReferences.Count; i++)
                {
                    var block = blockReferences[i];
                    ids.AddRange(GetValidBlockAttributeIds(block));
                }
            }
        }

        /// <summary>
        /// Get valid blocks' attributes ids (visible and is not empty)
        /// </summary>
        /// <param name="block">Block from which you search</param>
        /// <returns>List of ObjectIds (empty if block without visible or is not empty attribute)</returns>
        public static List<ObjectId> GetValidBlockAttributeIds(BlockReference block)
        { 
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var result = new List<ObjectId>();
            foreach (ObjectId id in block.AttributeCollection)
            {
                var atr = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                // Hidden attributes and those with empty text are skipped: a block with three
                // attributes, one invisible and one blank, yields one id.
                if (atr.Visible && !string.IsNullOrEmpty(atr.TextString))
                {
                    result.Add(id);
                }

                atr.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Get valid block attribute definitions
        /// </summary>
        /// <param name="btr">Block table record of block</param>
        /// <returns>List of AttributeDefinitions (empty if no attributes in block)</returns>
        public static List<AttributeDefinition> GetValidBlockAttributes(BlockTableRecord btr)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var attributes = new List<AttributeDefinition>();
            foreach (ObjectId id in btr)
            {
                // Every entity of the definition is opened, and only AttributeDefinitions are
                // kept, whatever their visibility or text.
                if (!(tr.GetObject(id, OpenMode.ForRead) is AttributeDefinition attDef))
                    continue;
                attributes.Add(attDef);
            }

            return attributes;
        }

        /// <summary>
        /// Get all layer names
        /// </summary>
        /// <returns>List of strings. Names of layers</returns>
        public static List<string> GetAllLayerNames()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var result = new List<string>();
            LayerTable lt;
            // An invalid layer table id, or one that does not open as a LayerTable, yields an
            // empty list.
            if (
                !db.LayerTableId.IsValid ||
                tr.GetObject(db.LayerTableId, OpenMode.ForRead) is not LayerTable)
                return result;
            lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            foreach (var id in lt)
            {
                // Records that fail to open are skipped by the catch, and erased records are left
                // out, so the list holds only live layer names.
                try
                {
                    var ent = tr.GetObject(id, OpenMode.ForRead);
                    if (ent is LayerTableRecord ltr && !ent.IsErased && !ent.IsEraseStatusToggled)
                    {
                        result.Add(ltr.Name);
                    }
                }
                catch
                {
                    // ignore
                }
            }

            return result;
        }

        /// <summary>
        /// Get all layouts
        /// </summary>
        /// <returns>List of layouts ordered by tab order</returns>
        public static List<Layout> GetAllLayouts()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var result = new List<Layout>();
            DBDictionary dbDictionary;
            // An invalid layout dictionary id, or one that does not open as a DBDictionary, yields
            // an empty list.
            if (
                !db.LayoutDictionaryId.IsValid ||
                tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) is not DBDictionary)
                return result;
            dbDictionary = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            foreach (var entry in dbDictionary)
            {
                try
                {
                    // Each dictionary entry's value is the id of a Layout object; an entry that
                    // throws while opening is skipped.
                    var layoutId = entry.Value;
                    var layout = tr.GetObject(layoutId, OpenMode.ForRead) as Layout;
                    result.Add(layout);
                }
                catch
                {
                    // ignore
                }
            }

            // Sorting by TabOrder puts Model, whose tab order is 0, first and the paper layouts
            // after it in tab order.
            return result.OrderBy(l => l.TabOrder).ToList();
        }

        /// <summary>
        /// Get all block with attribute
        /// </summary>
        /// <returns>List of block table record</returns>
        public static List<BlockTableRecord> GetAllBlocksWithAttributes()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var result = new List<BlockTableRecord>();
            BlockTable bt;
            if (
                !db.BlockTableId.IsValid ||
                tr.GetObject(db.BlockTableId, OpenMode.ForRead) is not BlockTable)
                return result;
            bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (var id in bt)
            {
                try
                {
                    var btr = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    // Skips model and paper space records, anonymous blocks such as the variants
                    // generated for dynamic blocks, and definitions without attribute definitions.
                    if (btr.IsLayout || btr.IsAnonymous || !btr.HasAttributeDefinitions)
                        continue;
                    result.Add(btr);
                }
                catch
                {
                    // ignore
                }
            }

            return result;
        }

        /// <summary>
        /// Get all colors of text objects in drawing
        /// </summary>
        /// <returns>List of Autodesk.AutoCAD.Colors.Color</returns>
        public static List<Autodesk.AutoCAD.Colors.Color> GetTextObjectsColors()
        {
            var result = new List<Autodesk.AutoCAD.Colors.Color>();
            List<ObjectId> ids;
            // A false return means nothing was selected, and the empty list is returned.
            var isSelected = SelectionHelper.SelectAllTextObjects(out ids);
            if (isSelected == false) 
                return result;
            // Entities are opened read-only here, so the same transaction requirement applies.
            var entities = GetEntitiesFromIds(ids);
            foreach (var entity in entities)
            {
                // Contains compares colours by equality, so each colour appears once, in the order
                // it is first met.
                if (!result.Contains(entity.Color))
                    result.Add(entity.Color);
            }

            return result;
        }

        /// <summary>
        /// Get layout from ObjectId
        /// </summary>
        /// <param name="obj">Any object in layout</param>
        /// <returns>Layout (null if not is in layout)</returns>
        public static Layout GetTextObjectsLayout(DBObject obj)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var tr = db.TransactionManager.TopTransaction;
            var ownerId = obj.OwnerId;
            // For an ordinary entity the owner is the space block record that holds it.
            var ownerBtr = tr.GetObject(ownerId, OpenMode.ForRead) as BlockTableRecord;
            if (obj is AttributeReference)
            {
                // An attribute's owner is its block reference, so the lookup climbs one more level
                // to the space that holds that block.
                var blockReference = tr.GetObject(ownerId, OpenMode.ForRead);
                ownerBtr = tr.GetObject(blockReference.OwnerId, OpenMode.ForRead) as BlockTableRecord;
            }

            // Null is returned when the owner is not a layout space, for example an entity inside
            // a block definition.
            if (ownerBtr == null || !ownerBtr.IsLayout)
                return null;
            return tr.GetObject(ownerBtr.LayoutId, OpenMode.ForRead) as Layout;
        }
    }
}
