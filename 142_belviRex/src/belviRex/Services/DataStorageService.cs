/*
 * Stores one string of link type ids in the document through Revit extensible storage and reads it
 * back. Save and Load find the holding DataStorage element with GetDataStorage, which scans the
 * DataStorage elements for one that carries an entity of the schema from GetSchema. That schema is
 * identified by a fixed Guid and built when it is first needed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;

namespace belviRex.Services
{
    /// <summary>
    /// Сервис по работе с сохранением/загрузкой данных во внутренние хранилища Revit
    /// </summary>
    public class DataStorageService
    {
        private const string FieldName = "FilterLinkTypeIds";

        /// <summary>
        /// Сохранить данные
        /// </summary>
        /// <param name="doc"><see cref="Document"/></param>
        /// <param name="linkTypeIds">Строка с данными ввиде перечисления через разделитель</param>
        public void Save(Document doc, string linkTypeIds)
        {
            // Save opens its own transaction, so it must be called while no other transaction is
            // open on the document.
            using (var t = new Transaction(doc, "Save link type ids"))
            {
                t.Start();

                // The first storage element already holding this schema is reused; a new one is
                // created only when none exists.
                var dataStorage = GetDataStorage(doc);
                if (dataStorage == null)
                    dataStorage = DataStorage.Create(doc);

                var entity = new Entity(GetSchema());
                entity.Set(FieldName, linkTypeIds);
                // Setting the entity replaces any earlier stored value of this schema on the
                // element.
                dataStorage.SetEntity(entity);

                t.Commit();
            }
        }

        /// <summary>
        /// Загрузить данные
        /// </summary>
        /// <param name="doc"><see cref="Document"/></param>
        /// <returns></returns>
        public string Load(Document doc)
        {
            var dataStorage = GetDataStorage(doc);
            var entity = dataStorage?.GetEntity(GetSchema());
            if (entity != null)
            {
                var linkTypeIds = entity.Get<string>(FieldName);
                if (!string.IsNullOrEmpty(linkTypeIds))
                {
                    return linkTypeIds;
                }
            }

            // No storage, no entity or an empty stored value all return an empty string, never
            // null.
            return string.Empty;
        }

        private Schema GetSchema()
        {
            var guid = new Guid("475aa625-1324-475d-a649-13e6794a6b60");
            var schema = Schema.Lookup(guid);
            // A registered schema is reused only if both its name and its field match; otherwise a
            // schema is built with the same Guid.
            if (schema != null &&
                schema.SchemaName == "ModPlus_Parametrization_FilterLinkTypeIds" &&
                schema.GetField(FieldName) != null)
                return schema;

            var builder = new SchemaBuilder(guid);
            builder.SetSchemaName("ModPlus_Parametrization_FilterLinkTypeIds");
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }

        private DataStorage GetDataStorage(Document doc)
        {
            var dataStorages = new FilteredElementCollector(doc)
                .OfClass(typeof(DataStorage))
                .OfType<DataStorage>();
            foreach (var dataStorage in dataStorages)
            {
                var entity = dataStorage.GetEntity(GetSchema());
                if (entity != null && entity.IsValid())
                    return dataStorage;
            }

            return null;
        }
    }
}
