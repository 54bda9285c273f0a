/*
 * Holds a Revit family with check and visibility flags. Each flag raises a change notification
 * only when its value actually changes, and the owning category listens to these.
 */
namespace dalnoRex.Models;

using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

public class ProjectBrowserFamily : ObservableObject
{
	private bool _isChecked;
	private bool _isVisible = true;

	public ProjectBrowserFamily(Family family)
	{
		Family = family;
		Name = family.Name;
	}

	public Family Family { get; }

	public string Name { get; }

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
