namespace mprColorizer.Extensions
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Параметры элементов
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Параметр экземпляра с этим именем, а если его нет - параметр типа элемента
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="parameterName">Имя параметра</param>
        public static Parameter GetParameterFromInstanceOrType(this Element element, string parameterName)
        {
            return element.LookupParameter(parameterName) ??
                   element.Document?.GetElement(element.GetTypeId())?.LookupParameter(parameterName);
        }
    }
}
