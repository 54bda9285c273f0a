/*
 * Selectable, searchable entry for a Revit data type spec, with its display name and a category
 * guessed by an extension method.
 */
namespace dalnoRex.Models;

using System;
using Abstractions;
using Autodesk.Revit.DB;
using Extensions;
using ModPlusAPI.Mvvm;

public class ParameterDataTypeModel : ObservableObject, ISearchableItem, IComparable<ParameterDataTypeModel>
{
	private bool _isVisible = true;

	public ParameterDataTypeModel(ForgeTypeId dataType)
	{
		DisplayName = dataType.GetDisplayName();
		DataType = dataType;
		Category = dataType.GuessCategory();
	}

	public string DisplayName { get; }

	public string Category { get; }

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

	public ForgeTypeId DataType { get; }

	public bool IsImage => DataType == SpecTypeId.Reference.Image;

	public override string ToString() => DisplayName;

	/// <summary>
	/// Orders by display name, then by category, both compared ordinally. A null other sorts before
	/// this one.
	/// </summary>
	public int CompareTo(ParameterDataTypeModel other)
	{
		if (ReferenceEquals(this, other))
			return 0;

		if (other is null)
			return 1;

		var compare = string.Compare(DisplayName, other.DisplayName, StringComparison.Ordinal);
		return compare != 0 ? compare : string.Compare(Category, other.Category, StringComparison.Ordinal);
	}
}
