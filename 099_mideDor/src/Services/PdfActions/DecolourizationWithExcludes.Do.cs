using System.Collections.Generic;
using iTextSharp.text.pdf;

namespace mideDor.Services.PdfActions
{
    /// <summary>
    /// Обесцвечивание: вложенные формы
    /// </summary>
    public partial class DecolourizationWithExcludes
    {
        /// <summary>
        /// Оператор Do: форма из ресурсов обрабатывается тем же модификатором (каждая форма - один раз, по
        /// номеру ее объекта, даже если она выводится многократно); сам оператор остается как есть
        /// </summary>
        private List<PdfObject> Do(PdfLiteral oper, List<PdfObject> operands)
        {
            var xObjects = _modifier.Resources.GetDirectObject(PdfName.Xobject) as PdfDictionary;
            if (operands[0] is PdfName name && xObjects?.Get(name) is PdfIndirectReference reference)
            {
                if (PdfReader.GetPdfObject(reference) is PrStream stream
                    && PdfName.Form.Equals(stream.GetAsName(PdfName.Subtype))
                    && !_convertedIndirectList.Contains(reference.Number))
                {
                    _convertedIndirectList.Add(reference.Number);
                    Do_Form(stream);
                }
            }

            return operands;
        }
    }
}
