// Stand-in of iTextSharp's PDF parser: a content processor that walks the content of a page through the
// LGPL port's PdfContentParser, keeps the current transformation matrix (q/Q/cm, forms) and tells a listener
// about text blocks, text showing operators and images (XObjects and inline images).
namespace iTextSharp.text.pdf.parser
{
    using System.Collections.Generic;
    using iTextSharp.text.pdf;

    /// <summary>
    /// Слушатель обработки содержимого
    /// </summary>
    public interface IRenderListener
    {
        /// <summary>Начало текстового блока (BT)</summary>
        void BeginTextBlock();

        /// <summary>Конец текстового блока (ET)</summary>
        void EndTextBlock();

        /// <summary>Вывод текста (Tj, TJ, ', ")</summary>
        void RenderText(TextRenderInfo renderInfo);

        /// <summary>Вывод изображения</summary>
        void RenderImage(ImageRenderInfo renderInfo);
    }

    /// <summary>
    /// Матрица преобразования 3x3 (последний столбец 0, 0, 1), элементы по индексам I11..I33
    /// </summary>
    public class Matrix
    {
        public const int I11 = 0;
        public const int I12 = 1;
        public const int I13 = 2;
        public const int I21 = 3;
        public const int I22 = 4;
        public const int I23 = 5;
        public const int I31 = 6;
        public const int I32 = 7;
        public const int I33 = 8;

        private readonly float[] _values = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        /// <summary>Единичная матрица</summary>
        public Matrix()
        {
        }

        /// <summary>Матрица a b c d e f, как у оператора cm</summary>
        public Matrix(float a, float b, float c, float d, float e, float f)
        {
            _values[I11] = a;
            _values[I12] = b;
            _values[I21] = c;
            _values[I22] = d;
            _values[I31] = e;
            _values[I32] = f;
        }

        /// <summary>Элемент по индексу</summary>
        public float this[int index] => _values[index];

        /// <summary>Произведение this * by</summary>
        public Matrix Multiply(Matrix by)
        {
            var a = _values;
            var b = by._values;
            return new Matrix(
                (a[I11] * b[I11]) + (a[I12] * b[I21]),
                (a[I11] * b[I12]) + (a[I12] * b[I22]),
                (a[I21] * b[I11]) + (a[I22] * b[I21]),
                (a[I21] * b[I12]) + (a[I22] * b[I22]),
                (a[I31] * b[I11]) + (a[I32] * b[I21]) + b[I31],
                (a[I31] * b[I12]) + (a[I32] * b[I22]) + b[I32]);
        }
    }

    /// <summary>
    /// Выведенный текст: строки оператора вывода текста
    /// </summary>
    public class TextRenderInfo
    {
        private readonly string _text;

        /// <inheritdoc />
        public TextRenderInfo(string text, Matrix ctm)
        {
            _text = text;
            Ctm = ctm;
        }

        /// <summary>Матрица преобразования на момент вывода</summary>
        public Matrix Ctm { get; }

        /// <summary>Текст (байты строк, прочитанные как текст PDF)</summary>
        public string GetText() => _text;
    }

    /// <summary>
    /// Выведенное изображение
    /// </summary>
    public class ImageRenderInfo
    {
        private readonly Matrix _ctm;
        private readonly PdfIndirectReference _reference;

        /// <inheritdoc />
        public ImageRenderInfo(Matrix ctm, PdfIndirectReference reference)
        {
            _ctm = ctm;
            _reference = reference;
        }

        /// <summary>Матрица преобразования изображения (единичный квадрат в место на странице)</summary>
        public Matrix GetImageCTM() => _ctm;

        /// <summary>Ссылка на изображение (null у встроенного)</summary>
        public PdfIndirectReference GetRef() => _reference;

        /// <summary>Изображение или null, если его нет в файле (у встроенного изображения)</summary>
        public PdfImageObject GetImage() =>
            _reference == null ? null : PdfReader.GetPdfObject(_reference) is PrStream stream ? new PdfImageObject(stream) : null;
    }

    /// <summary>
    /// Обработка содержимого страниц документа
    /// </summary>
    public class PdfReaderContentParser
    {
        private readonly PdfReader _reader;

        /// <inheritdoc />
        public PdfReaderContentParser(PdfReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Обрабатывает содержимое страницы, сообщая слушателю о тексте и изображениях
        /// </summary>
        public T ProcessContent<T>(int pageNumber, T renderListener)
            where T : IRenderListener
        {
            var page = _reader.GetPageN(pageNumber);
            var resources = page.GetAsDict(PdfName.Resources);
            Process(ContentByteUtils.GetContentBytesFromContentObject(page.Get(PdfName.Contents)), resources, new Matrix(), renderListener);
            return renderListener;
        }

        private static void Process(byte[] content, PdfDictionary resources, Matrix ctm, IRenderListener listener)
        {
            var parser = new PdfContentParser(new PrTokeniser(content));
            var operands = new List<PdfObject>();
            var states = new Stack<Matrix>();
            while (parser.Parse(operands).Count > 0)
            {
                var oper = operands[operands.Count - 1].ToString();
                switch (oper)
                {
                    case "q":
                        states.Push(ctm);
                        break;
                    case "Q":
                        if (states.Count > 0)
                            ctm = states.Pop();
                        break;
                    case "cm":
                        ctm = new Matrix(Number(operands, 0), Number(operands, 1), Number(operands, 2), Number(operands, 3), Number(operands, 4), Number(operands, 5))
                            .Multiply(ctm);
                        break;
                    case "BT":
                        listener.BeginTextBlock();
                        break;
                    case "ET":
                        listener.EndTextBlock();
                        break;
                    case "Tj":
                    case "'":
                    case "\"":
                    case "TJ":
                        // Unlike iTextSharp, this stub keeps no text state (Tm, Td, Tf and the
                        // rest are skipped) and does not decode through the font's encoding. It
                        // also sends a whole TJ array as one joined call, where iTextSharp reports
                        // each string of the array separately.
                        listener.RenderText(new TextRenderInfo(TextOf(operands), ctm));
                        break;
                    case "BI":
                        InlineImageUtils.ParseInlineImage(parser, resources?.GetAsDict(PdfName.Colorspace));
                        // The inline image's dictionary and data are read only to move the parser
                        // past EI and are then dropped. The info gets a null reference, so
                        // GetImage gives null here, unlike iTextSharp, which builds the image
                        // object from the inline data.
                        listener.RenderImage(new ImageRenderInfo(ctm, null));
                        break;
                    case "Do":
                        Do(operands[0] as PdfName, resources, ctm, listener);
                        break;
                }
            }
        }

        private static void Do(PdfName name, PdfDictionary resources, Matrix ctm, IRenderListener listener)
        {
            var xObjects = resources?.GetAsDict(PdfName.Xobject);
            if (name == null || xObjects == null)
                return;
            var reference = xObjects.GetAsIndirectObject(name);
            if (!(PdfReader.GetPdfObject(xObjects.Get(name)) is PrStream stream))
                return;
            var subtype = stream.GetAsName(PdfName.Subtype);
            if (PdfName.Image.Equals(subtype))
            {
                listener.RenderImage(new ImageRenderInfo(ctm, reference));
            }
            else if (PdfName.Form.Equals(subtype))
            {
                var formMatrix = new Matrix();
                var matrixArray = stream.GetAsArray(PdfName.Matrix);
                if (matrixArray != null && matrixArray.Size == 6)
                {
                    formMatrix = new Matrix(
                        matrixArray.GetAsNumber(0).FloatValue, matrixArray.GetAsNumber(1).FloatValue, matrixArray.GetAsNumber(2).FloatValue,
                        matrixArray.GetAsNumber(3).FloatValue, matrixArray.GetAsNumber(4).FloatValue, matrixArray.GetAsNumber(5).FloatValue);
                }

                Process(
                    PdfReader.GetStreamBytes(stream),
                    stream.GetAsDict(PdfName.Resources) ?? resources,
                    formMatrix.Multiply(ctm),
                    listener);
            }
        }

        private static float Number(List<PdfObject> operands, int index) => ((PdfNumber)operands[index]).FloatValue;

        private static string TextOf(List<PdfObject> operands)
        {
            var text = new System.Text.StringBuilder();
            for (var i = 0; i < operands.Count - 1; i++)
            {
                if (operands[i] is PdfString pdfString)
                {
                    text.Append(pdfString.ToUnicodeString());
                }
                else if (operands[i] is PdfArray array)
                {
                    for (var j = 0; j < array.Size; j++)
                    {
                        if (array[j] is PdfString item)
                            text.Append(item.ToUnicodeString());
                    }
                }
            }

            return text.ToString();
        }
    }
}
