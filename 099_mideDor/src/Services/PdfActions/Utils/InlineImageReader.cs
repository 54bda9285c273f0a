/*
 * Reads one inline image out of a content stream and returns its raw bytes with the "BI" operator
 * written back in front of them. TryRead records the tokeniser position on entry and lets
 * iTextSharp's InlineImageUtils parse the image. If that parse throws, it rewinds and scans the
 * bytes for an "EI" operator with whitespace on both sides instead. The bytes from the recorded
 * start up to the tokeniser's final position are then copied out, so the caller's content bytes
 * must be the same stream the tokeniser reads.
 */
using System;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;

#pragma warning disable 1591
namespace mideDor.Services.PdfActions.Utils
{
    /// <summary>Чтение изображений, сохраненных встроено в содержимое</summary>
    internal static class InlineImageReader
    {
        public const string BeginOperator = "BI";

        /// <summary>Попытаться прочитать встроенное в содержимое изображение и вернуть байты данных</summary>
        /// <param name="parser"><see cref="PdfContentParser"/></param>
        /// <param name="contentBytes">Байты содержимого</param>
        /// <param name="colorSpaceDictionary">Словарь цветов</param>
        /// <returns>Массив байтов содержимого изображения, если оно успешно прочитано. В противном случае - null</returns>
        public static byte[] TryRead(PdfContentParser parser, byte[] contentBytes, PdfDictionary colorSpaceDictionary)
        {
            var tokeniser = parser.GetTokeniser();
            var startPosition = tokeniser.FilePointer;
            try
            {
                InlineImageUtils.ParseInlineImage(parser, colorSpaceDictionary);
            }
            catch (Exception)
            {
                // A failed parse can leave the pointer anywhere, so it is reset before scanning,
                // and the scan also starts from the recorded start.
                tokeniser.Seek(startPosition);
                if (!TrySeekAfterEndOperator(tokeniser, contentBytes, startPosition))
                {
                    return null;
                }
            }

            var endPosition = tokeniser.FilePointer;
            // Null when the tokeniser did not move forward or ended past the array, for example
            // when the given bytes are shorter than the stream the tokeniser reads.
            if (endPosition <= startPosition || endPosition > contentBytes.Length)
                return null;
            
            var length = (int)(endPosition - startPosition);
            // Two extra bytes for the operator. Example: start 100 and end 160 give length 60, a
            // 62-byte buffer with "BI" at 0..1, and the copied data at 2..61.
            var buffer = new byte[length + BeginOperator.Length];
            buffer[0] = (byte)BeginOperator[0];
            buffer[1] = (byte)BeginOperator[1];
            Array.Copy(contentBytes, (int)startPosition, buffer, BeginOperator.Length, length);
            return buffer;
        }

        /// <summary>
        /// Searches forward from start for "EI" with PDF whitespace or an array edge on each side,
        /// and leaves the tokeniser just past the "I". A candidate touching image data on either
        /// side is skipped one byte at a time; returns false when no candidate qualifies.
        /// </summary>
        private static bool TrySeekAfterEndOperator(PrTokeniser tokeniser, byte[] contentBytes, long start)
        {
            var index = (int)start;
            while (index < contentBytes.Length - 1)
            {
                if (contentBytes[index] != (byte)'E' || contentBytes[index + 1] != (byte)'I')
                {
                    index++;
                    continue;
                }

                if (index > 0 && !IsWhiteSpace(contentBytes[index - 1]))
                {
                    index++;
                    continue;
                }

                if (index + 2 < contentBytes.Length && !IsWhiteSpace(contentBytes[index + 2]))
                {
                    index++;
                    continue;
                }

                tokeniser.Seek(index + 2);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The six PDF whitespace bytes: NUL, tab, line feed, form feed, carriage return and space.
        /// </summary>
        private static bool IsWhiteSpace(byte value)
        {
            switch (value)
            {
                case 0:
                case 9:
                case 10:
                case 12:
                case 13:
                case 32:
                    return true;
                default:
                    return false;
            }
        }
    }
}
#pragma warning restore 1591
