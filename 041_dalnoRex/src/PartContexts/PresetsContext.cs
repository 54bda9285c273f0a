/*
 * Stores parameter presets as XML files in up to two places: an organization folder named in the
 * organization config file and a per-user folder. Each holds one subfolder per part context. The
 * constructor resolves both roots, creates the four subfolders, and sets a root to null when that
 * fails, so later path lookups return null for a storage that is unavailable. SavePreset and
 * LoadPreset show dialogs whose callbacks do the file work: saving serializes with XmlSerializer,
 * loading deserializes with the type mapped from the context, and deleting removes the chosen
 * file.
 */
namespace dalnoRex.PartContexts;

using Models.Presets;
using Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls.Dialogs;
using Views.Controls;
using ViewModels;

public class PresetsContext
{
	private const string CreateInProject = "CreateInProject";
	private const string CreateInFamilies = "CreateInFamilies";
	private const string EditInProject = "EditInProject";
	private const string EditInFamilies = "EditInFamilies";

	private readonly string _userStoragePath;
	private readonly string _orgStoragePath;

	public PresetsContext()
	{
		// org
		if (OrganizationConfigFile.Exists)
		{
			// The organization root is used only if the configured folder already exists; it is
			// not created here.
			var orgS = OrganizationConfigFile.GetValue("dalnoRex", "Storage");
			if (Directory.Exists(orgS))
			{
				_orgStoragePath = orgS;

				if (CreateDirectories(_orgStoragePath))
				{
					// Write access is probed only after the subfolders were created; otherwise the
					// organization root is dropped.
					CheckAccessToOrgStorage();
				}
				else
				{
					_orgStoragePath = null;
				}
			}
		}

		// user
		_userStoragePath = Path.Combine(Constants.UserDataDirectory, "ParametersStorage");

		// If the user folder cannot be created there is no user storage, and saving then relies on
		// the organization root alone.
		try
		{
			Directory.CreateDirectory(_userStoragePath);
		}
		catch
		{
			_userStoragePath = null;
		}

		if (!string.IsNullOrEmpty(_userStoragePath))
		{
			if (!CreateDirectories(_userStoragePath))
				_userStoragePath = null;
		}
	}

	public bool OrgStorageHasAccess { get; private set; }

	public void SavePreset(BasePreset preset)
	{
		var mainWindow = Interop.GetCurrentWindow();

		// With neither storage available there is nowhere to write, so only an error message is
		// shown.
		if (string.IsNullOrEmpty(_orgStoragePath) && string.IsNullOrEmpty(_userStoragePath))
		{
			DialogManager.ShowMessageAsync(mainWindow, Language.GetItem("err26"), null, MessageDialogStyle.Affirmative);
			return;
		}

		var partContextType = GetPartContextType(preset);

		var customDialog = new CustomDialog
		{
			Title = Language.GetItem("t150")
		};
		// The dialog receives the save action and a cancel action. It also gets which storages
		// exist, whether the organization folder is writable, and a lookup of names already saved
		// in a given storage.
		var savePresetContext = new SavePresetContext(c => SafeExecute.Execute(() =>
		{
			DialogManager.HideMetroDialogAsync(mainWindow, customDialog);

			WritePreset(preset, partContextType, c);

			mainWindow.ShowNotification(Language.GetCommonItem("saved"));
		}), () =>
		{
			DialogManager.HideMetroDialogAsync(mainWindow, customDialog);
		}, !string.IsNullOrEmpty(_userStoragePath), !string.IsNullOrEmpty(_orgStoragePath),
			OrgStorageHasAccess, x => GetExistFileNames(partContextType, x));
		customDialog.Content = new SavePresetControl { DataContext = savePresetContext };
		DialogManager.ShowMetroDialogAsync(mainWindow, customDialog);
	}

	/// <summary>
	/// Writes the preset under the save dialog's name and description into its part context's
	/// folder of the storage chosen in the dialog.
	/// </summary>
	internal void WritePreset(BasePreset preset, PartContextType partContextType, SavePresetContext c)
	{
		preset.Name = c.Name;
		preset.Description = c.Description;

		// The file name is the preset name, so saving under an existing name replaces that file in
		// the chosen storage.
		var path = Path.Combine(GetPath(partContextType, c.PresetStorageType), c.Name + ".xml");
		if (File.Exists(path))
			File.Delete(path);

		var serializer = new XmlSerializer(preset.GetType());
		using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
		{
			serializer.Serialize(fs, preset);
		}
	}

	public void LoadPreset(PartContextType partContextType, Action<BasePreset> action)
	{
		var mainWindow = Interop.GetCurrentWindow();

		var customDialog = new CustomDialog
		{
			Title = Language.GetItem("t149")
		};

		var loadPresetContext = new LoadPresetContext(c => SafeExecute.Execute(() =>
		{
			DialogManager.HideMetroDialogAsync(mainWindow, customDialog);

			// The serializer type comes from the context, matching the folder the preset list was
			// built from.
			var serializer = new XmlSerializer(GetPresetType(partContextType));
			using (var fs = new FileStream(c.SelectedPreset.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var preset = (BasePreset)serializer.Deserialize(fs);
				action.Invoke(preset);
			}
		}), () =>
		{
			DialogManager.HideMetroDialogAsync(mainWindow, customDialog);
		}, presetInfo => SafeExecute.Execute(() =>
		{
			File.Delete(presetInfo.FileName);
			mainWindow.ShowNotification(string.Format(Language.GetItem("msg35"), presetInfo.Name));
		}), OrgStorageHasAccess, GetAllPresetInfos(partContextType));
		customDialog.Content = new LoadPresetControl { DataContext = loadPresetContext };
		DialogManager.ShowMetroDialogAsync(mainWindow, customDialog);
	}

	private void CheckAccessToOrgStorage()
	{
		try
		{
			// Access is proven by actually writing and deleting a small XML file; any exception
			// counts as no access.
			var testFile = Path.Combine(_orgStoragePath, "Check access.xml");
			new XElement("Test").Save(testFile);
			File.Delete(testFile);
			OrgStorageHasAccess = true;
		}
		catch
		{
			OrgStorageHasAccess = false;
		}
	}

	private IEnumerable<PresetInfo> GetAllPresetInfos(PartContextType partContextType)
	{
		// Organization presets come first, then user presets. The last argument is false for
		// organization files and true for user files. Each file's root must have a Name element,
		// while Description is optional and defaults to empty.
		var path = GetPath(partContextType, PresetStorageType.Organization);
		if (!string.IsNullOrEmpty(path))
		{
			foreach (var file in Directory.GetFiles(path, "*.xml", SearchOption.TopDirectoryOnly))
			{
				var xDoc = XElement.Load(file);
				yield return new PresetInfo(
					xDoc.Element("Name").Value,
					xDoc.Element("Description")?.Value ?? string.Empty,
					file,
					false);
			}
		}

		path = GetPath(partContextType, PresetStorageType.User);
		if (!string.IsNullOrEmpty(path))
		{
			foreach (var file in Directory.GetFiles(path, "*.xml", SearchOption.TopDirectoryOnly))
			{
				var xDoc = XElement.Load(file);
				yield return new PresetInfo(
					xDoc.Element("Name").Value,
					xDoc.Element("Description")?.Value ?? string.Empty,
					file,
					true);
			}
		}
	}

	/// <summary>
	/// Only these four exact types are recognized; any other type, including a subclass of one of
	/// them, throws.
	/// </summary>
	private PartContextType GetPartContextType(BasePreset preset)
	{
		var type = preset.GetType();

		if (type == typeof(CreateInProjectPreset))
			return PartContextType.CreateParametersInProject;

		if (type == typeof(CreateInFamiliesPreset))
			return PartContextType.CreateParametersInFamilies;

		if (type == typeof(EditInProjectPreset))
			return PartContextType.EditParametersInProject;

		if (type == typeof(EditInFamiliesPreset))
			return PartContextType.EditParametersInFamiles;

		throw new ArgumentOutOfRangeException(nameof(type), type.ToString(), "Unsupported preset type");
	}

	private Type GetPresetType(PartContextType partContextType)
	{
		if (partContextType == PartContextType.CreateParametersInProject)
			return typeof(CreateInProjectPreset);

		if (partContextType == PartContextType.CreateParametersInFamilies)
			return typeof(CreateInFamiliesPreset);

		if (partContextType == PartContextType.EditParametersInProject)
			return typeof(EditInProjectPreset);

		if (partContextType == PartContextType.EditParametersInFamiles)
			return typeof(EditInFamiliesPreset);

		throw new ArgumentOutOfRangeException(nameof(partContextType), partContextType.ToString(), "Unsupported context type");
	}

	/// <summary>
	/// Yields file names without extension, which are the preset names WritePreset used. An
	/// unavailable storage yields nothing.
	/// </summary>
	private IEnumerable<string> GetExistFileNames(PartContextType partContextType, PresetStorageType presetStorageType)
	{
		var path = GetPath(partContextType, presetStorageType);
		if (!string.IsNullOrEmpty(path))
		{
			foreach (var file in Directory.GetFiles(path, "*.xml", SearchOption.TopDirectoryOnly))
			{
				yield return Path.GetFileNameWithoutExtension(file);
			}
		}
	}

	private string GetPath(PartContextType partContextType, PresetStorageType presetStorageType)
	{
		// Example: the EditParametersInFamiles context with user storage gives the user root
		// combined with EditInFamilies. A null root returns null before the context is checked.
		var path = presetStorageType == PresetStorageType.Organization ? _orgStoragePath : _userStoragePath;

		if (string.IsNullOrEmpty(path))
			return null;

		return partContextType switch
		{
			PartContextType.CreateParametersInProject => Path.Combine(path, CreateInProject),
			PartContextType.CreateParametersInFamilies => Path.Combine(path, CreateInFamilies),
			PartContextType.EditParametersInProject => Path.Combine(path, EditInProject),
			PartContextType.EditParametersInFamiles => Path.Combine(path, EditInFamilies),
			_ => throw new ArgumentOutOfRangeException(nameof(partContextType), partContextType.ToString(), "Unsupported context type")
		};
	}

	/// <summary>
	/// Creates all four context subfolders. Any exception makes the caller treat the whole storage
	/// as unavailable.
	/// </summary>
	private static bool CreateDirectories(string storagePath)
	{
		try
		{
			Directory.CreateDirectory(Path.Combine(storagePath, CreateInProject));
			Directory.CreateDirectory(Path.Combine(storagePath, CreateInFamilies));
			Directory.CreateDirectory(Path.Combine(storagePath, EditInProject));
			Directory.CreateDirectory(Path.Combine(storagePath, EditInFamilies));
			return true;
		}
		catch
		{
			return false;
		}
	}
}
