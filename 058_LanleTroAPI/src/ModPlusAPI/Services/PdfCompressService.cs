/*
 * Shrinks a PDF in two passes with iTextSharp and writes the result to a file. The first pass
 * loads the whole document into memory, can re-encode each image stream at a given JPEG-style
 * quality, flattens form fields through a stamper, and saves the result to an intermediate
 * ".temp.pdf" file. The second pass reopens that file, drops unreferenced objects and copies every
 * page through PdfSmartCopy into the output. With overwrite set, output goes to a system temp file
 * that finally replaces the destination, and the intermediate file is deleted even when a step
 * throws.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;

namespace ModPlusAPI.Services
{
    /// <summary>
    /// Класс для сжатия PDF документов
    /// </summary>
    public static class PdfCompressService
    {
        /// <summary>
        /// Сжатие 
        /// </summary>
        /// <param name="inputFile">Путь к исходному файлу PDF</param>
        /// <param name="outputFile">Путь к результирующему файлу</param>
        /// <param name="compressImages">Сжимать изображения</param>
        /// <param name="imageQuality">Качество сжатия JPG (от 0 до 100)</param>
        /// <param name="overwrite">Перезаписывать?</param>
        public static void Compress(
            string inputFile,
            string outputFile,
            bool compressImages = true,
            int imageQuality = 50,
            bool overwrite = false)
        {
            // Starts as null so the finally block can close whichever reader was opened last
            // without failing when the first open throws.
            PdfReader reader = null;
            // Stays empty until the first pass begins, so the File.Exists check in finally finds
            // nothing to delete if an earlier step fails.
            var temporaryPdfFile = string.Empty;
            try
            {
                // Open the file and store the document in memory
                using (Stream input = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The reader takes the input while the stream is open, so the source file is
                    // not needed for the rest of the method.
                    reader = new PdfReader(input);
                }

                var tempOutputFile = string.Empty;
                // With overwrite, the real destination is kept in tempOutputFile and all writing
                // goes to a new temp file, so the destination is replaced only after both passes
                // succeed.
                if (overwrite)
                {
                    tempOutputFile = outputFile;
                    outputFile = Path.GetTempFileName();
                }

                // First, reduce the resolution of each image
                if (compressImages)
                {
                    ReduceResolution(reader, imageQuality);
                }

                // Second, flatten forms fields and ...
                temporaryPdfFile = outputFile + ".temp.pdf";
                using (var ms = new MemoryStream())
                {
                    // The '5' argument is the stamper's PDF version character, and FormFlattening
                    // turns form fields into static page content.
                    PdfStamper stamper = new PdfStamper(reader, ms, '5')
                    {
                        Writer =
                        {
                            CompressionLevel = PdfStream.BEST_COMPRESSION
                        },
                        FormFlattening = true
                    };
                    stamper.SetFullCompression();
                    // Pages are numbered from 1, so lim is one past the last page; for 3 pages the
                    // loop visits 1, 2 and 3.
                    var lim = reader.NumberOfPages + 1;
                    var page = 1;
                    while (page < lim)
                    {
                        var b = reader.GetPageContent(page);
                        reader.SetPageContent(page, b);
                        page++;
                    }

                    stamper.SetFullCompression();
                    stamper.Close();
                    // The reader is closed here before the stamper output is used, and the second
                    // pass opens a new reader on the intermediate file.
                    reader.Close();
                    File.WriteAllBytes(temporaryPdfFile, ms.ToArray());
                }

                using (Stream input = new FileStream(temporaryPdfFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // This reassigns reader, so the finally block closes this second reader and
                    // not the first one.
                    reader = new PdfReader(input);
                }

                using (Stream output =
                       new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var document = new Document();
                    var copy = new PdfSmartCopy(document, output)
                    {
                        CompressionLevel = PdfStream.BEST_COMPRESSION
                    };
                    copy.SetFullCompression();

                    // #15 on https://pdfsharp-forum.de/Thread-Hilfe-zur-Komprimierung-von-Pdf-Datei
                    try
                    {
                        // Objects that no page refers to are removed before copying, so they are
                        // not written to the output.
                        reader.RemoveUnusedObjects();
                    }
                    catch
                    {
                        // Usually it's because there is a datatype mismatch. Safe to ignore.
                    }

                    // loop over the pages in the document
                    document.Open();
                    var n = reader.NumberOfPages;
                    for (var p = 1; p <= n; p++)
                    {
                        // PdfSmartCopy can write identical resources shared by several pages only
                        // once, which helps shrink the file further.
                        copy.AddPage(copy.GetImportedPage(reader, p));
                    }

                    // The imported reader is released from the copy before both are closed.
                    copy.FreeReader(reader);
                    reader.Close();
                    copy.Close();
                    document.Close();
                }

                // This is non-empty only when overwrite was requested: the old destination is
                // deleted and the temp result is moved into its place.
                if (tempOutputFile != string.Empty)
                {
                    File.Delete(tempOutputFile);
                    File.Move(outputFile, tempOutputFile);
                }
            }
            finally
            {
                reader?.Close();

                // Errors while deleting are swallowed so they cannot hide an exception that is
                // already leaving the try block.
                if (File.Exists(temporaryPdfFile))
                {
                    try
                    {
                        File.Delete(temporaryPdfFile);
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
        }

        /// <summary>
        /// Quality is a long because the GDI+ Quality encoder parameter takes a long, and the int
        /// argument widens at the call.
        /// </summary>
        private static void ReduceResolution(PdfReader reader, long quality)
        {
            // loop over the PDF objects
            int xrefSize = reader.XrefSize;
            // Object numbers run from 0 to XrefSize minus one, and free slots or non-stream
            // objects are skipped.
            for (var i = 0; i < xrefSize; i++)
            {
                var obj = reader.GetPdfObject(i);
                if (obj == null || !obj.IsStream())
                    continue;
                var dict = (PdfDictionary)PdfReader.GetPdfObject(obj);
                var subtype = (PdfName)PdfReader.GetPdfObject(
                    dict.Get(PdfName.Subtype));

                // check if the xobject is an image
                if (!PdfName.Image.Equals(subtype))
                    continue;

                var stream = (PrStream)obj;
                try
                {
                    var image = new PdfImageObject(stream);
                    var filter = (PdfName)image.Get(PdfName.Filter);

                    // reducing the resolution by re-encoding the image as JPEG:
                    var img = image.GetDrawingImage();
                    // Images that cannot be turned into a drawing image are skipped, and the
                    // finally block still runs on this continue.
                    if (img == null)
                        continue;
                    // The dimensions come from the decoded image and are written back to the
                    // stream dictionary, so they match the new data.
                    var width = img.Width;
                    var height = img.Height;

                    using (var bitmap = new System.Drawing.Bitmap(img))
                    {
                        // The second encoder that GDI+ lists is used, and the stream is later
                        // tagged as DCTDecode to match it.
                        var imageEncoder = ImageCodecInfo.GetImageEncoders()[1];
                        var encoderParameters = new EncoderParameters(1)
                        {
                            Param =
                            {
                                [0] = new EncoderParameter(
                                    System.Drawing.Imaging.Encoder.Quality,
                                    quality)
                            }
                        };
                        using (var imageBytes = new MemoryStream())
                        {
                            bitmap.Save(imageBytes, imageEncoder, encoderParameters);
                            imageBytes.Position = 0;

                            stream.SetData(imageBytes.ToArray());
                            // This later call replaces the data just set and stores the encoded
                            // bytes without an extra Flate layer.
                            stream.SetData(imageBytes.ToArray(), false, PrStream.BEST_COMPRESSION);
                            stream.Put(PdfName.TYPE, PdfName.Xobject);
                            stream.Put(PdfName.Subtype, PdfName.Image);

                            // set filter to DCT - otherwise, iText will write FlateDecode...
                            stream.Put(PdfName.Filter, filter);
                            stream.Put(PdfName.Filter, PdfName.Dctdecode);
                            stream.Put(PdfName.Width, new PdfNumber(width));
                            stream.Put(PdfName.Height, new PdfNumber(height));
                            // The dictionary now describes the re-encoded bytes as 8-bit RGB,
                            // which replaces the image's original colour settings.
                            stream.Put(PdfName.Bitspercomponent, new PdfNumber(8));
                            stream.Put(PdfName.Colorspace, PdfName.Devicergb);
                        }
                    }
                }
                catch (Exception)
                {
                    // Images that cannot be decoded or re-encoded are left as they are.
                }
                finally
                {
                    // clean cached stuff
                    reader.RemoveUnusedObjects();
                }
            }
        }
    }
}
