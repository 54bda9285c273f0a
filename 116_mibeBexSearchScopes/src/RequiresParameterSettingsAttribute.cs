using System;

namespace mibeBex.SearchScopes
{
	/// <summary>
	/// Аннотация для класса, указывающая, что данная область поиска требует ввода имени, GUID или ID параметра для поиска 
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RequiresParameterSettingsAttribute : Attribute
	{
	}
}
