namespace ModPlus.Helpers
{
    using System;
    using System.Linq;
    using System.Reflection;
    using ModPlusAPI;
    using Renga;

    /// <summary>
    /// Локализованные имена типов объектов и расчетных характеристик Renga. Ключ элемента языка
    /// (узел "RengaDlls") - имя свойства типа в <see cref="EntityTypes"/> или <see cref="Quantities"/>;
    /// без перевода показывается само имя свойства
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Имя типа объекта модели
        /// </summary>
        /// <param name="typeId">Тип объекта (<see cref="IModelObject.ObjectType"/>)</param>
        public static string RengaObjectType(Guid typeId) =>
            RengaObjectType(typeId, GetPropertyName(typeof(EntityTypes), typeId));

        /// <summary>
        /// Имя типа объекта модели по имени его свойства в <see cref="EntityTypes"/>
        /// </summary>
        /// <param name="typeId">Тип объекта</param>
        /// <param name="propertyName">Имя свойства типа в <see cref="EntityTypes"/></param>
        public static string RengaObjectType(Guid typeId, string propertyName) =>
            string.IsNullOrEmpty(propertyName) ? typeId.ToString() : Localize(propertyName);

        /// <summary>
        /// Имя расчетной характеристики
        /// </summary>
        /// <param name="quantityId">Характеристика (одно из свойств <see cref="Quantities"/>)</param>
        public static string RengaQuantity(this Guid quantityId)
        {
            var propertyName = GetPropertyName(typeof(Quantities), quantityId);
            return string.IsNullOrEmpty(propertyName) ? quantityId.ToString() : Localize(propertyName);
        }

        private static string Localize(string key)
        {
            var item = Language.GetItem("RengaDlls", key);
            return string.IsNullOrEmpty(item) ? key : item;
        }

        private static string GetPropertyName(Type type, Guid id) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(p => p.PropertyType == typeof(Guid) && (Guid)p.GetValue(null) == id)?.Name;
    }
}
