/*
 * Turns PNG bytes into a Revit image type by writing them to a file in a folder under the system
 * temp path, importing that file into the document, and then deleting the file whether or not the
 * import succeeded.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;

namespace mprQRCode.Services;

public class ImageService
{
    private readonly Document _doc;
    private readonly string _imagesDirectory;

    public ImageService(Document doc)
    {
        _doc = doc;
        _imagesDirectory = Path.Combine(Path.GetTempPath(), "mprQRCode");
    }

    public ImageType CreateImageType(
        byte[] pngBytes,
        string imageName)
    {
        Directory.CreateDirectory(_imagesDirectory);
        var filePath = Path.Combine(_imagesDirectory, imageName + ".png");
        // An existing file with the same name is overwritten, so equal image names reuse one path.
        File.WriteAllBytes(filePath, pngBytes);
        try
        {
            return ImageType.Create(
                _doc,
                new ImageTypeOptions(
                    filePath,
                    false,
                    ImageTypeSource.Import));
        }
        finally
        {
            TryDeleteFile(filePath);
        }
    }

    /// <summary>
    /// Delete errors are swallowed so that a locked or missing temp file cannot replace the
    /// import's result or its exception.
    /// </summary>
    private void TryDeleteFile(string filePath)
    {
        try
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }
        catch (Exception)
        {
        }
    }
}
