/*
 * Builds condition-table column objects by reflection. It looks for every non-abstract type in
 * this assembly that implements IConditionTableColumn and instantiates it through its
 * parameterless constructor. Get restores one stored column by name and caption, and GetAll yields
 * one fresh instance of each column kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace dorsaNix.Models.ConditionTableColumns
{
    internal static class ConditionTableColumnsFactory
    {
        public static IConditionTableColumn Get(string columnName, string caption)
        {
            // Digits and hyphens are stripped to recover the class name. For example,
            // "AreaMinCCol-2" becomes "AreaMinCCol", so repeated columns can share a class. A
            // class whose name contains a digit or hyphen can therefore never be matched here.
            string name = Regex.Replace(columnName, @"[\d-]", string.Empty);
            // First throws InvalidOperationException when no type matches the stripped name.
            // CreateInstance fails for a type without a parameterless constructor.
            IConditionTableColumn condition = (IConditionTableColumn)Activator.CreateInstance(typeof(ConditionTableColumnsFactory).Assembly
                .GetTypes().Where(t => !t.IsAbstract && t.GetInterfaces().Contains(typeof(IConditionTableColumn))).First(t => t.Name == name));
            // The unstripped name is kept, so each repeated column keeps its own data-table column
            // name.
            condition.ColumnName = columnName;
            condition.Caption = caption;
            return condition;
        }

        public static IEnumerable<IConditionTableColumn> GetAll()
        {
            // The query is lazy, so each enumeration of the result creates new instances. Their
            // ColumnName and Caption are not set here.
            return typeof(ConditionTableColumnsFactory).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetInterfaces().Contains(typeof(IConditionTableColumn))).Select(Activator.CreateInstance)
                .Select(o => (IConditionTableColumn)o);
        }
    }
}
