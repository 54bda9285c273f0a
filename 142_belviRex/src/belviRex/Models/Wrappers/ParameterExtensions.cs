using System;

namespace belviRex.Models.Wrappers
{
    /// <summary>Extensions for <see cref="IParameter" /></summary>
    internal static class ParameterExtensions
    {
        /// <summary>Get parameter value as or as value string</summary>
        /// <param name="parameter">Instance of <see cref="IParameter" /></param>
        /// <param name="asValueString">True - as value string, False - as value</param>
        public static string ReadValue(this IParameter parameter, bool asValueString)
        {
            // A missing parameter gives null, while a present one with no value gives an empty
            // string, so callers can tell the two apart.
            if (parameter == null)
                return null;

            string value = asValueString ? parameter.AsValueString : parameter.Value;

            return value ?? string.Empty;
        }

        /// <summary>Проверка параметра на "для записи"</summary>
        /// <returns>Если объект <see cref="EmptyReferenceParameter" />, то генерируется исключение</returns>
        public static IParameter ForWrite(this IParameter parameter)
        {
            // Writing through an empty reference fails loudly with its own message instead of
            // silently doing nothing.
            if (parameter is EmptyReferenceParameter emptyReferenceParameter)
                throw new Exception(emptyReferenceParameter.WriteErrorMessage);
            
            return parameter;
        }
    }
}
