using System;
using System.Diagnostics.CodeAnalysis;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Расширения для типов <see cref="IParameter"/>
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal static class ParameterExtensions
    {
        /// <summary>
        /// Чтение значения параметра
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="asValueString"></param>
        /// <returns></returns>
        public static string ReadValue(this IParameter parameter, bool asValueString)
        {
            // A missing parameter reads as null, while an existing parameter with no value reads
            // as an empty string, so callers can tell the two apart.
            if (parameter == null)
                return null;

            return (asValueString ? parameter.AsValueString : parameter.Value) ?? string.Empty;
        }

        /// <summary>
        /// Для записи
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static IParameter ForWrite(this IParameter parameter)
        {
            // An EmptyReferenceParameter may be read but not written. Requesting it for writing
            // throws with its own WriteErrorMessage before anything is changed.
            return parameter is EmptyReferenceParameter erp
                ? throw new Exception(erp.WriteErrorMessage)
                : parameter;
        }
    }
}
