/*
 * Wraps a Revit family from one of three sources: a family in the model, an already open family
 * document, or an .rfa file path. It opens the editable document lazily, on first use. GetDocument
 * does the opening, and GetFamilyManagerService, LoadBack, Save and Close all go through it, so
 * whichever of them runs first opens the family. Save and Close drop the cached document and
 * manager service, so a later call opens the family again from scratch. Equality is by Name plus
 * source, and the hash uses Name alone, which keeps equal wrappers in the same hash bucket.
 */
namespace dalnoRex.Models;

using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Enums;
using dalnoRex.Helpers;
using dalnoRex.Services;
using RenbeRia;

public class FamilyWrapper : IEquatable<FamilyWrapper>
{
	private readonly Family _family;
	private readonly string _fileName;
	private readonly bool _readOnlyMode;

	/// <summary>
	/// Set in the constructor for an already open document. Otherwise GetDocument fills it, and
	/// Save or Close clears it.
	/// </summary>
	private Document _doc;

	private FamilyManagerService _familyManagerService;

	/// <summary>
	/// True only after GetDocument has opened a document itself, and Close does nothing while it is
	/// false. A document passed to the constructor makes GetDocument return early, so this never
	/// becomes true for it and it is never closed here.
	/// </summary>
	private bool _documentWasOpened;

	public FamilyWrapper(Family family)
	{
		_family = family;
		FamilySource = FamilySource.FromModel;
		Name = family.Name;
	}

	public FamilyWrapper(Document doc)
	{
		FamilySource = FamilySource.OpenedFamilies;
		Name = doc.Title;
		_doc = doc;
		_fileName = _doc.PathName;
	}

	public FamilyWrapper(string fileName, bool readOnlyMode)
	{
		_fileName = fileName;
		_readOnlyMode = readOnlyMode;
		FamilySource = FamilySource.File;
		Name = Path.GetFileNameWithoutExtension(fileName);
	}

	public FamilySource FamilySource { get; }

	public string Name { get; }

	public bool DocumentOpened { get; private set; }

	public override string ToString() => Name;

	public bool Equals(FamilyWrapper family)
	{
		if (family == null)
			return false;

		if (ReferenceEquals(this, family))
			return true;

		if (Name == family.Name && FamilySource == family.FamilySource)
			return true;

		return false;
	}

	public override bool Equals(object obj) => (obj as FamilyWrapper)?.Equals(this) == true;

	public override int GetHashCode() => Name.GetHashCode();

	public FamilyManagerService GetFamilyManagerService() => _familyManagerService ?? (_familyManagerService = new FamilyManagerService(GetDocument()));

	public void LoadBack()
	{
		if (_readOnlyMode)
			throw new Exception("Family opened in ReadOnly mode and can't be load back!");

		if (_family == null)
			return;

		// Loads the edited family document back into the document that owns the original family,
		// using the load options for any conflicts.
		GetDocument().LoadFamily(_family.Document, new FamilyLoadOptions());
	}

	public void Save(string placeHolder)
	{
		if (_readOnlyMode)
			throw new Exception("Family opened in ReadOnly mode and can't be saved!");

		if (!string.IsNullOrEmpty(_fileName) &&
		    File.Exists(_fileName))
		{
			var doc = GetDocument();

			// The document is saved to a new GUID-named file in the same folder, then that file
			// replaces the original on disk.
			var tempFileName = Path.Combine(Path.GetDirectoryName(_fileName), $"{Guid.NewGuid()}.rfa");
			doc.SaveAs(tempFileName);
			// Another document is activated first, because the Revit API cannot close the active
			// document.
			ModPlus.UiApplication.OpenAndActivateDocument(placeHolder);
			doc.Close(false);
			File.Delete(_fileName);
			File.Move(tempFileName, _fileName);
			File.Delete(tempFileName);
			RemoveBackups();
			// Clearing the cached document and service means the next GetDocument call reopens the
			// saved file and takes a new backup.
			_doc = null;
			_familyManagerService = null;
			DocumentOpened = false;
			_documentWasOpened = false;
		}
	}

	public void Close()
	{
		if (!_documentWasOpened)
			return;

		// Only families edited from the model or opened from a file are closed here; an already
		// open document is left to its owner.
		bool readyToClose;
		switch (FamilySource)
		{
			case FamilySource.FromModel:
			case FamilySource.File:
				readyToClose = true;
				break;
			default:
				readyToClose = false;
				break;
		}

		if (readyToClose)
		{
			GetDocument().Close(false);
			_doc = null;
			_familyManagerService = null;
			DocumentOpened = false;
			_documentWasOpened = false;
			RemoveBackups();
		}
	}

	public string GetFileName() => _fileName;

	private Document GetDocument()
	{
		if (_doc != null)
			return _doc;

		if (FamilySource == FamilySource.File)
		{
			_doc = RenbeRia.ModPlus.UiApplication.OpenAndActivateDocument(_fileName).Document;

			// Read-only opens take no backup. A failed copy is swallowed, so opening never fails
			// because of the backup.
			if (!_readOnlyMode)
			{
				try
				{
					CreateBackup(_fileName);
				}
				catch
				{
					// ignore
				}
			}

			DocumentOpened = true;
		}
		else if (FamilySource == FamilySource.FromModel)
		{
			_doc = _family.Document.EditFamily(_family);
			DocumentOpened = true;
		}

		_documentWasOpened = true;
		return _doc;
	}

	private static void CreateBackup(string filePath)
	{
		var directory = Path.GetDirectoryName(filePath);
		var fileName = Path.GetFileNameWithoutExtension(filePath);
		var extension = Path.GetExtension(filePath);
		// The regex keeps only names with exactly four digits between the base name and the
		// extension. Example: for Door.rfa with Door.0001.rfa and Door.0003.rfa present, the
		// highest number is 3 and the copy becomes Door.0004.rfa; with none present it becomes
		// Door.0001.rfa.
		var files = Directory.GetFiles(directory, fileName + ".*" + extension)
			.Select(Path.GetFileName).Where(f => Regex.IsMatch(f, $"^{Regex.Escape(fileName)}\\.\\d{{4}}{Regex.Escape(extension)}$")).ToList();

		var num = 0;
		foreach (var f in files)
		{
			var strNum = f.Substring(fileName.Length + 1, 4);
			if (int.TryParse(strNum, out var iNum))
			{
				if (iNum > num)
				{
					num = iNum;
				}
			}
		}

		var newFileName = $"{fileName}.{num + 1:D4}{extension}";
		var newFilePath = Path.Combine(directory, newFileName);

		File.Copy(filePath, newFilePath);
	}

	private void RemoveBackups()
	{
		// Backups are removed only when the shared setting asks for it and the file still exists.
		if (Interop.CommonSettings.DeleteFamilyBackups &&
		    !string.IsNullOrEmpty(_fileName) &&
		    File.Exists(_fileName))
		{
			FileUtils.RemoveBackups(_fileName, null);
		}
	}
}
