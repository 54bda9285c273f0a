using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RenbeRia.Utils.Internal
{
    /// <summary>
    /// Специфические параметры: свойства элемента, которых нет среди его параметров (идентификатор,
    /// отметка, группа, сборка, документ), под именами в квадратных скобках
    /// </summary>
    internal static class SpecificParameterHelper
    {
        private static readonly Dictionary<string, string> DescriptionKeys = new Dictionary<string, string>
        {
            { "[Id]", "sp1" },
            { "ID", "sp1" },
            { "[Z]", "sp2" },
            { "[Group]", "sp3" },
            { "[Assembly]", "sp4" },
            { "[Document]", "sp5" }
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
        /// Значения параметра можно собрать из модели (у идентификатора и отметки все значения разные)
        /// </summary>
        public static bool IsValueSearchSupported(string name) => name != "[Id]" && name != "ID" && name != "[Z]";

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
                case "[Id]":
                case "ID":
                    return element.Id.ToString();
                case "[Z]":
                    return element.Location switch
                    {
                        LocationPoint point => ((long)System.Math.Round(point.Point.Z.FtToMm())).ToString(),
                        LocationCurve curve => ((long)System.Math.Round(curve.Curve.GetEndPoint(0).Z.FtToMm())).ToString(),
                        _ => null
                    };
                case "[Group]":
                    return element.Document.GetElement(element.GroupId)?.Name;
                case "[Assembly]":
                    return element.Document.GetElement(element.AssemblyInstanceId)?.Name;
                case "[Document]":
                    return element.Document.Title;
                default:
                    return null;
            }
        }
    }
}
