namespace miveNix.Services.Failures.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Поисковик встроенных в Revit ошибок и предупреждений по GUID
    /// </summary>
    internal static class BuiltInFailureSearcher
    {
        /// <summary>
        /// Поиск полных наименований встроенных ошибок Revit
        /// <para>PassedAnalyticalElementPoarameterChecks.ElementPassedAnalyticalCheck</para>
        /// <para>PassedAnalyticalElementPoarameterChecks.PassedAnalyticalElementPropertyCheck</para>
        /// <para>PassedAnalyticalElementPoarameterChecks.PassedAnalyticalElementPropertyValueCheck</para>
        /// </summary>
        /// <param name="targetGuid">Идентификатор, по которому выполняется поиск</param>
        /// <returns>Список наименований найденных элементов</returns>
        public static List<string> FindBuiltInFailureNames(Guid targetGuid)
        {
            // The result is a list because the same GUID can be found under several names. An
            // unknown GUID gives an empty list.
            var names = new List<string>();

            // BuiltInFailures is a flat collection of nested static classes
            // each containing a property of type FailureDefinitionId.
            Type rootType = typeof(BuiltInFailures);

            // Iterate over all nested classes
            Type[] nestedTypes = rootType.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);

            foreach (Type nestedType in nestedTypes)
            {
                // Iterate over static public properties
                PropertyInfo[] properties = nestedType.GetProperties(BindingFlags.Static | BindingFlags.Public);

                foreach (PropertyInfo property in properties)
                {
                    // Ensure the property is of the expected type
                    if (property.PropertyType != typeof(FailureDefinitionId))
                    {
                        continue;
                    }

                    // Any failure to read one property is swallowed so that the search carries on
                    // with the remaining properties.
                    try
                    {
                        // Retrieve the FailureDefinitionId value
                        var failureDefinitionId = property.GetValue(null) as FailureDefinitionId;

                        if (failureDefinitionId == null)
                        {
                            continue;
                        }

                        // Compare GUID
                        if (failureDefinitionId.Guid == targetGuid)
                        {
                            // The result name is made from the nested type's full name plus the
                            // property name.
                            string fullName = nestedType.FullName + "." + property.Name;
                            names.Add(fullName);
                        }
                    }
                    catch (Exception)
                    {
                        // Silent by design: diagnostic helper must never throw.
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Поиск встроенных ошибок для заданного GUID без вывода результатов
        /// </summary>
        /// <param name="targetGuid">Идентификатор, по которому выполняется поиск</param>
        public static void TraceBuiltInFailureSearch(Guid targetGuid)
        {
            // The result is discarded, so this method has no visible effect apart from running the
            // search.
            FindBuiltInFailureNames(targetGuid);
        }
    }
}
