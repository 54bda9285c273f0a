// Stand-in of iTextSharp's PDF parser: the bytes of a content object (a stream, an array of streams or a
// reference to one), read through the LGPL port.
namespace iTextSharp.text.pdf.parser
{
    using System.IO;
    using iTextSharp.text.pdf;

    /// <summary>
    /// Байты содержимого страницы или формы
    /// </summary>
    public static class ContentByteUtils
    {
        /// <summary>
        /// Распакованные байты объекта содержимого: потока, массива потоков (склеиваются через перевод строки)
        /// или ссылки на них
        /// </summary>
        public static byte[] GetContentBytesFromContentObject(PdfObject contentObject)
        {
            var direct = PdfReader.GetPdfObject(contentObject);
            switch (direct)
            {
                case PrStream stream:
                    return PdfReader.GetStreamBytes(stream);
                case PdfArray array:
                    using (var memoryStream = new MemoryStream())
                    {
                        for (var i = 0; i < array.Size; i++)
                        {
                            var bytes = GetContentBytesFromContentObject(array[i]);
                            memoryStream.Write(bytes, 0, bytes.Length);
                            memoryStream.WriteByte((byte)'\n');
                        }

                        return memoryStream.ToArray();
                    }

                default:
                    return new byte[0];
            }
        }
    }
}
