/*
 * Builds a QR code PNG from text. The encoder picks the version and codewords, and the matrix
 * builder lays out the modules. RenderPng then draws each dark module as a black square on a white
 * image that has a blank margin of four modules on every side.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using mprQRCode.Services.QrCode;

namespace mprQRCode.Services;

public class QrCodeGenerator : IQrCodeGenerator
{
    private const int QuietZoneModules = 4;

    public byte[] CreatePngImage(string content, int pixelsPerModule)
    {
        var version = QrDataEncoder.GetVersion(content);
        var codewords = QrDataEncoder.Encode(content, version);
        var modules = new QrMatrixBuilder(version).Build(codewords);
        return RenderPng(modules, QrVersionTables.GetSize(version), pixelsPerModule);
    }

    private byte[] RenderPng(bool[,] modules, int size, int pixelsPerModule)
    {
        // Example: a 21-module code at 10 pixels per module gives (21 + 4 * 2) * 10 = 290 pixels
        // per side.
        var imageSize = (size + QuietZoneModules * 2) * pixelsPerModule;
        using var bitmap = new Bitmap(imageSize, imageSize, PixelFormat.Format24bppRgb);
        using var graphics = Graphics.FromImage(bitmap);
        graphics.Clear(Color.White);

        for (var x = 0; x < size; x++)
        {
            for (var y = 0; y < size; y++)
            {
                // The modules array is indexed [x, y], so its first index is the image column and
                // its second is the row.
                if (!modules[x, y])
                    continue;

                graphics.FillRectangle(
                    Brushes.Black,
                    (x + QuietZoneModules) * pixelsPerModule,
                    (y + QuietZoneModules) * pixelsPerModule,
                    pixelsPerModule,
                    pixelsPerModule);
            }
        }

        using var memoryStream = new MemoryStream();
        bitmap.Save(memoryStream, ImageFormat.Png);
        return memoryStream.ToArray();
    }
}
