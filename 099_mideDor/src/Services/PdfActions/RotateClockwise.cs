using iTextSharp.text.pdf;

namespace mideDor.Services.PdfActions
{
    public class RotateClockwise : BasePdfAction
    {
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheet)
        {
            var pd = reader.GetPageN(pageNumber);
            // 90 (PDF turns pages clockwise by /Rotate) is set as an absolute value and replaces
            // any existing /Rotate instead of adding to it.
            pd.Put(PdfName.Rotate, new PdfNumber(90));
        }
    }
}
