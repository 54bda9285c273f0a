/*
 * Selectable, searchable entry for a Revit parameter group, sorted by display name using an
 * ordinal comparison.
 */
namespace dalnoRex.Models;

using System;
using Abstractions;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class ParameterGroupModel : ObservableObject, ISearchableItem, IComparable<ParameterGroupModel>
{
	private bool _isVisible = true;

    public string DisplayNameAlternateVersion { get; } = string.Empty;

    public ParameterGroupModel(ForgeTypeId parameterGroup)
	{
		// A null group stands for no group: it gets an empty type id and localized names. Only
		// this case sets the alternate display name.
		if (parameterGroup == null)
		{
			ParameterGroup = new ForgeTypeId(string.Empty);
			DisplayName = Language.GetItem("t29");
			DisplayNameAlternateVersion = Language.GetItem("t134");
		}
		else
		{
			ParameterGroup = parameterGroup;
			DisplayName = LabelUtils.GetLabelForGroup(parameterGroup);
		}
	}

	public ForgeTypeId ParameterGroup { get; }

	public string DisplayName { get; }

	public string Category => "No category";

	public bool IsVisible
	{
		get => _isVisible;
		set
		{
			if (value == _isVisible)
				return;
			_isVisible = value;
			OnPropertyChanged();
		}
	}

	public override string ToString() => DisplayName;

	/// <summary>
	/// Matching compares TypeId strings, so the no-group model matches any id whose TypeId is
	/// empty.
	/// </summary>
	public bool EqualTo(ForgeTypeId groupTypeId) =>
		ParameterGroup.TypeId == groupTypeId.TypeId;

	public int CompareTo(ParameterGroupModel other)
	{
		if (ReferenceEquals(this, other))
			return 0;

		if (other is null)
			return 1;

		return string.Compare(DisplayName, other.DisplayName, StringComparison.Ordinal);
	}
}
