using Autodesk.Revit.DB;

namespace fenlaLor.Utils
{
    /// <summary>Методы для работы с параметрами</summary>
    public static class ParameterUtils
    {
        /// <summary>Сравнение параметра с другим параметром</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="builtInParameter">Встроенный параметр, для которого сравниваем</param>
        public static bool Is(this Parameter parameter, BuiltInParameter builtInParameter)
        {
            // The cast throws for a shared or project parameter whose definition is not an
            // internal one.
            return ((InternalDefinition)parameter.Definition).BuiltInParameter == builtInParameter;
        }
    }
}
