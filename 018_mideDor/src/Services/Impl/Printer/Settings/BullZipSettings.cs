using System;
using System.Diagnostics;
using System.IO;
using ModPlusAPI;
using mideDor.Commands;

namespace mideDor.Services.Impl.Printer.Settings;

public class BullZipSettings
{
    private const string SettingExePath = "C:\\Program Files\\Bullzip\\PDF Printer\\API\\EXE\\config.exe";

    public static string ConfigExePath => SettingExePath;

    public static void ClearAll()
    {
        Execute("/C");
    }

    public static void Remove(string name)
    {
        // The name is wrapped in quotes so names with spaces stay one argument.
        Execute("/R \"" + name + "\"");
    }

    public static void SetValue(string name, string value)
    {
        Execute("/S \"" + name + "\" \"" + value + "\"");
    }

    private static void Execute(string args)
    {
        // The path is fixed, so an install elsewhere fails here.
        if (!File.Exists(SettingExePath))
        {
            PrintCommand.Logger?.Error("[Bullzip] Не найдена конфигурационная утилита принтера: \"" + SettingExePath + "\"");
            throw new ApplicationException(Language.GetItem("err2"));
        }

        PrintCommand.Logger?.Debug("[Bullzip] config.exe " + args);
        // Process.Start does not wait for config.exe to exit, so wait here so that a setting applied
        // is in effect before the next call or print job runs.
        using (var process = Process.Start(SettingExePath, args))
        {
            process?.WaitForExit();
        }
    }
}
