/*
 * Reads string values that a vendor's extensible-storage schemas keep on Revit elements, and
 * parses them into element ids. ReadRecords scans every schema attached to an element and keeps
 * readable ones from the expected vendor under the main or legacy schema name. It returns (field
 * name, value, is-main) records for fields that pass a caller-supplied name filter. Finishing
 * element ids come from letter-only field names as comma-separated lists. The parent room id comes
 * from one fixed field, with the main schema preferred. Every read failure is swallowed, so an
 * unreadable element yields fewer records, or none, instead of an exception.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;

    /// <summary>
    /// Service that reads parameters of Extensible Storage schema data saved in ModPlus rooms
    /// </summary>
    internal static class RoomFinishingStorageService
    {
        /// <summary>
        /// The vendor and both schema names are compared case-insensitively through IsSameName.
        /// </summary>
        private const string VendorId = "ModPlus";
        private const string SchemaName = "renreRa";
        private const string LegacySchemaName = "ExtExtension";
        /// <summary>
        /// Matched with exact, case-sensitive equality in GetParentRoomId. It contains underscores,
        /// so IsElementIdsFieldName never selects it.
        /// </summary>
        private const string ParentRoomFieldName = "ModPlus_renreRa_ParentRoomId";

        /// <summary>Gets the list of Id of elements stored in a finishing 'Room' element (fields whose names consist of letters only)</summary>
        public static List<ElementId> GetFinishingElementIds(Element room)
        {
            var elementIds = new List<ElementId>();
            // Records from the main and legacy schemas are merged, in schema order.
            foreach (var record in ReadRecords(room, IsElementIdsFieldName))
                AppendElementIds(record.Value, elementIds);

            return elementIds;
        }

        /// <summary>
        /// Gets the real room Id of a finishing 'Room' element
        /// from the "Id of parent room" field (main schema first, then legacy schema)
        /// </summary>
        public static ElementId GetParentRoomId(Element finishingElement)
        {
            // Records are already a materialized list, so the two passes below read it without
            // querying storage again.
            var records = ReadRecords(finishingElement, fieldName => fieldName == ParentRoomFieldName);
            foreach (var record in records)
            {
                // The first pass accepts only main-schema records, so a valid main value wins over
                // a legacy one that comes earlier.
                if (record.IsMain && TryParseElementId(record.Value, out ElementId mainParentRoomId))
                    return mainParentRoomId;
            }

            // The fallback pass also covers legacy records. Main records that failed to parse fail
            // again here and are passed over.
            foreach (var record in records)
            {
                if (TryParseElementId(record.Value, out ElementId parentRoomId))
                    return parentRoomId;
            }

            // No record, or no value that parses as an integer id.
            return null;
        }

        /// <summary>
        /// Accepts only names made entirely of letters. "Walls" passes; "Walls1", "Wall_Ids" and
        /// null or empty names fail.
        /// </summary>
        private static bool IsElementIdsFieldName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return false;

            foreach (var character in fieldName)
            {
                if (!char.IsLetter(character))
                    return false;
            }

            return true;
        }

        private static bool IsSameName(string value, string expected) =>
            string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);

        private static List<(string FieldName, string Value, bool IsMain)> ReadRecords(Element element, Func<string, bool> fieldNameFilter)
        {
            var result = new List<(string FieldName, string Value, bool IsMain)>();
            // A null element gives an empty list, which both callers handle as "nothing stored".
            if (element is null)
                return result;

            IList<Guid> schemaGuids;
            try
            {
                // If listing schema GUIDs throws, the element is treated as having no storage.
                schemaGuids = element.GetEntitySchemaGuids();
            }
            catch (Exception)
            {
                return result;
            }

            if (schemaGuids is null)
                return result;

            foreach (var schemaGuid in schemaGuids)
            {
                try
                {
                    var schema = Schema.Lookup(schemaGuid);
                    // Skips schemas that are not loaded, cannot be read, or belong to another
                    // vendor.
                    if (schema is null || !schema.ReadAccessGranted() || !IsSameName(schema.VendorId, VendorId))
                        continue;

                    bool isMain = IsSameName(schema.SchemaName, SchemaName);
                    if (!isMain && !IsSameName(schema.SchemaName, LegacySchemaName))
                        continue;

                    // Fields are filtered before GetEntity, so the entity is not read when no
                    // field name matches.
                    var fields = new List<Field>();
                    foreach (Field field in schema.ListFields())
                    {
                        if (fieldNameFilter(field.FieldName))
                            fields.Add(field);
                    }

                    if (fields.Count == 0)
                        continue;

                    var entity = element.GetEntity(schema);
                    if (entity is null || !entity.IsValid())
                        continue;

                    foreach (var field in fields)
                    {
                        try
                        {
                            // Each field is read as a string. A field whose read throws, for
                            // example one of another value type, is dropped alone and the other
                            // fields are kept.
                            result.Add((field.FieldName, entity.Get<string>(field), isMain));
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

            return result;
        }

        /// <summary>Adds ids in a comma separated value only if all of them are valid</summary>
        private static void AppendElementIds(string value, List<ElementId> elementIds)
        {
            // All-or-nothing: "12, 34" adds two ids, "12,,34" also adds two because empty entries
            // are removed, and "12,x" adds none.
            if (string.IsNullOrWhiteSpace(value))
                return;

            string[] tokens = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var parsedIds = new List<ElementId>(tokens.Length);
            foreach (var token in tokens)
            {
                // Returning before AddRange leaves elementIds untouched when any token is invalid.
                if (!TryParseElementId(token, out ElementId elementId))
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

            // Surrounding whitespace is trimmed, so " 12" parses. Non-integer or out-of-range text
            // fails, and elementId stays null.
            if (!int.TryParse(value.Trim(), out int id))
                return false;

            elementId = new ElementId(id);
            return true;
        }
    }
}
