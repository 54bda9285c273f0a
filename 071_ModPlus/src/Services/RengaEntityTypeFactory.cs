/*
 * Builds the data shown for Renga entity types. One method turns each public static Guid property
 * of EntityTypes into a RengaEntityType. The other takes one sample object per requested type and
 * collects the names of its properties, parameters and quantities. Both are lazy iterators, so no
 * work happens until the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModPlus.Controls;
using ModPlus.Helpers;
using Renga;

namespace ModPlus.Services
{
    public class RengaEntityTypeFactory
    {
        public IEnumerable<RengaEntityType> GetRengaEntityTypes()
        {
            var type = typeof(EntityTypes);
            // Reflection reads the public static Guid properties, and the property name becomes
            // the display name.
            foreach ((string Name, Guid Guid) element in type.GetProperties(BindingFlags.Public | BindingFlags.Static)
                         .Where(p => p.PropertyType == typeof(Guid))
                         .Select(p => (p.Name, (Guid)p.GetValue(null))))
            {
                string name = element.Name;
                var guid = element.Guid;

                // The undefined type is skipped, so it never appears as a choice.
                if (guid == Renga.EntityTypes.UndefinedObject)
                    continue;

                yield return new RengaEntityType(guid, name);
            }
        }

        public IEnumerable<EntityTypeAttributesItem> SearchEntityTypeAttributesItems(
            Application rengaApplication,
            IEnumerable<Guid> entityTypeIds)
        {
            // Read once and reused for every requested type.
            var quantityIds = new List<Guid>(typeof(Quantities)
                .GetProperties()
                .Select(p => (Guid)p.GetValue(null)));

            // Materialized once because the same list, holding objects of the main model and its
            // assemblies, is searched for each requested type.
            var modelObjects = rengaApplication
                .GetModelObjects()
                .ToList();

            foreach (var entityTypeId in entityTypeIds)
            {
                // Only the first object of the type is sampled; a type with no object in the
                // project yields no item.
                var modelObject = modelObjects.FirstOrDefault(o => o.ObjectType == entityTypeId);

                if (modelObject != null)
                {
                    var properties = new List<DisplayAttribute>();
                    var parameters = new List<DisplayAttribute>();
                    var quantities = new List<DisplayAttribute>();

                    var propertyContainer = modelObject.GetProperties();
                    var guidCollection = propertyContainer.GetIds();
                    for (var j = 0; j < guidCollection.Count; j++)
                    {
                        var property = propertyContainer.Get(guidCollection.Get(j));
                        properties.Add(new DisplayAttribute(property.Name));
                    }

                    var parameterContainer = modelObject.GetParameters();
                    guidCollection = parameterContainer.GetIds();
                    for (var j = 0; j < guidCollection.Count; j++)
                    {
                        var parameter = parameterContainer.Get(guidCollection.Get(j));
                        // Parameters are named by their definition text.
                        parameters.Add(new DisplayAttribute(parameter.Definition.Text));
                    }

                    var quantityContainer = modelObject.GetQuantities();
                    foreach (var quantityId in quantityIds)
                    {
                        var quantity = quantityContainer.Get(quantityId);
                        // A quantity is listed only when the object returns it with a defined
                        // type.
                        if (quantity == null || quantity.Type == QuantityType.QuantityType_Undefined)
                            continue;

                        quantities.Add(new DisplayAttribute(Localization.RengaQuantity(quantityId)));
                    }

                    yield return new EntityTypeAttributesItem(new RengaEntityType(entityTypeId), properties, parameters, quantities);
                }
            }
        }
    }
}
