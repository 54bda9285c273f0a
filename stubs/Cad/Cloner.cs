// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): copying objects between drawings with what they refer to.
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
#if NANOCAD
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    /// <summary>
    /// Copies objects into an owner (a block, a symbol table or a dictionary). Records and dictionary entries whose name the
    /// owner has already are kept (Ignore) or overwritten (Replace). Ids inside the copies that point into the source
    /// drawing are carried over: named records and dictionary entries by name (copied when missing), other objects copied.
    /// </summary>
    internal static class Cloner
    {
        public static void Clone(Database source, ObjectIdCollection ids, ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning cloning)
        {
            var dest = ownerId.Database ?? throw new Exception(ErrorStatus.NullObjectId);
            mapping.OriginalDatabase = source;
            mapping.DestinationDatabase = dest;
            foreach (ObjectId id in ids)
                CloneInto(id, ownerId, mapping, cloning, true);
            foreach (var pair in mapping.ToList())
            {
                if (pair.IsCloned)
                    Translate(pair.Value.Object, source, dest, mapping);
            }
        }

        private static ObjectId CloneInto(ObjectId id, ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning cloning, bool primary)
        {
            if (mapping.Contains(id))
                return mapping[id].Value;
            var src = id.Object ?? throw new Exception(ErrorStatus.NullObjectId);
            var owner = ownerId.Object;
            var dest = ownerId.Database;
            ObjectId result;
            switch (owner)
            {
                case SymbolTable table when src is SymbolTableRecord record:
                {
                    var existing = table.Find(record.Name);
                    if (existing.HasValue && (cloning == DuplicateRecordCloning.Ignore || !primary))
                    {
                        mapping.Add(new IdPair(id, existing.Value, false));
                        return existing.Value;
                    }

                    var copy = (SymbolTableRecord)src.Clone();
                    if (existing.HasValue)
                    {
                        dest.TransactionManager.TopTransaction?.Opened(existing.Value.Object);
                        StateCopy.Overwrite(existing.Value.Object, Keep(copy, existing.Value.Object));
                        result = existing.Value;
                        CopyOwned(src, result, mapping, cloning);
                    }
                    else
                    {
                        result = table.Add(copy);
                        CopyOwned(src, result, mapping, cloning);
                    }

                    break;
                }

                case DBDictionary dictionary:
                {
                    var key = (src.OwnerId.Object as DBDictionary)?.NameAt(id) ?? (src as MLeaderStyle)?.Name ?? (src as TableStyle)?.Name ?? id.Handle.ToString();
                    if (dictionary.Contains(key) && (cloning == DuplicateRecordCloning.Ignore || !primary))
                    {
                        mapping.Add(new IdPair(id, dictionary.GetAt(key), false));
                        return dictionary.GetAt(key);
                    }

                    var copy = (DBObject)src.Clone();
                    if (dictionary.Contains(key))
                    {
                        var target = dictionary.GetAt(key).Object;
                        dest.TransactionManager.TopTransaction?.Opened(target);
                        StateCopy.Overwrite(target, Keep(copy, target));
                        result = target.ObjectId;
                    }
                    else
                    {
                        result = dictionary.SetAt(key, copy);
                    }

                    break;
                }

                case BlockTableRecord block when src is Entity entity:
                    result = block.AppendEntity((Entity)entity.Clone());
                    break;
                default:
                    throw new Exception(ErrorStatus.InvalidInput, "cannot clone " + src.GetType().Name + " into " + owner?.GetType().Name);
            }

            mapping.Add(new IdPair(id, result, true));
            return result;
        }

        /// <summary>The copy's state with the identity of the object it overwrites.</summary>
        private static DBObject Keep(DBObject copy, DBObject target)
        {
            if (copy is SymbolTableRecord r && target is SymbolTableRecord t)
                r.Name = t.Name;
            return copy;
        }

        /// <summary>A block's entities go with it.</summary>
        private static void CopyOwned(DBObject src, ObjectId result, IdMapping mapping, DuplicateRecordCloning cloning)
        {
            if (src is BlockTableRecord block && result.Object is BlockTableRecord target && !target.EntityIds.Any())
            {
                foreach (var e in block.Entities)
                    CloneInto(e.ObjectId, result, mapping, cloning, true);
            }
        }

        /// <summary>Points the copy's ids from the source drawing to their counterparts in the destination.</summary>
        private static void Translate(DBObject obj, Database source, Database dest, IdMapping mapping)
        {
            if (obj == null || source == dest)
                return;
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType == typeof(ObjectId))
                    {
                        var id = (ObjectId)f.GetValue(obj);
                        if (!id.IsNull && id.Database == source)
                            f.SetValue(obj, Counterpart(id, dest, mapping));
                    }
                    else if (f.FieldType == typeof(Dictionary<string, object>) && f.GetValue(obj) is Dictionary<string, object> d)
                    {
                        foreach (var key in d.Keys.ToList())
                        {
                            if (d[key] is ObjectId id && !id.IsNull && id.Database == source)
                                d[key] = Counterpart(id, dest, mapping);
                        }
                    }
                }
            }
        }

        private static ObjectId Counterpart(ObjectId id, Database dest, IdMapping mapping)
        {
            if (mapping.Contains(id))
                return mapping[id].Value;
            var src = id.Object;
            ObjectId owner;
            switch (src)
            {
                case BlockTableRecord _:
                    owner = dest.BlockTableId;
                    break;
                case LayerTableRecord _:
                    owner = dest.LayerTableId;
                    break;
                case TextStyleTableRecord _:
                    owner = dest.TextStyleTableId;
                    break;
                case DimStyleTableRecord _:
                    owner = dest.DimStyleTableId;
                    break;
                case LinetypeTableRecord _:
                    owner = dest.LinetypeTableId;
                    break;
                case MLeaderStyle _:
                    owner = dest.MLeaderStyleDictionaryId;
                    break;
                case TableStyle _:
                    owner = dest.TableStyleDictionaryId;
                    break;
                default:
                    return ObjectId.Null;
            }

            var result = CloneInto(id, owner, mapping, DuplicateRecordCloning.Ignore, false);
            Translate(result.Object, id.Database, dest, mapping);
            return result;
        }
    }
}
