/*
 * Deletes every link annotation from each page by rebuilding the page's Annots array from only the
 * entries whose Subtype is not Link.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace mideDor.Services.PdfActions
{
    public class RemoveLink : BasePdfAction
    {
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheet)
        {
            // Взято отсюда:
            // https://newbedev.com/delete-annotations-on-page-itextsharp-code-example
            var pageDictionary = reader.GetPageN(pageNumber);
            var annots = pageDictionary.GetAsArray(PdfName.Annots);
            var newAnnots = new PdfArray();
            // Pages without an Annots array are left untouched. Otherwise the array is replaced,
            // even when nothing was removed.
            if (annots != null)
            {
                for (var j = 0; j < annots.Size; j++)
                {
                    var annot = annots.GetAsDict(j);
                    if (!PdfName.Link.Equals(annot.GetAsName(PdfName.Subtype)))
                    {
                        newAnnots.Add(annots[j]);
                    }
                }
                pageDictionary.Put(PdfName.Annots, newAnnots);
            }
        }
    }
}
