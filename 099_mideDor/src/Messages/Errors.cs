/*
 * Builds localized error texts from Language resources. PaperSizeNotFound and PathIsNull fill
 * placeholders in the resource string through string.Format. The other methods append the file
 * name in quotes, as in text: "C:\out\a.pdf". FileIsUsing, UnauthorizedAccess and NotSupported all
 * read the same key, err18, so their texts are identical.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;

namespace mideDor.Messages
{
    public class Errors
    {
        public string PaperSizeNotFound(string name, string printerName) => string.Format(
            Language.GetItem("err31"), name, printerName);

        public string PathIsNull(string filename) => string.Format(Language.GetItem("err14"), filename);

        public string PathIsIncorrect(string filename) => $"{Language.GetItem("err15")}: \"{filename}\"";

        public string DirectoryNotFound(string filename) => $"{Language.GetItem("err16")}: \"{filename}\"";

        public string PathTooLong(string filename) => $"{Language.GetItem("err17")}: \"{filename}\"";

        public string FileIsUsing(string filename) => $"{Language.GetItem("err18")}: \"{filename}\"";

        public string UnauthorizedAccess(string filename) => $"{Language.GetItem("err18")}: \"{filename}\"";

        public string NotSupported(string filename) => $"{Language.GetItem("err18")}: \"{filename}\"";
    }
}
