/*
 * Keeps an in-memory index of clash records stored as Extensible Storage entities on DataStorage
 * elements, for the host document and each loaded linked document, while writes and deletes go
 * only to the host. The constructor runs ReadAll, which builds one DocumentClashRecords per
 * document, keyed by path or title. ApplyDocumentChanges then patches one document's index from
 * changed and deleted element ids. SaveOne and Delete edit the host inside their own transactions
 * and update the index directly. The host's keys and DataStorage ids are mirrored in _cache and
 * DataStorageIds, and DataStorageModificationIsProcessing is raised while SaveOne or Delete runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using obnoTro.Model;
using ModPlusAPI;

namespace obnoTro.Service
{
    /// <summary>
    /// DataStorageService
    ///
    /// The host document in master model.
    /// Optional linked documents contribute records under DocumentClashRecords for the UI,
    /// but the host document remains the only writable owner of the obnoTro DataStorage schema.
    /// </summary>
    public class DataStorageService
    {
        /// <summary>
        /// Schema.Lookup finds the schema by this GUID, so entities written earlier are read only
        /// while the GUID and the four field names below stay unchanged; with a different GUID a
        /// new schema is built and the old records are no longer found.
        /// </summary>
        private static readonly Guid RecordSchemaGuid = new Guid("09403E3E-CA35-494A-B82F-988D2613932E");
        private const string SchemaName = "obnoTroRecordSchema";
        private const string KeyFieldName = "Key";
        private const string IsMarkedDoneFieldName = "IsMarkedDoneValue";
        private const string WhoMarkedDoneFieldName = "WhoMarkedDoneValue";
        private const string UserCommentFieldName = "UserCommentValue";

        private readonly Document _doc;
        /// <summary>
        /// Maps record keys to host DataStorage ids; it is filled by AddDocument for the host, by
        /// ApplyDocumentChanges, SaveOne and ReadOne, and lets ReadOne skip the full scan in
        /// FindByKey.
        /// </summary>
        private readonly Dictionary<string, ElementId> _cache = new();
        /// <summary>
        /// Keyed by GetDocumentKey and compared case-insensitively, so two paths that differ only
        /// in letter case make one entry.
        /// </summary>
        private readonly Dictionary<string, DocumentClashRecords> _documents = new(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// Shows that the change came from own DataStorage modification
        /// </summary>
        public bool DataStorageModificationIsProcessing;

        /// <summary>
        /// Список идентификаторов DataStorage основных записей.
        /// </summary>
        public List<ElementId> DataStorageIds = new();

        /// <summary>
        /// DataStorageService.
        /// Индексирует записи хоста и связанных документов.
        /// </summary>
        /// <param name="doc">Хост-документ мастер-модели</param>
        public DataStorageService(Document doc)
        {
            _doc = doc;
            ReadAll();
        }

        /// <summary>
        /// Зарегистрированные документы хоста и связанных файлов.
        /// </summary>
        public IReadOnlyCollection<DocumentClashRecords> Documents => _documents.Values;

        /// <summary>
        /// Индекс хоста.
        /// </summary>
        public DocumentClashRecords Host => _documents.TryGetValue(GetDocumentKey(_doc), out var record) ? record : null;

        /// <summary>
        /// Признак того, что переданный документ является хостом.
        /// </summary>
        public bool IsHostDocument(Document document) =>
            document != null && string.Equals(GetDocumentKey(document), GetDocumentKey(_doc), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Признак того, что переданный документ является связанным файлом.
        /// </summary>
        public bool IsLinkedDocument(Document document) =>
            !IsHostDocument(document) && _documents.TryGetValue(GetDocumentKey(document), out var record) && !record.IsHost;

        /// <summary>
        /// Признак того, что документ уже есть в индексе.
        /// </summary>
        public bool IsRegistered(Document document) =>
            document != null && _documents.ContainsKey(GetDocumentKey(document));

        /// <summary>
        /// Returns the registered schema when present and builds it only otherwise, so after the
        /// first build each call is just a lookup.
        /// </summary>
        private Schema GetOrCreateSchema()
        {
            var schema = Schema.Lookup(RecordSchemaGuid);
            if (schema != null)
                return schema;

            var schemaBuilder = new SchemaBuilder(RecordSchemaGuid);
            schemaBuilder.SetSchemaName(SchemaName);
            schemaBuilder.SetDocumentation("obnoTro record");
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId("ModPlus");
            schemaBuilder.AddSimpleField(KeyFieldName, typeof(string));
            schemaBuilder.AddSimpleField(IsMarkedDoneFieldName, typeof(bool));
            schemaBuilder.AddSimpleField(WhoMarkedDoneFieldName, typeof(string));
            schemaBuilder.AddSimpleField(UserCommentFieldName, typeof(string));
            return schemaBuilder.Finish();
        }

        private DataStorage FindByKey(string key)
        {
            var schema = GetOrCreateSchema();
            // Scans every DataStorage in the host on each call; elements without an entity of this
            // schema give an invalid entity and are skipped. The key match uses ==, which is
            // case-sensitive, unlike the case-insensitive dictionaries of the index.
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(DataStorage))
                .OfType<DataStorage>()
                .FirstOrDefault(ds =>
                {
                    var entity = ds.GetEntity(schema);
                    return entity.IsValid() && entity.Get<string>(KeyFieldName) == key;
                });
        }

        /// <summary>
        /// Возвращает запись из хоста.
        /// </summary>
        public ExtStorageRecord GetHostRecord(string key)
        {
            var host = Host;
            // Reads the in-memory host index, not the document; returns null when the host is not
            // registered, the key is null or empty, or no record has that key.
            if (host == null || string.IsNullOrEmpty(key))
                return null;

            return host.Records.TryGetValue(key, out var record) ? record : null;
        }

        /// <summary>
        /// Возвращает записи из связанных документов.
        /// </summary>
        public List<LinkRecord> GetLinkRecords(string key)
        {
            var result = new List<LinkRecord>();
            if (string.IsNullOrEmpty(key))
                return result;

            // Linked documents are listed by title in current-culture, case-insensitive order, and
            // Normalize turns empty strings into null; links without this key add nothing, so the
            // list is empty when no link has the record.
            foreach (var document in _documents.Values
                         .Where(d => !d.IsHost)
                         .OrderBy(d => d.Document.Title, StringComparer.CurrentCultureIgnoreCase))
            {
                if (!document.Records.TryGetValue(key, out var record))
                    continue;

                result.Add(new LinkRecord
                {
                    LinkName = document.Document.Title,
                    IsMarkedDone = record.IsMarkedDone,
                    WhoMarkedDone = Normalize(record.WhoMarkedDone),
                    UserComment = Normalize(record.UserComment)
                });
            }

            return result;
        }

        /// <summary>
        /// Перестроить индекс хоста и всех загруженных связанных документов.
        /// </summary>
        public void ReadAll()
        {
            // Everything is cleared first so records of links that are no longer loaded drop out
            // of the index.
            _documents.Clear();
            _cache.Clear();
            DataStorageIds.Clear();

            var schema = GetOrCreateSchema();
            var storageFilter = new ExtensibleStorageFilter(schema.GUID);

            // The host is added before any link, so a link resolving to the same document key as
            // the host is skipped below and never replaces the host entry.
            AddDocument(_doc, true, schema, storageFilter);

            var links = new FilteredElementCollector(_doc)
                .OfClass(typeof(RevitLinkInstance))
                .OfType<RevitLinkInstance>();
            foreach (var linkInstance in links)
            {
                Document linkedDoc;
                // A link whose document cannot be obtained, by throwing or by returning null, is
                // skipped rather than stopping the rebuild.
                try
                {
                    linkedDoc = linkInstance.GetLinkDocument();
                }
                catch
                {
                    continue;
                }

                if (linkedDoc == null)
                    continue;

                var key = GetDocumentKey(linkedDoc);
                // Several instances of the same linked file share one document key, so only the
                // first is indexed.
                if (_documents.ContainsKey(key))
                {
                    continue;
                }

                AddDocument(linkedDoc, false, schema, storageFilter);
            }
        }

        /// <summary>
        /// Прочитать изменённые и удалённые основные DataStorage элементы одного документа.
        /// Возвращает затронутые ключи записей.
        /// </summary>
        public HashSet<string> ApplyDocumentChanges(Document document, IEnumerable<ElementId> changedIds, IEnumerable<ElementId> deletedIds)
        {
            // Keys are gathered case-insensitively; a null document yields an empty set.
            var affectedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (document == null)
                return affectedKeys;

            var schema = GetOrCreateSchema();
            var documentKey = GetDocumentKey(document);
            // A document not yet indexed is read in full and all of its keys are reported as
            // affected, without looking at the passed ids.
            if (!_documents.TryGetValue(documentKey, out var record))
            {
                record = AddDocument(document, IsHostDocument(document), schema, new ExtensibleStorageFilter(schema.GUID));
                affectedKeys.UnionWith(record.Records.Keys);
                return affectedKeys;
            }

            // A null sequence counts as empty; ids that are null, are not DataStorage elements,
            // carry no entity of this schema or have an empty key are skipped, and the rest
            // replace the record and id for their key.
            foreach (var id in changedIds ?? [])
            {
                if (id == null)
                    continue;

                if (document.GetElement(id) is not DataStorage dataStorage)
                    continue;

                var entity = dataStorage.GetEntity(schema);
                if (!entity.IsValid())
                    continue;

                var key = entity.Get<string>(KeyFieldName);
                if (string.IsNullOrEmpty(key))
                    continue;

                record.Records[key] = MapEntity(entity);
                record.ElementIds[key] = dataStorage.Id;
                // Only the host's records are mirrored into _cache and DataStorageIds; the
                // Contains check keeps a re-saved element from being listed twice.
                if (record.IsHost)
                {
                    _cache[key] = dataStorage.Id;
                    if (!DataStorageIds.Contains(dataStorage.Id)) DataStorageIds.Add(dataStorage.Id);
                }
                affectedKeys.Add(key);
            }

            foreach (var id in deletedIds ?? [])
            {
                // A deleted element can no longer be read, so its key is found by searching the
                // stored ids for a matching value; ids unknown to this document give a null key
                // and are ignored.
                var key = record.ElementIds.FirstOrDefault(pair => Equals(pair.Value, id)).Key;
                if (key == null)
                    continue;

                record.ElementIds.Remove(key);
                record.Records.Remove(key);
                if (record.IsHost)
                {
                    _cache.Remove(key);
                    DataStorageIds.Remove(id);
                }
                affectedKeys.Add(key);
            }

            record.LastReadUtc = DateTime.UtcNow;
            return affectedKeys;
        }

        /// <summary>
        /// Записать одну запись в хост мастер-модели.
        /// </summary>
        public TransactionStatus SaveOne(ExtStorageRecord record)
        {
            // The flag is set before the transaction starts and cleared in finally, so it covers
            // the whole write, a failed one included.
            DataStorageModificationIsProcessing = true;

            try
            {
                using var t = new Transaction(_doc, Language.GetItem("h8"));
                t.Start();

                var schema = GetOrCreateSchema();
                var existing = FindByKey(record.Key);
                // An existing element for the key is reused, otherwise a new DataStorage is
                // created; either way SetEntity replaces its whole entity.
                var dataStorage = existing ?? DataStorage.Create(_doc);

                var entity = new Entity(schema);
                entity.Set(KeyFieldName, record.Key);
                entity.Set(IsMarkedDoneFieldName, record.IsMarkedDone);
                // Null strings are stored as empty strings; GetLinkRecords turns them back into
                // null through Normalize, while host reads return them as stored.
                entity.Set(WhoMarkedDoneFieldName, record.WhoMarkedDone ?? string.Empty);
                entity.Set(UserCommentFieldName, record.UserComment ?? string.Empty);
                dataStorage.SetEntity(entity);

                DataStorageIds.Add(dataStorage.Id);
                _cache[record.Key] = dataStorage.Id;
                UpdateHostCache(record, dataStorage.Id);

                t.Commit();
                // Returns the status after Commit; an exception leaves the transaction
                // uncommitted, so Revit rolls it back when the using block disposes it, and Error
                // is returned.
                return t.GetStatus();
            }
            catch (Exception)
            {
                return TransactionStatus.Error;
            }
            finally
            {
                DataStorageModificationIsProcessing = false;
            }
        }

        /// <summary>
        /// Прочитать одну запись из хоста по ключу.
        /// </summary>
        public ExtStorageRecord ReadOne(string key)
        {
            // A cached id is used only when the element still exists as a DataStorage with a valid
            // entity; otherwise the stale entry is dropped and the FindByKey scan runs, and its
            // result is cached again.
            if (_cache.TryGetValue(key, out var id))
            {
                if (_doc.GetElement(id) is DataStorage cachedStorage)
                {
                    var entity = cachedStorage.GetEntity(GetOrCreateSchema());
                    if (entity.IsValid())
                    {
                        return MapEntity(entity);
                    }
                }

                _cache.Remove(key);
            }

            var storage = FindByKey(key);
            // Returns null when no host DataStorage holds the key. ReadOne reads the document
            // itself, unlike GetHostRecord, which reads the index.
            if (storage == null)
                return null;

            _cache[key] = storage.Id;
            return MapEntity(storage.GetEntity(GetOrCreateSchema()));
        }

        /// <summary>
        /// Delete clash record by key
        /// </summary>
        /// <param name="key">Clash key</param>
        public void Delete(string key)
        {
            // Same flag handling as SaveOne; exceptions inside the transaction are caught and
            // ignored, Delete returns nothing, and a missing key still commits an empty
            // transaction.
            DataStorageModificationIsProcessing = true;

            try
            {
                try
                {
                    using var t = new Transaction(_doc, Language.GetItem("h9"));
                    t.Start();

                    var storage = FindByKey(key);
                    if (storage != null)
                    {
                        // The id list, the cache and the host index drop the key before the
                        // element itself is deleted.
                        DataStorageIds.Remove(storage.Id);
                        _cache.Remove(key);
                        RemoveFromHostCache(key);
                        _doc.Delete(storage.Id);
                    }

                    t.Commit();
                }
                catch (Exception)
                {
                    // ignore
                }
            }
            finally
            {
                DataStorageModificationIsProcessing = false;
            }
        }

        private static string GetDocumentKey(Document document)
        {
            if (document == null)
                return string.Empty;

            // A saved document is keyed by its full path, and an unsaved one, whose PathName is
            // empty, by its title, for example "Project1"; a null document gives an empty string.
            var path = document.PathName;
            return string.IsNullOrEmpty(path) ? document.Title ?? string.Empty : path;
        }

        private static string Normalize(string value) => string.IsNullOrEmpty(value) ? null : value;

        private DocumentClashRecords AddDocument(
            Document document,
            bool isHost,
            Schema schema,
            ElementFilter storageFilter)
        {
            var record = new DocumentClashRecords(document, GetDocumentKey(document), isHost);
            // ExtensibleStorageFilter narrows the collector to elements carrying an entity of the
            // schema before the DataStorage class filter applies.
            var storages = new FilteredElementCollector(document)
                .WherePasses(storageFilter)
                .OfClass(typeof(DataStorage))
                .Cast<DataStorage>();

            foreach (var storage in storages)
            {
                var entity = storage.GetEntity(schema);
                if (!entity.IsValid())
                    continue;

                var key = entity.Get<string>(KeyFieldName);
                if (string.IsNullOrEmpty(key))
                    continue;

                // If two elements hold the same key (case-insensitively), the one enumerated later
                // overwrites the earlier one in both dictionaries.
                record.Records[key] = MapEntity(entity);
                record.ElementIds[key] = storage.Id;
            }

            record.LastReadUtc = DateTime.UtcNow;
            _documents[record.DocumentKey] = record;

            // For the host, DataStorageIds and _cache are rebuilt from the fresh index so they
            // hold exactly its ids.
            if (isHost)
            {
                DataStorageIds.Clear();
                DataStorageIds.AddRange(record.ElementIds.Values);
                _cache.Clear();
                foreach (var pair in record.ElementIds)
                    _cache[pair.Key] = pair.Value;
            }

            return record;
        }

        private void RemoveFromHostCache(string key)
        {
            var host = Host;
            if (host == null)
                return;

            host.Records.Remove(key);
            host.ElementIds.Remove(key);
        }

        private void UpdateHostCache(ExtStorageRecord record, ElementId elementId)
        {
            var host = Host;
            if (host == null)
                return;

            // A copy is stored, so later edits to the caller's record object do not change the
            // index.
            host.Records[record.Key] = new ExtStorageRecord
            {
                Key = record.Key,
                IsMarkedDone = record.IsMarkedDone,
                WhoMarkedDone = record.WhoMarkedDone,
                UserComment = record.UserComment
            };
            host.ElementIds[record.Key] = elementId;
        }

        private static ExtStorageRecord MapEntity(Entity entity)
        {
            // Field names and types must match those given to SchemaBuilder; the same mapping
            // serves host and linked documents.
            return new ExtStorageRecord
            {
                Key = entity.Get<string>(KeyFieldName),
                IsMarkedDone = entity.Get<bool>(IsMarkedDoneFieldName),
                WhoMarkedDone = entity.Get<string>(WhoMarkedDoneFieldName),
                UserComment = entity.Get<string>(UserCommentFieldName)
            };
        }
    }

    /// <summary>
    /// DocumentClashRecords
    /// </summary>
    public class DocumentClashRecords
    {
        /// <summary>
        /// DocumentClashRecords
        /// </summary>
        /// <param name="document">Revit document: master model or linked document</param>
        /// <param name="documentKey">Document registry key</param>
        /// <param name="isHost">Shows that document is host (master model)</param>
        public DocumentClashRecords(Document document, string documentKey, bool isHost)
        {
            // DataStorageService fills Records and ElementIds under the same keys, both compare
            // keys case-insensitively, and LastReadUtc is set after each read.
            Document = document;
            DocumentKey = documentKey;
            IsHost = isHost;
        }

        /// <summary>
        /// Revit document: master model or linked document
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Document registry key
        /// </summary>
        public string DocumentKey { get; }

        /// <summary>
        /// Shows that document is host (master model)
        /// </summary>
        public bool IsHost { get; }

        /// <summary>
        /// Document records
        /// </summary>
        public Dictionary<string, ExtStorageRecord> Records { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Document record DataStorage element ids
        /// </summary>
        public Dictionary<string, ElementId> ElementIds { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// LastReadUtc
        /// </summary>
        public DateTime LastReadUtc { get; set; }
    }
}
