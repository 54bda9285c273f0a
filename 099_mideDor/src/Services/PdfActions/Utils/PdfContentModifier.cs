using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;

#pragma warning disable 1591
namespace mideDor.Services.PdfActions.Utils
{
    /// <summary>
    /// Обработчик оператора содержимого: получает оператор и его операнды (оператор - последним элементом) и
    /// возвращает то, что записать вместо них (также с оператором последним; пустой список удаляет оператор)
    /// </summary>
    public delegate List<PdfObject> ContentOperator(PdfLiteral oper, List<PdfObject> operands);

    /// <summary>
    /// Переписывает содержимое страниц и форм оператор за оператором: зарегистрированные операторы заменяются
    /// тем, что вернул их обработчик, остальные и встроенные изображения переносятся как есть
    /// </summary>
    public class PdfContentModifier
    {
        private readonly Dictionary<string, ContentOperator> _operators = new Dictionary<string, ContentOperator>();

        /// <summary>
        /// Ресурсы обрабатываемого содержимого (вложенная форма видит свои ресурсы поверх ресурсов страницы)
        /// </summary>
        public PdfResourceDictionary Resources { get; } = new PdfResourceDictionary();

        /// <summary>
        /// Зарегистрировать обработчик оператора (повторная регистрация заменяет прежний)
        /// </summary>
        public void RegisterOperator(string oper, ContentOperator contentOperator)
        {
            _operators[oper] = contentOperator;
        }

        /// <summary>
        /// Переписать содержимое страницы
        /// </summary>
        public void Modify(PdfReader reader, int pageNumber)
        {
            var page = reader.GetPageN(pageNumber);
            var content = reader.GetPageContent(pageNumber);
            reader.SetPageContent(pageNumber, Modify(content, page.GetAsDict(PdfName.Resources)));
        }

        /// <summary>
        /// Переписать байты содержимого с заданными ресурсами
        /// </summary>
        public byte[] Modify(byte[] contentBytes, PdfDictionary resources)
        {
            Resources.Push(resources);
            try
            {
                var parser = new PdfContentParser(new PrTokeniser(contentBytes));
                var operands = new List<PdfObject>();
                using (var output = new MemoryStream())
                {
                    while (parser.Parse(operands).Count > 0)
                    {
                        var oper = (PdfLiteral)operands[operands.Count - 1];
                        if (oper.ToString() == InlineImageReader.BeginOperator)
                        {
                            var colorSpaces = Resources.GetDirectObject(PdfName.Colorspace) as PdfDictionary;
                            var image = InlineImageReader.TryRead(parser, contentBytes, colorSpaces);
                            if (image != null)
                            {
                                output.Write(image, 0, image.Length);
                                output.WriteByte((byte)'\n');
                            }

                            continue;
                        }

                        var result = _operators.TryGetValue(oper.ToString(), out var contentOperator)
                            ? contentOperator(oper, new List<PdfObject>(operands))
                            : operands;
                        Write(output, result);
                    }

                    return output.ToArray();
                }
            }
            finally
            {
                Resources.Pop();
            }
        }

        private static void Write(Stream output, List<PdfObject> objects)
        {
            if (objects == null || objects.Count == 0)
                return;
            for (var i = 0; i < objects.Count; i++)
            {
                objects[i].ToPdf(null, output);
                output.WriteByte(i == objects.Count - 1 ? (byte)'\n' : (byte)' ');
            }
        }
    }
}
#pragma warning restore 1591
