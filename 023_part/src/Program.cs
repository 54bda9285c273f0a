/*
 * Connects a plugin to a host application, or disconnects it, by managing files under an
 * "Extensions" folder beside this executable. Main first removes the plugin's old folders and the
 * utility and interop DLLs copied earlier, whatever the mode. When connecting,
 * FindCompatibleRengaVersion picks a plugin DLL by version. Main then copies that version's
 * utility and interop DLLs next to it and writes a .rndesc XML descriptor into the settings
 * folder. The exit code tells the caller the outcome: 0 for success or the help text, -1 for no
 * Extensions folder, -2 for no plugin DLL and -3 for missing support DLLs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

internal class Program
{
    private static int Main(string[] args)
    {
        // Run with no arguments, the program only prints a notice and waits for a key press, so a
        // person starting it by hand gets an explanation instead of a failure.
        if (args.Length == 0)
        {
            Console.WriteLine();
            Console.WriteLine("This application is used by the auto-update module to connect LanleTro to Renga or to disconnect LanleTro from Renga");
            Console.ReadKey();
            return 0;
        }

        // The Extensions folder is found relative to this assembly's location, not the working
        // directory, so the caller may start it from anywhere.
        var extensionsDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Extensions");
        if (!Directory.Exists(extensionsDirectory))
        {
            // Strange case
            return -1;
        }

        // The arguments are positional: a bool connect flag, the host's extensions directory, the
        // settings directory, and, only when connecting, the host's external version string.
        var connect = bool.Parse(args[0]);
        var rengaExtensionsDirectory = args[1];
        var settingsDirectory = args[2];

        // Delete old extensions versions
        var dir = Path.Combine(rengaExtensionsDirectory, "Plugins", "LanleTro");
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }

        dir = Path.Combine(settingsDirectory, "LanleTro");
        if (Directory.Exists(dir))
        {
            // Clear settings directory
            Directory.Delete(dir, true);
        }

        var deletePluginUtilityFiles = new List<string>();
        deletePluginUtilityFiles.Add("Renga.NET.PluginUtility.dll");
        deletePluginUtilityFiles.Add("Renga.NET8.PluginUtility.dll");
        deletePluginUtilityFiles.Add("Interop.Renga.dll");
        // These copies are removed before a version is chosen, so a utility DLL left by an earlier
        // connect cannot sit beside the newly copied one. A file that can't be deleted is only
        // logged, and the run goes on.
        foreach (var deletePluginUtilityFile in deletePluginUtilityFiles)
        {
            var deletePluginUtilityPath = Path.Combine(extensionsDirectory, deletePluginUtilityFile);
            if (File.Exists(deletePluginUtilityPath))
            {
                try
                {
                    File.Delete(deletePluginUtilityPath);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                }
            }
        }

        // With the flag false, the cleanup above is the whole disconnect and Main returns 0.
        if (connect)
        {
            // connect
            var externalVersion = args[3];

            // Create the settings directory
            var lanletroSettingsDirectory = Path.Combine(settingsDirectory, "LanleTro");
            Directory.CreateDirectory(lanletroSettingsDirectory);
            var rndescFile = Path.Combine(lanletroSettingsDirectory, "LanleTro.rndesc");

            // find compatible LanleTro library
            var compatibleRengaVersion = FindCompatibleRengaVersion(externalVersion, extensionsDirectory);
            // If no compatible version was found, the empty string gives a name ending in
            // "_Renga_.dll"; unless that file exists, the run returns -2.
            var pluginFilename = Path.Combine(extensionsDirectory, "LanleTro_Renga_" + compatibleRengaVersion + ".dll");
            if (File.Exists(pluginFilename))
            {
                var sourcePluginUtilityPath = string.Empty;
                var sourceInteropRengaPath = string.Empty;

                var compatibleRengaDirectory = Path.Combine(extensionsDirectory, "Renga", compatibleRengaVersion);
                if (Directory.Exists(compatibleRengaDirectory))
                {
                    // The .NET Framework utility is tried first, and the .NET 8 one is used only
                    // when the first search finds nothing. If the version folder is missing, the
                    // path stays empty and the check below returns -3.
                    sourcePluginUtilityPath = Directory
                                                  .EnumerateFiles(compatibleRengaDirectory, "Renga.NET.PluginUtility.dll", SearchOption.TopDirectoryOnly)
                                                  .FirstOrDefault()
                                              ?? Directory
                                                  .EnumerateFiles(compatibleRengaDirectory, "Renga.NET8.PluginUtility.dll", SearchOption.TopDirectoryOnly)
                                                  .FirstOrDefault();
                    sourceInteropRengaPath = Path.Combine(compatibleRengaDirectory, "Interop.Renga.dll");
                }

                if (string.IsNullOrEmpty(sourcePluginUtilityPath)
                    || !File.Exists(sourcePluginUtilityPath)
                    || !File.Exists(sourceInteropRengaPath))
                {
                    return -3;
                }

                File.Copy(sourcePluginUtilityPath, Path.Combine(extensionsDirectory, Path.GetFileName(sourcePluginUtilityPath)), true);
                File.Copy(sourceInteropRengaPath, Path.Combine(extensionsDirectory, Path.GetFileName(sourceInteropRengaPath)), true);

                // create .rndesc file
                var rndescXml = new XElement("RengaPlugin");
                rndescXml.SetElementValue("Name", "LanleTro");

                var version = Version.Parse(FileVersionInfo.GetVersionInfo(pluginFilename).FileVersion);
                rndescXml.SetElementValue("Version", $"{version.Major}.{version.Minor}");

                var rengaApiVersion = Version.Parse(FileVersionInfo.GetVersionInfo(sourcePluginUtilityPath).FileVersion);
                rndescXml.SetElementValue("RequiredAPIVersion", $"{rengaApiVersion.Major}.{rengaApiVersion.Minor}");
                rndescXml.SetElementValue("Vendor", "Example Vendor Ltd.");
                rndescXml.SetElementValue("Copyright", "vendor.example");
                rndescXml.SetElementValue("PluginFilename", pluginFilename);
                // The plugin type follows which utility DLL was found above: the .NET 8 one gives
                // "net8", and any other gives "net".
                rndescXml.SetElementValue("PluginType", Path.GetFileNameWithoutExtension(sourcePluginUtilityPath) == "Renga.NET8.PluginUtility" ? "net8" : "net");

                // FileMode.Create overwrites any existing descriptor instead of appending to it.
                using (var fileStream = new FileStream(rndescFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    rndescXml.Save(fileStream);
                }
            }
            else
            {
                return -2;
            }
        }

        return 0;
    }

    /// <summary>
    /// Finds the exact or newest compatible Renga version among installed extension directories.
    /// </summary>
    /// <param name="externalVersion">Renga external version from API, for example 28.3.0.</param>
    /// <param name="extensionsDirectory">LanleTro extensions directory.</param>
    /// <returns>Compatible MAJOR.MINOR version or empty string.</returns>
    private static string FindCompatibleRengaVersion(string externalVersion, string extensionsDirectory)
    {
        // An empty or unparsable version returns an empty string, which Main then reports as -2.
        if (string.IsNullOrEmpty(externalVersion))
        {
            return string.Empty;
        }

        var versionParts = externalVersion.Split('.');
        if (versionParts.Length < 2
            || !int.TryParse(versionParts[0], out var major)
            || !int.TryParse(versionParts[1], out var minor))
        {
            return string.Empty;
        }

        // Only the same major version is searched, from the given minor down to zero. For "28.3.0"
        // the candidates are 28.3, 28.2, 28.1 and 28.0, and the first DLL found wins, so an exact
        // match beats any older minor.
        for (var candidateMinor = minor; candidateMinor >= 0; candidateMinor--)
        {
            var candidateVersion = $"{major}.{candidateMinor}";
            var candidatePluginFilename = Path.Combine(extensionsDirectory, "LanleTro_Renga_" + candidateVersion + ".dll");
            if (File.Exists(candidatePluginFilename))
            {
                return candidateVersion;
            }
        }

        return string.Empty;
    }
}
