/*
 * Reads element id links kept in extensible storage: from a room it collects the ids of its
 * finishing elements, and from a finishing element it finds the id of its parent room. Both go
 * through ReadRecords. ReadRecords scans the element's entity schemas that have the VendorId
 * vendor and either the current or the legacy schema name, keeps the fields that pass a name
 * filter, and reads them as strings, ignoring any read that fails. Values are decimal ids, and a
 * list of ids is comma-separated.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace belviRex.Services
{
    /// <summary>
    /// Reads links kept in extensible storage under vendor ModPlus, schema renreRa or the
    /// legacy ExtExtension.
    /// </summary>
    internal static class RoomFinishingStorageService
    {
        private const string VendorId = "ModPlus";
        private const string SchemaName = "renreRa";
        private const string LegacySchemaName = "ExtExtension";
        private const string ParentRoomFieldName = "ModPlus_renreRa_ParentRoomId";

        /// <summary>
        /// Reads every field whose name is letters only, from schemas with either name; ids from
        /// all such fields are joined in schema and field order, and duplicates are kept.
        /// </summary>
        public static List<ElementId> GetFinishingElementIds(Element room)
        {
            var elementIds = new List<ElementId>();

            foreach ((string _, string value, bool _) in ReadRecords(room, IsElementIdsFieldName))
            {
                AppendElementIds(value, elementIds);
            }

            return elementIds;
        }

        public static ElementId GetParentRoomId(Element finishingElement)
        {
            // ParentRoomFieldName contains underscores, so IsElementIdsFieldName never accepts it
            // and the two readers see different fields.
            List<(string FieldName, string Value, bool IsModern)> records =
                ReadRecords(finishingElement, fieldName => fieldName == ParentRoomFieldName);

            // The first pass takes a parseable id only from the current schema, so a legacy value
            // is used only when no current-schema value parses.
            foreach ((string _, string value, bool isModern) in records)
            {
                if (isModern && TryParseElementId(value, out ElementId elementId))
                    return elementId;
            }

            foreach ((string _, string value, bool _) in records)
            {
                if (TryParseElementId(value, out ElementId elementId))
                    return elementId;
            }

            return null;
        }

        /// <summary>
        /// Accepts only non-empty names made entirely of letters, as judged by char.IsLetter, so
        /// non-Latin letters also count; a digit, underscore or space rejects the name.
        /// </summary>
        private static bool IsElementIdsFieldName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return false;

            foreach (char c in fieldName)
            {
                if (!char.IsLetter(c))
                    return false;
            }

            return true;
        }

        private static bool IsSameName(string value, string expected) =>
            string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Возвращает значения всех полей ExtensibleStorage на элементе, у которых
        /// имя поля соответствует фильтру, и значения считываются без исключения.
        ///
        /// Мы перебираем все Schema, у которых Schema.SchemaName равно "renreRa"
        /// и Schema.VendorId равно "ModPlus".
        /// Старая сборка исторически писала поля с SchemaName "ExtExtension" — поэтому
        /// проверяем также legacy-имя, чтобы не потерять данные на старых файлах.
        ///
        /// Если нужные Schema нету на элементе - элемент пропускаем.
        /// Это нормальный сценарий (например помещение без наложенного extension-а).
        /// Бросать исключение и отменяем загрузку ExtensibleStorage — нет!
        /// </summary>
        private static List<(string FieldName, string Value, bool IsModern)> ReadRecords(
            Element element,
            Func<string, bool> fieldNameFilter)
        {
            var records = new List<(string FieldName, string Value, bool IsModern)>();
            if (element == null)
                return records;

            IList<Guid> guids;
            try
            {
                guids = element.GetEntitySchemaGuids();
            }
            catch (Exception)
            {
                return records;
            }

            if (guids == null)
                return records;

            foreach (Guid guid in guids)
            {
                try
                {
                    Schema schema = Schema.Lookup(guid);
                    if (schema == null || !schema.ReadAccessGranted() || !IsSameName(schema.VendorId, VendorId))
                    {
                        continue;
                    }

                    // isModern marks the current schema name; the legacy name is accepted as well
                    // so that older files still return their data.
                    bool isModern = IsSameName(schema.SchemaName, SchemaName);
                    if (!isModern && !IsSameName(schema.SchemaName, LegacySchemaName))
                    {
                        continue;
                    }

                    var fields = new List<Field>();
                    foreach (Field field in schema.ListFields())
                    {
                        if (fieldNameFilter(field.FieldName))
                            fields.Add(field);
                    }

                    // A schema with no matching field is skipped before its entity is fetched.
                    if (fields.Count == 0)
                    {
                        continue;
                    }

                    Entity entity = element.GetEntity(schema);
                    if (entity == null || !entity.IsValid())
                    {
                        continue;
                    }

                    foreach (Field field in fields)
                    {
                        try
                        {
                            // A field whose value cannot be read as a string throws here; the
                            // exception is swallowed and reading goes on with the next field.
                            records.Add((field.FieldName, entity.Get<string>(field), isModern));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return records;
        }

        /// <summary>
        /// All or nothing for each value: "12,,15" adds 12 and 15 because empty pieces are removed,
        /// but "12,abc,15" adds nothing because the bad piece returns before AddRange.
        /// </summary>
        private static void AppendElementIds(string value, List<ElementId> elementIds)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            string[] ids = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var parsedIds = new List<ElementId>(ids.Length);

            foreach (string id in ids)
            {
                if (!TryParseElementId(id, out ElementId elementId))
                    return;

                parsedIds.Add(elementId);
            }

            elementIds.AddRange(parsedIds);
        }

        private static bool TryParseElementId(string value, out ElementId elementId)
        {
            elementId = null;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Surrounding whitespace is trimmed, so " 15" parses, and parsing to long lets 64-bit
            // ids fit.
            if (!long.TryParse(value.Trim(), out long id))
                return false;

            elementId = new ElementId(id);
            return true;
        }
    }
}
