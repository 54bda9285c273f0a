/*
 * Stores reinforcement settings as XML files under the user data folder, using one subfolder per
 * settings type for named saves and a Default folder, split by the first namespace segment, for
 * defaults. Save and Load show an in-window dialog whose context gets three callbacks: one acts on
 * a listed or named file, one goes through a system file dialog, and one only closes. Reading and
 * writing go through GetFromFile and SaveToFile, which use XmlSerializer and show errors in a box
 * instead of throwing. The static constructor creates the folders and moves files out of older
 * per-type folders before any member runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using Reinforcement.Common.Contexts;
using Reinforcement.Common.Models.ReinforcementAdvancedData;

// ReSharper disable once CheckNamespace
namespace Reinforcement.Common.Services;

public static class ReinforcementDataStorageService
{
    /// <summary>
    /// Root folder, assigned once by the static constructor.
    /// </summary>
    private static readonly string Storage;

    static ReinforcementDataStorageService()
    {
        Storage = Path.Combine(Constants.UserDataDirectory, "ReinforcementStorage");
        Directory.CreateDirectory(Storage);
        Directory.CreateDirectory(Path.Combine(Storage, "Default"));

        // Runs after the Default folder exists, because the migration writes into subfolders of
        // it.
        MoveOldData();
    }

    /// <summary>
    /// Сохранение данных по арматуре (элемент, пролет, колонна, плита и пр.)
    /// </summary>
    /// <param name="data">Данные</param>
    /// <param name="win">Родительское окно</param>
    public static void Save<T>(T data, ModPlusWindow win)
        where T : BaseReinforcementData
    {
        var dir = Path.Combine(Storage, typeof(T).Name);
        Directory.CreateDirectory(dir);

        var customDialog = new CustomDialog
        {
            Title = Language.GetItem("RevitDlls", "r7")
        };

        // Proposes a name that no listed file already uses, compared case-insensitively against
        // file names without extension. If "X" and "X 1" exist, "X 1" is tried next, then "X 2",
        // which is accepted.
        var existsFiles = GetFiles<T>(dir).ToList();
        var saveName = data.GetSaveName();
        var i = 1;
        while (existsFiles.Any(f => f.Name.Equals(saveName, StringComparison.OrdinalIgnoreCase)))
        {
            saveName = $"{data.GetSaveName()} {i}";
            i++;
        }

        // The first callback writes to a new or selected file, the second picks a path through the
        // system save dialog, and the third only closes the dialog.
        var context = new SaveReinforcementDataContext(
            context =>
            {
                DialogManager.HideMetroDialogAsync(win, customDialog);
                if (context.SaveAsNew)
                {
                    // Builds the path from the name typed by the user; FileMode.Create in
                    // SaveToFile replaces a file with the same name.
                    var newFileName = Path.Combine(dir, $"{context.FileName}.xml");
                    data.Description = context.Description;
                    SaveToFile(data, newFileName);
                }
                else
                {
                    data.Description = context.Description;
                    // The null-forgiving operator assumes the context only takes this branch with
                    // a file selected.
                    SaveToFile(data, context.SelectedFile!.File);
                }
            },
            () =>
            {
                DialogManager.HideMetroDialogAsync(win, customDialog);
                // In this branch the description typed into the dialog is not copied to the data.
                SaveToFile(data);
            },
            () =>
            {
                DialogManager.HideMetroDialogAsync(win, customDialog);
            },
            existsFiles,
            data.Description)
        {
            FileName = saveName
        };

        customDialog.Content = new SaveReinforcementDataControl { DataContext = context };

        DialogManager.ShowMetroDialogAsync(win, customDialog);
    }

    public static void Load<T>(ModPlusWindow win, Action<T> loadAction)
        where T : BaseReinforcementData, new()
    {
        var dir = Path.Combine(Storage, typeof(T).Name);
        Directory.CreateDirectory(dir);

        var customDialog = new CustomDialog
        {
            Title = Language.GetItem("RevitDlls", "r6")
        };

        var context = new LoadReinforcementDataContext(
            context =>
            {
                DialogManager.HideMetroDialogAsync(win, customDialog);
                // With createNew false, a missing, unreadable or wrongly typed file makes
                // GetFromFile return null, and that null is passed to loadAction.
                loadAction.Invoke(GetFromFile<T>(context.SelectedFile!.File, false));
            },
            () =>
            {
                DialogManager.HideMetroDialogAsync(win, customDialog);
                // SelectFile returns null when the dialog is cancelled. File.Exists(null) is
                // false, so loadAction then receives null.
                loadAction.Invoke(GetFromFile<T>(SelectFile(), false));
            },
            () => DialogManager.HideMetroDialogAsync(win, customDialog),
            GetFiles<T>(dir).ToList());
        customDialog.Content = new LoadReinforcementDataControl { DataContext = context };

        DialogManager.ShowMetroDialogAsync(win, customDialog);
    }

    public static T LoadDefault<T>(string? note = null)
        where T : BaseReinforcementData, new()
    {
        var type = typeof(T);
        // For a type A.B.WallReinforcementData with note "x", the path is
        // Default/A/WallReinforcementDefaultData_x.xml. createNew is true, so a missing or broken
        // file yields a new T rather than null.
        var fileName = Path.Combine(Storage, "Default", type.Namespace!.Split('.')[0], GetDefaultReinforcementFileName(type.Name, note));
        return GetFromFile<T>(fileName, true);
    }

    public static void SaveAsDefault<T>(T data)
        where T : BaseReinforcementData
    {
        // Uses the runtime type, so a derived instance is stored under its own name even when T is
        // a base type.
        var type = data.GetType();
        var directory = Path.Combine(Storage, "Default", type.Namespace!.Split('.')[0]);
        Directory.CreateDirectory(directory);

        var fileName = Path.Combine(directory, GetDefaultReinforcementFileName(type.Name, data.Note));
        var description = data.Description;
        // The description is blanked only for the write and then restored. Because SaveToFile
        // catches its own exceptions, the restore still runs after a failed write.
        data.Description = string.Empty;

        SaveToFile(data, fileName);

        data.Description = description;
    }

    /// <summary>
    /// Yields lazily each top-level .xml file whose root element name equals T's class name. Files
    /// that fail to parse are skipped, and an empty description is replaced by a localized
    /// placeholder.
    /// </summary>
    private static IEnumerable<ReinforcementDataFile> GetFiles<T>(string dir)
        where T : BaseReinforcementData
    {
        var className = typeof(T).Name;

        foreach (var file in Directory.GetFiles(dir, "*.xml", SearchOption.TopDirectoryOnly))
        {
            ReinforcementDataFile? dataFile = null;
            try
            {
                var element = XElement.Load(file);
                if (element.Name.LocalName == className)
                {
                    var description = element.Element("Description")?.Value ?? string.Empty;
                    if (string.IsNullOrEmpty(description))
                        description = Language.GetItem("RevitDlls", "r10");

                    dataFile = new ReinforcementDataFile(Path.GetFileNameWithoutExtension(file), description, file);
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
        var openFileDialog = new Microsoft.Win32.OpenFileDialog { Multiselect = false, Filter = "Xml|*.xml" };

        // ShowDialog returns a nullable bool, so both false and null count as cancelled.
        return openFileDialog.ShowDialog() == true
            ? openFileDialog.FileName
            : null;
    }

    /// <summary>
    /// Загрузка параметров из файла
    /// </summary>
    /// <param name="file">Полный путь к файлу</param>
    /// <param name="createNew"></param>
    private static T? GetFromFile<T>(string file, bool createNew)
    where T : BaseReinforcementData, new()
    {
        if (File.Exists(file))
        {
            try
            {
                var xmlSer = new XmlSerializer(typeof(T));

                // The file is opened without sharing, so a file held open elsewhere raises an
                // error that is handled by the catch below.
                using var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
                var obj = xmlSer.Deserialize(fs);
                // An object of another type falls through to the final return, which gives a new T
                // or null depending on createNew.
                if (obj is T data)
                {
                    return data;
                }
            }
            catch (Exception exception)
            {
                // Default loads silently fall back to a fresh instance; other loads report the
                // error and return null.
                if (createNew)
                {
                    return new T();
                }
                
                ExceptionBox.ShowInExceptionBox(new UserException(exception.Message));
                return null;
            }
        }

        return createNew ? new T() : null;
    }
    
    private static void SaveToFile<T>(T data)
        where T : BaseReinforcementData
    {
        // The suggested name comes from GetSaveName, and the user is asked before an existing file
        // is overwritten.
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            CreatePrompt = false,
            OverwritePrompt = true,
            AddExtension = true,
            Filter = "Xml|*.xml",
            FileName = $"{data.GetSaveName()}.xml"
        };

        if (saveFileDialog.ShowDialog() != true)
            return;
        
        SaveToFile(data, saveFileDialog.FileName);
    }

    private static void SaveToFile<T>(T data, string file)
    where T : BaseReinforcementData
    {
        try
        {
            // The serializer is built for the runtime type so that properties of a derived class
            // are written too.
            var xmlSer = new XmlSerializer(data.GetType());

            using var fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
            xmlSer.Serialize(fs, data);
        }
        catch (Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
        }
    }

    /// <summary>
    /// Handles each legacy folder, such as UserData/WallsReinforcement, by moving the listed files
    /// into Default/mpr&lt;folder name&gt;. It then deletes the legacy folder recursively with
    /// everything left in it. A move that fails, for example because the target file already
    /// exists, is ignored, so that source file is removed along with the folder.
    /// </summary>
    private static void MoveOldData()
    {
        // Сохранение существующих значений по умолчанию
        var types = new Dictionary<string, List<string>>
        {
            {
                "BeamsReinforcement", new List<string>
                {
                    "BeamReinforcementDefaultData.xml",
                    "IntersectionReinforcementDefaultData.xml"
                }
            },
            {
                "ColumnsReinforcement", new List<string>
                {
                    "ColumnReinforcementDefaultData.xml",
                    "CouplerMap.xml"
                }
            },
            {
                "SlabsReinforcement", new List<string>
                {
                    "SlabReinforcementDefaultData.xml",
                    "FloorOpeningReinforcementDefaultData.xml"
                }
            },
            {
                "WallsReinforcement", new List<string>
                {
                    "WallReinforcementDefaultData.xml",
                    "IntersectionReinforcementDefaultData.xml",
                    "WallOpeningReinforcementDefaultData.xml",
                    "PlateJointsReinforcementDefaultData.xml"
                }
            }
        };

        foreach (var (type, defaultFiles) in types)
        {
            var srcDirectory = Path.Combine(Constants.UserDataDirectory, type);
            if (!Directory.Exists(srcDirectory))
                continue;

            var directory = Path.Combine(Storage, "Default", $"mpr{type}");
            Directory.CreateDirectory(directory);

            foreach (var defaultFile in defaultFiles)
            {
                var srcFile = Path.Combine(Constants.UserDataDirectory, type, defaultFile);
                if (File.Exists(srcFile))
                {
                    try
                    {
                        File.Move(srcFile, Path.Combine(directory, defaultFile));
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            
            try
            {
                Directory.Delete(srcDirectory, true);
            }
            catch 
            {
                // ignore
            }
        }
    }

    /// <summary>
    /// Every "Data" in the type name becomes "DefaultData". WallReinforcementData gives
    /// WallReinforcementDefaultData.xml with no note, and WallReinforcementDefaultData_x.xml with
    /// note "x".
    /// </summary>
    private static string GetDefaultReinforcementFileName(string reinforcementType, string? note) =>
        string.IsNullOrEmpty(note)
            ? $"{reinforcementType.Replace("Data", "DefaultData")}.xml"
            : $"{reinforcementType.Replace("Data", "DefaultData")}_{note}.xml";
}
