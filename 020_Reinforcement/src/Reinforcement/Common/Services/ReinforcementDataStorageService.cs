/*
 * Stores reinforcement settings objects as XML files under a per-user folder, with one subfolder
 * per data class for named saves and Default/<first namespace segment> for per-class defaults. The
 * static constructor creates these folders, then moves legacy default files out of older
 * per-category folders. Save and Load open a dialog listing matching files from GetFiles; each
 * dialog callback hides the dialog first, then serializes or deserializes through SaveToFile or
 * GetFromFile, or falls back to a system file dialog. Read failures give a new instance for
 * defaults or an error box and null otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using System.Xml.Linq;

namespace Reinforcement.Common.Services;

public static class ReinforcementDataStorageService
{
    private static readonly string Storage;

    static ReinforcementDataStorageService()
    {
        Storage = Path.Combine(ModPlusAPI.Constants.UserDataDirectory, "ReinforcementStorage");
        // CreateDirectory does nothing if the folder exists; Storage and Default must exist before
        // MoveOldData runs.
        Directory.CreateDirectory(Storage);
        Directory.CreateDirectory(Path.Combine(Storage, "Default"));
        MoveOldData();
    }

    public static void Save<T>(T data, ModPlusStyle.Controls.ModPlusWindow win)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData
    {
        // The folder is named after the static type T, not the runtime type of data.
        string dir = Path.Combine(Storage, typeof(T).Name);
        Directory.CreateDirectory(dir);

        var customDialog = new ModPlusStyle.Controls.Dialogs.CustomDialog
        {
            Title = ModPlusAPI.Language.GetItem("RevitDlls", "r7")
        };

        var files = GetFiles<T>(dir).ToList();
        string baseSaveName = data.GetSaveName();
        string saveName = baseSaveName;
        int addIndex = 1;
        // Picks a name no listed file uses, compared case-insensitively without extension; e.g.
        // with "Beam" and "Beam 1" present, the suggestion is "Beam 2".
        while (files.Any(f => f.Name.Equals(saveName, StringComparison.OrdinalIgnoreCase)))
        {
            saveName = $"{baseSaveName} {addIndex++}";
        }

        // The callbacks, in order, save from the dialog, save through a system file dialog, or
        // just close.
        var context = new Reinforcement.Common.Contexts.SaveReinforcementDataContext(
            context =>
            {
                ModPlusStyle.Controls.Dialogs.DialogManager.HideMetroDialogAsync(win, customDialog);
                if (context.SaveAsNew)
                {
                    // A file with this name in the class folder is replaced, since SaveToFile
                    // opens with FileMode.Create.
                    string file = Path.Combine(dir, context.FileName + ".xml");
                    data.Description = context.Description;
                    SaveToFile(data, file);
                }
                else
                {
                    data.Description = context.Description;
                    // Overwrites the existing file picked in the list.
                    SaveToFile(data, context.SelectedFile.File);
                }
            },
            () =>
            {
                ModPlusStyle.Controls.Dialogs.DialogManager.HideMetroDialogAsync(win, customDialog);
                SaveToFile(data);
            },
            () =>
            {
                ModPlusStyle.Controls.Dialogs.DialogManager.HideMetroDialogAsync(win, customDialog);
            },
            files,
            data.Description)
        {
            FileName = saveName
        };

        customDialog.Content = new Reinforcement.Common.Controls.SaveReinforcementDataControl { DataContext = context };

        // The dialog call is not awaited, so Save returns at once and writing happens later inside
        // the callbacks.
        ModPlusStyle.Controls.Dialogs.DialogManager.ShowMetroDialogAsync(win, customDialog);
    }

    public static void Load<T>(ModPlusStyle.Controls.ModPlusWindow win, Action<T> loadAction)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData, new()
    {
        string dir = Path.Combine(Storage, typeof(T).Name);
        Directory.CreateDirectory(dir);

        var customDialog = new ModPlusStyle.Controls.Dialogs.CustomDialog
        {
            Title = ModPlusAPI.Language.GetItem("RevitDlls", "r6")
        };

        var context = new Reinforcement.Common.Contexts.LoadReinforcementDataContext(
            context =>
            {
                ModPlusStyle.Controls.Dialogs.DialogManager.HideMetroDialogAsync(win, customDialog);
                // With createNew false, loadAction receives null when the file cannot be read.
                loadAction(GetFromFile<T>(context.SelectedFile.File, false));
            },
            () =>
            {
                ModPlusStyle.Controls.Dialogs.DialogManager.HideMetroDialogAsync(win, customDialog);
                // If the user cancels, SelectFile gives null, File.Exists(null) is false, and
                // loadAction receives null.
                loadAction(GetFromFile<T>(SelectFile(), false));
            },
            () => ModPlusStyle.Controls.Dialogs.DialogManager.HideMetroDialogAsync(win, customDialog),
            GetFiles<T>(dir).ToList());

        customDialog.Content = new Reinforcement.Common.Controls.LoadReinforcementDataControl { DataContext = context };

        ModPlusStyle.Controls.Dialogs.DialogManager.ShowMetroDialogAsync(win, customDialog);
    }

    /// <summary>Get default reinforcement data from folder or get new</summary>
    /// <param name="note">Note. File name = ClassName_Note</param>
    public static T LoadDefault<T>(string? note = null)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData, new()
    {
        Type type = typeof(T);
        // The subfolder is the first namespace segment of T; e.g. namespace "A.B.C" gives
        // Default/A.
        string file = Path.Combine(
            Storage,
            "Default",
            type.Namespace!.Split('.')[0],
            GetDefaultReinforcementFileName(type.Name, note));
        // createNew true means a missing or unreadable file yields a new T, so callers always get
        // an instance.
        return GetFromFile<T>(file, true);
    }

    /// <summary>Save default reinforcement for class</summary>
    public static void SaveAsDefault<T>(T data)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData
    {
        // Uses the runtime type, while LoadDefault uses typeof(T), so a default saved from a
        // derived instance is read back only by loading that derived type.
        Type type = data.GetType();
        string dir = Path.Combine(Storage, "Default", type.Namespace!.Split('.')[0]);
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, GetDefaultReinforcementFileName(type.Name, data.Note));
        string desc = data.Description;
        // The description is blanked so defaults carry none; SaveToFile catches all errors, so it
        // is always restored.
        data.Description = string.Empty;
        SaveToFile(data, file);
        data.Description = desc;
    }

    private static IEnumerable<Reinforcement.Common.Models.ReinforcementAdvancedData.ReinforcementDataFile> GetFiles<T>(string dir) 
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData
    {
        string className = typeof(T).Name;
        // Only top-level .xml files whose root element name equals the class name are listed;
        // files that fail to parse are skipped silently.
        foreach (string file in Directory.GetFiles(dir, "*.xml", SearchOption.TopDirectoryOnly))
        {
            Reinforcement.Common.Models.ReinforcementAdvancedData.ReinforcementDataFile? dataFile = default;
            try
            {
                XElement element = XElement.Load(file);
                if (element.Name.LocalName == className)
                {
                    string description = element.Element("Description")?.Value ?? string.Empty;
                    // An empty description is replaced by localized placeholder text for display.
                    if (string.IsNullOrEmpty(description))
                        description = ModPlusAPI.Language.GetItem("RevitDlls", "r10");
                    dataFile = new Reinforcement.Common.Models.ReinforcementAdvancedData.ReinforcementDataFile(
                        Path.GetFileNameWithoutExtension(file),
                        description,
                        file);
                }
            }
            catch
            {
                // ignore
            }

            if (dataFile is not null)
                yield return dataFile;
            dataFile = null;
        }
    }

    private static string? SelectFile()
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            Multiselect = false,
            Filter = @"Xml|*.xml"
        };
        // ShowDialog returns a nullable bool, so only an explicit true counts as a choice.
        return openFileDialog.ShowDialog() == true ? openFileDialog.FileName : null;
    }

    private static T GetFromFile<T>(string? file, bool createNew)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData, new()
    {
        // File.Exists is false for null, so a null path falls through to the final return.
        if (File.Exists(file))
        {
            try
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                // FileShare.None makes the read fail while another process holds the file open;
                // the failure is caught below.
                using var stream = new FileStream(file!, FileMode.Open, FileAccess.Read, FileShare.None);
                if (xmlSerializer.Deserialize(stream) is T data)
                {
                    return data;
                }
            }
            catch (Exception exception)
            {
                if (createNew)
                {
                    return new T();
                }

                ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(
                    new ModPlusAPI.Exceptions.UserException(exception.Message));
                // For non-default loads the error is shown and null returned.
                return default!;
            }
        }

        // Also reached when deserialization returns something other than T without throwing.
        return createNew ? new T() : default!;
    }

    private static void SaveToFile<T>(T data)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData
    {
        // Suggests the data's save name and asks before overwriting an existing file.
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            CreatePrompt = false,
            OverwritePrompt = true,
            AddExtension = true,
            Filter = @"Xml|*.xml",
            FileName = data.GetSaveName() + ".xml"
        };

        if (saveFileDialog.ShowDialog() != true)
            return;

        SaveToFile(data, saveFileDialog.FileName);
    }

    private static void SaveToFile<T>(T data, string file)
        where T : Reinforcement.Common.Models.ReinforcementAdvancedData.BaseReinforcementData
    {
        try
        {
            // Serializing by runtime type writes the derived members, and by default makes the
            // root element that type's name, which GetFiles matches against.
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(data.GetType());
            // FileMode.Create truncates an existing file before writing.
            using var stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
            xmlSerializer.Serialize(stream, data);
        }
        catch (Exception exception)
        {
            // Errors are shown but not rethrown, so callers cannot tell that a save failed.
            ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(exception);
        }
    }

    private static void MoveOldData()
    {
        // Maps each legacy folder name under the user data directory to the default files to move
        // from it.
        var classesAndNotes = new Dictionary<string, List<string>>
        {
            {
                "BeamsReinforcement",
                new List<string>
                {
                    "BeamReinforcementDefaultData.xml",
                    "IntersectionReinforcementDefaultData.xml"
                }
            },
            {
                "ColumnsReinforcement",
                new List<string>
                {
                    "ColumnReinforcementDefaultData.xml",
                    "CouplerMap.xml"
                }
            },
            {
                "SlabsReinforcement",
                new List<string>
                {
                    "SlabReinforcementDefaultData.xml",
                    "FloorOpeningReinforcementDefaultData.xml"
                }
            },
            {
                "WallsReinforcement",
                new List<string>
                {
                    "WallReinforcementDefaultData.xml",
                    "IntersectionReinforcementDefaultData.xml",
                    "WallOpeningReinforcementDefaultData.xml",
                    "PlateJointsReinforcementDefaultData.xml"
                }
            }
        };

        foreach (var item in classesAndNotes)
        {
            string dir = Path.Combine(ModPlusAPI.Constants.UserDataDirectory, item.Key);
            if (!Directory.Exists(dir))
            {
                continue;
            }

            // Files go to Default/"mpr"+folder name, the same Default/<subfolder> layout
            // LoadDefault reads.
            string defaultDir = Path.Combine(Storage, "Default", @"mpr" + item.Key);
            Directory.CreateDirectory(defaultDir);

            foreach (string file in item.Value)
            {
                string old = Path.Combine(ModPlusAPI.Constants.UserDataDirectory, item.Key, file);
                if (!File.Exists(old)) continue;
                try
                {
                    // File.Move throws if the target already exists; that is ignored, and the old
                    // copy is then removed with its folder below.
                    File.Move(old, Path.Combine(defaultDir, file));
                }
                catch
                {
                    // ignore
                }
            }

            try
            {
                // Deletes the whole legacy folder recursively, including files not in the list, so
                // each folder migrates only once.
                Directory.Delete(dir, true);
            }
            catch
            {
                // ignore
            }
        }
    }

    private static string GetDefaultReinforcementFileName(string reinforcementType, string? note)
    {
        // Replace acts on every "Data" occurrence; e.g. "BeamReinforcementData" with note "X"
        // becomes "BeamReinforcementDefaultData_X.xml", and without a note
        // "BeamReinforcementDefaultData.xml".
        if (string.IsNullOrEmpty(note))
            return reinforcementType.Replace("Data", "DefaultData") + ".xml";
        return reinforcementType.Replace("Data", "DefaultData") + "_" + note + ".xml";
    }
}
