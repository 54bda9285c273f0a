namespace ModPlusAPI.RegistryData
{
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Меню (CUI) ModPlus в продукте, настроенное в конфигураторе: раздел Adaptation\{продукт} раздела
    /// ModPlus. Каждая группа меню - параметр "Group:{имя группы}" с ее XML; параметры реестра не упорядочены,
    /// поэтому порядок групп хранит параметр "Order": имена групп по одному в строке. Пустой "Order" -
    /// меню не настроено
    /// </summary>
    public static class Adaptation
    {
        private const string OrderName = "Order";

        /// <summary>
        /// Меню продукта: корневой элемент с именем продукта и группами (элементы "Group"). Если меню не
        /// настроено - корневой элемент без групп
        /// </summary>
        /// <param name="productName">Имя продукта ("AutoCAD", "Revit")</param>
        public static XElement GetCuiAsXElement(string productName)
        {
            var subKey = GetSubKey(productName);
            var root = new XElement(productName);
            foreach (var groupName in RegistryUtils.GetValue(subKey, OrderName)
                         .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    var group = XElement.Parse(RegistryUtils.GetValue(subKey, GroupValueName(groupName)));
                    if (group.Name == "Group")
                        root.Add(group);
                }
                catch (XmlException)
                {
                    // a group whose value is missing or damaged is left out
                }
            }

            return root;
        }

        /// <summary>
        /// Сохранить меню продукта
        /// </summary>
        /// <param name="productName">Имя продукта ("AutoCAD", "Revit")</param>
        /// <param name="cui">Меню: элементы "Group" с атрибутом "GroupName", имена групп различны</param>
        public static void SaveCuiFromXElement(string productName, XElement cui)
        {
            var subKey = GetSubKey(productName);
            var groups = cui.Elements("Group").ToList();
            foreach (var group in groups)
                RegistryUtils.SetValue(subKey, GroupValueName((string)group.Attribute("GroupName")), group.ToString(SaveOptions.DisableFormatting));
            RegistryUtils.SetValue(subKey, OrderName, string.Join("\n", groups.Select(g => (string)g.Attribute("GroupName"))));
        }

        private static string GroupValueName(string groupName) => "Group:" + groupName;

        private static string GetSubKey(string productName) => $@"Adaptation\{productName}";
    }
}
