/*
 * Describes the plugin to the ModPlus host: a free Revit command named mprViewTemplateManager. It
 * names its entry class Command and its availability class CommandAvailability as strings, with no
 * sub-commands or sub-plugins. The strings must stay in step with those types' full names if
 * either is renamed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprViewTemplateManager
{
/// <summary>
/// Class for ModPlus connection with Revit
/// </summary>
public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static ModPlusConnector _instance;

	/// <summary>
	/// Created on the first read and then reused; MainWindow reads it to get its localized title.
	/// </summary>
	public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

	/// <inheritdoc />
	public SupportedProduct SupportedProduct => SupportedProduct.Revit;

	/// <inheritdoc />
	public string Name => "mprViewTemplateManager";

	/// <inheritdoc />
	public string Price => "0";

	/// <inheritdoc />
	public string AvailProductExternalVersion => "2024";

	/// <inheritdoc />
	public string FullClassName => "mprViewTemplateManager.Command";

	/// <inheritdoc />
	public bool CanAddToRibbon => true;

	/// <inheritdoc />
	public string ToolTipHelpImage => string.Empty;

	/// <inheritdoc />
	public List<string> SubPluginsNames => new List<string>();

	/// <inheritdoc />
	public List<string> SubHelpImages => new List<string>();

	#region IRibbonSettings

	/// <inheritdoc />
	public List<string> SubClassNames => new List<string>();

	/// <inheritdoc />
	public string AvailabilityClassName => "mprViewTemplateManager.CommandAvailability";

	/// <inheritdoc />
	public List<string> AvailabilityClassNameForSubCommands => new List<string>();

	/// <inheritdoc />
	public bool BuildOnlySubCommands => false;

	#endregion
}
}
