// Stand-in of iTextSharp's PDF parser: the image XObject of a PDF stream, read through the LGPL port.
namespace iTextSharp.text.pdf.parser
{
    using System.Drawing;
    using System.IO;
    using iTextSharp.text.pdf;

    /// <summary>
    /// Изображение из потока PDF: словарь потока и картинка, если ее данные - JPEG (DCTDecode) или
    /// другой формат, который читает System.Drawing
    /// </summary>
    public class PdfImageObject
    {
        private readonly PrStream _stream;

        /// <summary>
        /// Создает объект изображения потока
        /// </summary>
        /// <param name="stream">Поток изображения</param>
        public PdfImageObject(PrStream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Значение словаря потока
        /// </summary>
        /// <param name="key">Ключ</param>
        public PdfObject Get(PdfName key) => _stream.Get(key);

        /// <summary>
        /// Картинка потока или null, если ее данные не читаются как файл изображения (например, сырые
        /// пиксели после FlateDecode)
        /// </summary>
        public Image GetDrawingImage()
        {
            var filter = PdfReader.GetPdfObject(_stream.Get(PdfName.Filter));
            var bytes = PdfName.Dctdecode.Equals(filter)
                ? PdfReader.GetStreamBytesRaw(_stream)
                : PdfReader.GetStreamBytes(_stream);
            try
            {
                using (var memoryStream = new MemoryStream(bytes))
                {
                    return new Bitmap(Image.FromStream(memoryStream));
                }
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
    }
}
