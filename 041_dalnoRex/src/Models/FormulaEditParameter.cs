/*
 * Carries a family parameter's name and data type label for a formula editor list. It can be built
 * from any of four parameter representations, and has a visibility flag that notifies only on
 * change.
 */
namespace dalnoRex.Models;

using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class FormulaEditParameter : ObservableObject
{
	private bool _isVisible = true;

	public FormulaEditParameter(ParameterModels.Editor.FamilyParameterWrapper familyParameterWrapper)
	{
		Name = familyParameterWrapper.Name;
		// If the spec label lookup throws, a localized fallback label is used instead. The other
		// constructors that query Revit use the same fallback.
		try
		{
			DataTypeLabel = LabelUtils.GetLabelForSpec(familyParameterWrapper.FamilyParameter.Definition.GetDataType());
		}
		catch
		{
			DataTypeLabel = Language.GetItem("t25");
		}
	}

	public FormulaEditParameter(ParameterModels.Create.CreateFamilyParameter familyParameter)
	{
		Name = familyParameter.Name;
		try
		{
			DataTypeLabel = LabelUtils.GetLabelForSpec(familyParameter.DataType.DataType);
		}
		catch
		{
			DataTypeLabel = Language.GetItem("t25");
		}
	}

	public FormulaEditParameter(ParameterModels.Edit.EditFamilyParameter familyParameter)
	{
		Name = familyParameter.Name;
		// This source already carries a label, so no Revit lookup is needed.
		DataTypeLabel = familyParameter.DataTypeLabel;
	}

	public FormulaEditParameter(FamilyParameter familyParameter)
	{
		Name = familyParameter.Definition.Name;
		try
		{
			DataTypeLabel = LabelUtils.GetLabelForSpec(familyParameter.Definition.GetDataType());
		}
		catch
		{
			DataTypeLabel = Language.GetItem("t25");
		}
	}

	public string Name { get; }

	public string DataTypeLabel { get; }

	public bool IsVisible
	{
		get => _isVisible;
		set
		{
			if (_isVisible == value)
				return;
			_isVisible = value;
			OnPropertyChanged();
		}
	}
}
