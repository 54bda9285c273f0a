using Autodesk.Revit.DB;

namespace evtaFen.Utils
{
    /// <summary>
    /// Расширения параметров
    /// </summary>
    public static class ParameterExtensions
    {
        /// <summary>
        /// Параметр многострочного текста
        /// </summary>
        public static bool IsMultiline(this Parameter parameter) =>
            parameter.Definition?.GetDataType() == SpecTypeId.String.MultilineText;
    }
}
