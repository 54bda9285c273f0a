using iTextSharp.text.pdf;

namespace mideDor.Services.PdfActions
{
    public class RotateContraClockwise : BasePdfAction
    {
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheet)
        {
            var pd = reader.GetPageN(pageNumber);
            // Sets an absolute /Rotate of 270 (PDF turns pages clockwise by /Rotate, so this is a
            // quarter turn counter-clockwise), replacing any previous rotation.
            pd.Put(PdfName.Rotate, new PdfNumber(270));
        }
    }
}
