namespace dalnoRex.Helpers;

using System.IO;
using Autodesk.Revit.DB;

/// <summary>
/// SPF utils
/// </summary>
public static class SpfUtils
{
    /// <summary>
    /// Creates temporary shared parameters file
    /// </summary>
    /// <param name="doc">Document</param>
    public static void CreateTemporarySpf(Document doc)
    {
        // GetTempFileName creates an empty .tmp file, and only its random name is reused here with
        // a .txt extension. The .tmp file itself stays on disk.
        var path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetTempFileName()) + ".txt");
        // The header line is written so the application accepts this file as a shared parameter
        // file.
        File.WriteAllText(path, "# This is a Revit shared parameter file.");
        // This changes the shared parameter file for the whole application, not only for this
        // document.
        doc.Application.SharedParametersFilename = path;
    }
}
