/*
 * Tree node for one Revit category that holds its families, with a three-state check box kept in
 * step with them. Checking the category pushes the value down to its visible families, and each
 * family's check change recomputes the category state. The category stays visible while any of its
 * families is visible.
 */
namespace dalnoRex.Models;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

public class ProjectBrowserCategory : ObservableObject
{
	private readonly Category _category;
	private readonly List<ProjectBrowserFamily> _families;

	private bool _isExpanded;
	private bool? _isChecked = false;
	private bool _isVisible = true;

	public ProjectBrowserCategory(Category category)
	{
		_category = category;
		_families = new List<ProjectBrowserFamily>();
		Families = new ReadOnlyCollection<ProjectBrowserFamily>(_families);
		Name = category.Name;
	}

	public string Name { get; }

	public ReadOnlyCollection<ProjectBrowserFamily> Families { get; }

	public bool? IsChecked
	{
		get => _isChecked;
		set
		{
			if (_isChecked == value)
				return;
			// An indeterminate value coming from the UI is treated as unchecked, so a click never
			// leaves the box in the mixed state.
			if (value == null)
				value = false;
			_isChecked = value;
			OnPropertyChanged();

			foreach (var family in _families.Where(f => f.IsVisible))
			{
				// The handler is detached while each family changes, so the category does not
				// recompute its own state mid-loop. Hidden families keep their check.
				family.PropertyChanged -= FamilyOnPropertyChanged;
				family.IsChecked = value.Value;
				family.PropertyChanged += FamilyOnPropertyChanged;
			}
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

	public bool IsExpanded
	{
		get => _isExpanded;
		set
		{
			if (_isExpanded == value)
				return;
			_isExpanded = value;
			OnPropertyChanged();
		}
	}

	public void Add(ProjectBrowserFamily family)
	{
		family.PropertyChanged += FamilyOnPropertyChanged;
		_families.Add(family);
	}

	public bool MatchCategory(ProjectBrowserFamily family) => _category.Id == family.Family.FamilyCategory.Id;

	private void FamilyOnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(ProjectBrowserFamily.IsChecked))
		{
			// The field is set directly so the setter does not push the result back down to the
			// families. Example: two of three families checked gives null.
			if (_families.All(f => f.IsChecked))
				_isChecked = true;
			else if (_families.All(f => !f.IsChecked))
				_isChecked = false;
			else
				_isChecked = null;

			OnPropertyChanged(nameof(IsChecked));
		}
		else if (e.PropertyName == nameof(ProjectBrowserFamily.IsVisible))
		{
			IsVisible = _families.Any(f => f.IsVisible);
		}
	}
}
