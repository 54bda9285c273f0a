namespace mibeBex.SearchScopes;

using System;

/// <summary>
/// Поисковые области с таким атрибутом - требуют заполнения данных о параметрах
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RequiresParameterSettingsAttribute : Attribute
{
    
}
