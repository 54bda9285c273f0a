/*
 * Strips printer-added text from a PDF page. The constructor routes every text-showing operator of
 * the content stream (Tj, TJ, ' and ") to one handler, and CustomAction lets the modifier rewrite
 * the given page. The handler drops an operator together with its operands when any of its strings
 * contains the printer name in any letter case, and it keeps every other operator unchanged.
 */
using System.Collections.Generic;
using System.Globalization;
using iTextSharp.text.pdf;
using mideDor.Services.PdfActions.Utils;

namespace mideDor.Services.PdfActions
{
    /// <summary>
    /// Удаление текста, который принтер BullZip дописывает на страницу (надпись со ссылкой на свой сайт):
    /// убираются операторы вывода текста, в строках которых есть имя принтера
    /// </summary>
    public class RemoveText : BasePdfAction
    {
        private const string PrinterText = "bullzip";

        private readonly PdfContentModifier _modifier = new PdfContentModifier();

        /// <summary>
        /// Удаление текста BullZip
        /// </summary>
        public RemoveText()
        {
            _modifier.RegisterOperator("Tj", RemovePrinterText);
            _modifier.RegisterOperator("TJ", RemovePrinterText);
            _modifier.RegisterOperator("'", RemovePrinterText);
            _modifier.RegisterOperator("\"", RemovePrinterText);
        }

        /// <inheritdoc />
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheet)
        {
            _modifier.Modify(reader, pageNumber);
        }

        private static List<PdfObject> RemovePrinterText(PdfLiteral oper, List<PdfObject> operands)
        {
            foreach (var operand in operands)
            {
                // TJ takes an array that mixes strings and spacing numbers, so its elements are
                // scanned one by one; other operands are wrapped into a one-item list.
                var strings = operand is PdfArray array ? array.ArrayList : new List<PdfObject> { operand };
                foreach (var item in strings)
                {
                    // Non-string items such as numbers are skipped. The match is a
                    // case-insensitive substring search, so BullZip in any casing inside longer
                    // text matches; dropping ' or " also drops their move to the next line.
                    if (item is PdfString pdfString
                        && CultureInfo.InvariantCulture.CompareInfo.IndexOf(pdfString.ToUnicodeString(), PrinterText, CompareOptions.IgnoreCase) >= 0)
                        return new List<PdfObject>();
                }
            }

            // Returning the original operands keeps the operator as it was.
            return operands;
        }
    }
}
