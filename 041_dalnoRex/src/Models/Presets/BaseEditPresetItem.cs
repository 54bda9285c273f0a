/*
 * Serializable base for saved edit-parameter entries. It copies a parameter's identity, data type
 * texts and its actions as DTOs.
 */
namespace dalnoRex.Models.Presets;

using System;
using System.Collections.Generic;
using System.Linq;
using EditActions;
using ParameterModels.Edit;
using System.Xml.Serialization;

/// <summary>
/// XmlInclude lets XmlSerializer write and read both derived item types through this base type.
/// </summary>
[XmlInclude(typeof(EditInFamiliesPresetItem))]
[XmlInclude(typeof(EditInProjectPresetItem))]
public abstract class BaseEditPresetItem
{
	/// <summary>
	/// Parameterless constructor used when XML deserialization builds the derived items.
	/// </summary>
	protected BaseEditPresetItem()
	{
	}

	protected BaseEditPresetItem(EditBaseParameter parameter)
	{
		Guid = parameter.Guid;
		Name = parameter.Name;
		DataType = parameter.DataTypeLabel;
		DataTypeString = parameter.DataTypeString;
		ActionDtos = parameter.Actions.Select(a => a.GetDto()).ToList();
	}

	public Guid Guid { get; set; }

	public string Name { get; set; }

	public string DataType { get; set; }

	public string DataTypeString { get; set; }

	public List<ActionDto> ActionDtos { get; set; }
}
