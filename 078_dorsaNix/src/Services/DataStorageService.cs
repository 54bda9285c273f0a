/*
 * Saves and loads a list of MappedParameterData in the Revit document as JSON text, stored in a
 * single string field of an extensible-storage entity attached to a DataStorage element. Save and
 * Load both locate that element through GetDataStorage, which looks for a DataStorage carrying an
 * entity of the schema returned by GetSchema. Save opens and commits its own transaction, so the
 * document must allow a new transaction when it is called.
 */
namespace dorsaNix.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Models;
using ModPlusAPI;
using Newtonsoft.Json;

/// <summary>
/// Сервис хранения данных в модели
/// </summary>
public class DataStorageService
{
    private const string FieldName = "MappedParametersData";

    public void Save(Document doc, List<MappedParameterData> mappedParameters)
    {
        using var t = new Transaction(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: Save mapped parameters");
        t.Start();

        // Reusing a DataStorage that already has the entity keeps the data on one element. A new
        // element is created only when none is found.
        var dataStorage = GetDataStorage(doc) ?? DataStorage.Create(doc);

        var entity = new Entity(GetSchema());
        entity.Set(FieldName, JsonConvert.SerializeObject(mappedParameters));
        // SetEntity replaces any entity of the same schema already on the element, so each save
        // overwrites the previous list.
        dataStorage.SetEntity(entity);

        t.Commit();
    }

    public List<MappedParameterData> Load(Document doc)
    {
        var dataStorage = GetDataStorage(doc);
        var entity = dataStorage?.GetEntity(GetSchema());
        if (entity != null)
        {
            var s = entity.Get<string>(FieldName);
            if (!string.IsNullOrEmpty(s))
            {
                // JSON text "null" deserializes to null, so the fallback returns an empty list
                // instead.
                return JsonConvert.DeserializeObject<List<MappedParameterData>>(s) ?? [];
            }
        }

        // Reached when there is no storage element, no entity, or an empty field value.
        return [];
    }

    /// <summary>
    /// Accepts an existing schema under either GUID only if its name matches and it has the string
    /// field. Otherwise it builds a new schema under the second GUID.
    /// </summary>
    private Schema GetSchema()
    {
        var schemaGuid = new Guid("dbf342ab-f4fd-4bf7-835e-9576d24a733b");
        var schema = Schema.Lookup(schemaGuid);
        if (schema != null && schema.SchemaName == "ModPlus_ApartmentBuildingLayout_MappedParameters" &&
            schema.GetField(FieldName) != null)
            return schema;
        schemaGuid = new Guid("1478e420-a42f-4a07-912e-ed63b861c576");
        schema = Schema.Lookup(schemaGuid);
        if (schema != null && schema.SchemaName == "ModPlus_ApartmentBuildingLayout_MappedParameters" &&
            schema.GetField(FieldName) != null)
            return schema;

        SchemaBuilder builder = new (schemaGuid);
        builder.SetSchemaName("ModPlus_ApartmentBuildingLayout_MappedParameters");
        builder.AddSimpleField(FieldName, typeof(string));
        return builder.Finish();
    }

    private DataStorage GetDataStorage(Document doc)
    {
        IEnumerable<DataStorage> dataStorages = new FilteredElementCollector(doc)
            .OfClass(typeof(DataStorage))
            .OfType<DataStorage>();

        foreach (DataStorage dataStorage in dataStorages)
        {
            // GetSchema runs again for each candidate element. The first element with a valid
            // entity wins.
            Entity entity = dataStorage.GetEntity(GetSchema());

            if (entity != null && entity.IsValid())
                return dataStorage;
        }

        return null;
    }
}
