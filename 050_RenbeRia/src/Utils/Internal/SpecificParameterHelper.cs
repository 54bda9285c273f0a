using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RenbeRia.Utils.Internal
{
    /// <summary>
    /// Специфические параметры: свойства элемента, которых нет среди его параметров (идентификаторы, отметки,
    /// группа, сборка, витраж, семейства, схема зон, системы, документ), под теми именами, которые элементы
    /// выбора имени параметра добавляют в список
    /// </summary>
    internal static class SpecificParameterHelper
    {
        /// <summary>Идентификатор элемента</summary>
        public const string Id = "ID";

        /// <summary>Идентификатор типа элемента</summary>
        public const string TypeId = "TypeID";

        /// <summary>Идентификатор группы элемента</summary>
        public const string Group = "Group";

        /// <summary>Идентификатор сборки элемента</summary>
        public const string Assembly = "Assembly";

        /// <summary>Идентификатор витража панели или импоста</summary>
        public const string Curtain = "Curtain";

        /// <summary>Идентификатор родительского семейства</summary>
        public const string Parent = "Parent";

        /// <summary>Идентификаторы вложенных семейств</summary>
        public const string Nested = "Nested";

        /// <summary>Схема зон</summary>
        public const string AreaScheme = "AreaScheme";

        /// <summary>Отметка низа</summary>
        public const string BottomZ = "BottomZ";

        /// <summary>Отметка верха</summary>
        public const string TopZ = "TopZ";

        /// <summary>Система армирования</summary>
        public const string InRebarSystem = "InRebarSystem";

        /// <summary>Системы MEP</summary>
        public const string InMepSystem = "InMEPSystem";

        /// <summary>Имя документа</summary>
        public const string DocumentTitle = "DocumentTitle";

        private static readonly Dictionary<string, string> DescriptionKeys = new Dictionary<string, string>
        {
            { Id, "sp1" },
            { TypeId, "sp7" },
            { Group, "sp3" },
            { Assembly, "sp4" },
            { Curtain, "sp8" },
            { Parent, "sp9" },
            { Nested, "sp10" },
            { AreaScheme, "sp11" },
            { BottomZ, "sp2" },
            { TopZ, "sp12" },
            { InRebarSystem, "sp13" },
            { InMepSystem, "sp14" },
            { DocumentTitle, "sp5" }
        };

        /// <summary>
        /// Имя - имя специфического параметра
        /// </summary>
        public static bool IsSpecificParameter(string name) => name != null && DescriptionKeys.ContainsKey(name);

        /// <summary>
        /// Описание специфического параметра или пустая строка для обычного
        /// </summary>
        public static string GetDescription(string name) =>
            name != null && DescriptionKeys.TryGetValue(name, out var key)
                ? ModPlusAPI.Language.GetItem("RevitDlls", key)
                : string.Empty;

        /// <summary>
        /// Значения параметра можно собрать из модели (у идентификатора и отметок все значения разные)
        /// </summary>
        public static bool IsValueSearchSupported(string name) => name != Id && name != BottomZ && name != TopZ;

        /// <summary>
        /// Почему значения параметра не собираются
        /// </summary>
        public static string GetValueSearchUnavailableDescription(string name) =>
            string.Format(ModPlusAPI.Language.GetItem("RevitDlls", "sp6"), name);

        /// <summary>
        /// Значение специфического параметра элемента или null
        /// </summary>
        public static string GetValue(Element element, string name)
        {
            switch (name)
            {
                case Id:
                    return element.Id.ToString();
                case TypeId:
                    return IdOrNull(element.GetTypeId());
                case Group:
                    return IdOrNull(element.GroupId);
                case Assembly:
                    return IdOrNull(element.AssemblyInstanceId);
                case Curtain:
                    return element is FamilyInstance { Host: Wall { CurtainGrid: not null } wall } ? wall.Id.ToString() : null;
                case Parent:
                    return (element as FamilyInstance)?.SuperComponent?.Id.ToString();
                case Nested:
                    return element is FamilyInstance familyInstance && familyInstance.GetSubComponentIds() is { Count: > 0 } ids
                        ? string.Join(", ", ids)
                        : null;
                case AreaScheme:
                    return (element as Area)?.AreaScheme?.Name;
                case BottomZ:
                case TopZ:
                    var box = element.get_BoundingBox(null);
                    return box == null
                        ? null
                        : ((long)System.Math.Round((name == TopZ ? box.Max.Z : box.Min.Z).FtToMm())).ToString();
                case InRebarSystem:
                    return element is RebarInSystem rebarInSystem ? IdOrNull(rebarInSystem.SystemId) : null;
                case InMepSystem:
                    var systems = element.GetConnectorManager()?.Connectors.OfType<Connector>()
                        .Where(c => c.MEPSystem != null)
                        .Select(c => c.MEPSystem.Name)
                        .Distinct()
                        .ToList();
                    return systems is { Count: > 0 } ? string.Join(", ", systems) : null;
                case DocumentTitle:
                    return element.Document.Title;
                default:
                    return null;
            }
        }

        private static string IdOrNull(ElementId id) =>
            id == null || id == ElementId.InvalidElementId ? null : id.ToString();
    }
}
