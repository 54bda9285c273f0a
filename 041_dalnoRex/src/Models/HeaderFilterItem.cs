/*
 * Filter entry with a display name and a list of source table parameters that starts with the one
 * passed in. It has two check flags that both start true and are stored and notified separately.
 */
namespace dalnoRex.Models;

using System.Collections.Generic;
using ModPlusAPI.Mvvm;
using ParameterModels;

public class HeaderFilterItem : ObservableObject
{
	private bool _isChecked = true;

	private bool _isTempChecked = true;

	public HeaderFilterItem(
		string displayName,
		BaseTableParameter initItem)
	{
		DisplayName = displayName;
		SourceCollection = new List<BaseTableParameter>(1) { initItem };
	}

	public string DisplayName { get; }

	public bool IsChecked
	{
		get => _isChecked;
		set
		{
			if (_isChecked == value)
				return;
			_isChecked = value;
			OnPropertyChanged();
		}
	}

	public bool IsTempChecked
	{
		get => _isTempChecked;
		set
		{
			if (value == _isTempChecked)
				return;
			_isTempChecked = value;
			OnPropertyChanged();
		}
	}

	public List<BaseTableParameter> SourceCollection { get; }

	public override string ToString() => DisplayName;
}
