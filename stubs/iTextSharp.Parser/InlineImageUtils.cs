// Stand-in of iTextSharp's PDF parser: reading an inline image (BI ... ID data EI) of a content stream, through
// the tokeniser of the LGPL port.
namespace iTextSharp.text.pdf.parser
{
    using System;
    using System.IO;
    using iTextSharp.text.pdf;

    /// <summary>
    /// Встроенное в содержимое изображение: словарь и данные
    /// </summary>
    public class InlineImageInfo
    {
        /// <inheritdoc />
        public InlineImageInfo(byte[] samples, PdfDictionary imageDictionary)
        {
            Samples = samples;
            ImageDictionary = imageDictionary;
        }

        /// <summary>Данные изображения (как записаны в содержимом)</summary>
        public byte[] Samples { get; }

        /// <summary>Словарь изображения</summary>
        public PdfDictionary ImageDictionary { get; }
    }

    /// <summary>
    /// Чтение встроенных изображений
    /// </summary>
    public static class InlineImageUtils
    {
        /// <summary>
        /// Читает встроенное изображение, когда оператор BI уже прочитан: словарь до оператора ID, затем
        /// данные до оператора EI, отделенного пробельными символами. Токенизатор встает сразу за EI
        /// </summary>
        /// <exception cref="InvalidOperationException">Изображение не дочитано до EI</exception>
        public static InlineImageInfo ParseInlineImage(PdfContentParser parser, PdfDictionary colorSpaceDic)
        {
            var dictionary = new PdfDictionary();
            var tokeniser = parser.GetTokeniser();
            while (true)
            {
                var key = parser.ReadPrObject();
                if (key is PdfLiteral literal && literal.ToString() == "ID")
                    break;
                if (!(key is PdfName name))
                    throw new InvalidOperationException("Inline image dictionary key expected");
                dictionary.Put(name, parser.ReadPrObject());
            }

            // After ID comes one white-space byte, then the data
            var start = tokeniser.FilePointer + 1;
            using (var data = new MemoryStream())
            {
                tokeniser.Seek(start);
                var previous = -1;
                while (true)
                {
                    var current = tokeniser.Read();
                    if (current == -1)
                        throw new InvalidOperationException("EI of an inline image not found");
                    if (current == 'E' && IsWhiteSpace(previous))
                    {
                        var position = tokeniser.FilePointer;
                        var next = tokeniser.Read();
                        var after = tokeniser.Read();
                        if (next == 'I' && (after == -1 || IsWhiteSpace(after)))
                        {
                            tokeniser.Seek(position + 1);
                            var bytes = data.ToArray();
                            // the white-space before EI is not data
                            Array.Resize(ref bytes, Math.Max(0, bytes.Length - 1));
                            return new InlineImageInfo(bytes, dictionary);
                        }

                        tokeniser.Seek(position);
                    }

                    data.WriteByte((byte)current);
                    previous = current;
                }
            }
        }

        private static bool IsWhiteSpace(int value) =>
            value == 0 || value == 9 || value == 10 || value == 12 || value == 13 || value == 32;
    }
}
