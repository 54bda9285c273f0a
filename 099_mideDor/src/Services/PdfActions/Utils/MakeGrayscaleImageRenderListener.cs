/*
 * A render listener for one page that replaces how each parsed image looks by drawing a grayscale
 * copy over it. For every image the parser reports, it decodes the image with GDI+, grays it
 * through a colour matrix, re-encodes it as JPEG at quality 50, and adds it to the stamper's
 * over-content at the position and size taken from the image's transformation matrix. The original
 * image is left in the page beneath the copy. Text callbacks do nothing, and any exception for an
 * image is swallowed, so that image simply keeps its colours. The stamper and page number given to
 * the constructor must match the page being parsed.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

#pragma warning disable 1591
namespace mideDor.Services.PdfActions.Utils
{
    public class MakeGrayscaleImageRenderListener : IRenderListener
    {
        public MakeGrayscaleImageRenderListener(PdfStamper stamper, int pageNumber)
        {
            _stamper = stamper;
            _pageNumber = pageNumber;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PdfStamper _stamper;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int     _pageNumber;

        public void BeginTextBlock() { }

        public void EndTextBlock() { }

        public void RenderText(TextRenderInfo renderInfo) { }

        public void RenderImage(ImageRenderInfo renderInfo)
        {
            try
            {
                PdfImageObject imageObject = renderInfo.GetImage();
                if (imageObject == null)
                    return;

                // Получаем цветное изображение
                System.Drawing.Image originalImage = imageObject.GetDrawingImage();
                if (originalImage == null)
                    return;

                // Конвертируем в ч/б
                System.Drawing.Image grayscaleImage = ConvertToGrayscale(originalImage);

                // Конвертируем обратно в iTextSharp Image
                var encoders  = ImageCodecInfo.GetImageEncoders();
                var jpegCodec = encoders.FirstOrDefault(codec => codec.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);

                var encoderParams = new EncoderParameters(1);
                // Quality 50 is lossy, so every image, including line art, is recompressed with
                // JPEG artefacts.
                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 50L);

                using (var ms = new System.IO.MemoryStream())
                {
                    grayscaleImage.Save(ms, jpegCodec, encoderParams);
                    // Despite the name, the bytes here are JPEG.
                    var png = iTextSharp.text.Image.GetInstance(ms.ToArray());

                    Matrix matrix = renderInfo.GetImageCTM();
                    // Only the translation and the diagonal scale terms are used, so rotated or
                    // skewed images are placed axis-aligned. Example: a matrix of [200 0 0 100 50
                    // 300] puts the copy's lower-left corner at (50, 300) with a size of 200 by
                    // 100 points.
                    png.SetAbsolutePosition(matrix[Matrix.I31], matrix[Matrix.I32]);
                    png.ScaleAbsolute(matrix[Matrix.I11], matrix[Matrix.I22]);

                    PdfContentByte overContent = _stamper.GetOverContent(_pageNumber);
                    overContent.AddImage(png);
                }
            }
            catch (Exception)
            {
                // Тихий игнор ошибок изображений
            }
        }

        /// <summary>
        /// Each output red, green and blue channel becomes 0.3R + 0.59G + 0.11B, and alpha is
        /// passed through. Example: pure red (255, 0, 0) becomes about (76, 76, 76). The result is
        /// a new bitmap of the same pixel size.
        /// </summary>
        private System.Drawing.Image ConvertToGrayscale(System.Drawing.Image originalImage)
        {
            Bitmap bitmap = new Bitmap(originalImage.Width, originalImage.Height);

            using (var graphics = Graphics.FromImage(bitmap))
            {
                var colorMatrix = new ColorMatrix(new[]
                {
                    new[] { 0.3f, 0.3f, 0.3f, 0f, 0f },
                    new[] { 0.59f, 0.59f, 0.59f, 0f, 0f },
                    new[] { 0.11f, 0.11f, 0.11f, 0f, 0f },
                    new[] { 0f, 0f, 0f, 1f, 0f },
                    new[] { 0f, 0f, 0f, 0f, 1f }
                });

                var attributes = new ImageAttributes();
                attributes.SetColorMatrix(colorMatrix);

                graphics.DrawImage(
                    originalImage,
                    new System.Drawing.Rectangle(0, 0, originalImage.Width, originalImage.Height),
                    0, 0, originalImage.Width, originalImage.Height,
                    GraphicsUnit.Pixel,
                    attributes);
            }

            return bitmap;
        }
    }
}
#pragma warning restore 1591
