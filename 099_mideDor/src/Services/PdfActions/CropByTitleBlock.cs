/*
 * Sets each page's crop box to the area of the sheet's title block. The title block's position and
 * size are converted from sheet feet into page points and scaled by how the page size compares
 * with the sheet outline. Pages are skipped when the outline and title block have the same
 * whole-millimetre size. The four crop values are written as left, bottom, right, top in the
 * page's unrotated coordinates.
 */
using System;
using System.Windows.Media;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Matrix = iTextSharp.text.pdf.parser.Matrix;

namespace mideDor.Services.PdfActions
{
    /// <inheritdoc />
    /// <summary>
    /// Кадрирование по штампу
    /// </summary>
    public class CropByTitleBlock : BasePdfAction
    {
        /// <summary>
        /// Кадрирование по штампу
        /// </summary>
        /// <param name="reader">Pdf reader</param>
        /// <param name="stamper">Pdf stamper</param>
        /// <param name="pageNumber">Номер страницы</param>
        /// <param name="sheet">Экземпляр листа</param>
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheet)
        {
            int outlineWidthMm = sheet.Outline.WidthMm;
            double outlineWidthFt = sheet.Outline.WidthFt;
            int outlineHeightMm = sheet.Outline.HeightMm;
            double outlineHeightFt = sheet.Outline.HeightFt;

            // Если в штампе и обрезке одинаковые размеры - пропускаем кадрирование
            if (outlineWidthMm.Equals(sheet.TitleBlock.WidthMm) && outlineHeightMm.Equals(sheet.TitleBlock.HeightMm))
                return;

            var pd = reader.GetPageN(pageNumber);
            var cropBox = reader.GetCropBox(pageNumber);
            var sheetTitleBlockLeftBottomCorner = sheet.TitleBlock.GetLeftBottomCorner();

            Rectangle pageSizeWithRotation = reader.GetPageSizeWithRotation(pageNumber);
            var sheetOutlineLeftBottomCorner = sheet.Outline.GetLeftBottomCorner();

            float pageWidth = pageSizeWithRotation.Width;
            float pageHeight = pageSizeWithRotation.Height;

            var docWidth = FeetToPoints(outlineWidthFt);
            var docHeight = FeetToPoints(outlineHeightFt);

            var sheetOutlineLeftOffset = FeetToPoints(sheetOutlineLeftBottomCorner.Xft);
            var sheetOutlineBottomOffset = FeetToPoints(sheetOutlineLeftBottomCorner.Yft);

            var sheetTitleBlockLeftOffset = FeetToPoints(sheetTitleBlockLeftBottomCorner.Xft);
            var sheetTitleBlockBottomOffset = FeetToPoints(sheetTitleBlockLeftBottomCorner.Yft);

            // pageWidth / docWidth maps sheet points to page points. Example: an outline 2 ft wide
            // gives docWidth 1728; on an 864 pt wide page the ratio is 0.5, so a 1 ft title block
            // becomes 864 × 0.5 = 432 pt.
            float scalingWidth = FeetToPoints(sheet.TitleBlock.WidthFt) * (pageWidth / docWidth);
            float scalingHeight = FeetToPoints(sheet.TitleBlock.HeightFt) * (pageHeight / docHeight);
            
            // x and y measure from the outline's lower-left corner, so the crop is placed relative
            // to the exported outline. With the title block 0.5 ft right of the outline and a
            // ratio of 0.5, x = 432 × 0.5 = 216 pt.
            var x = (sheetTitleBlockLeftOffset - sheetOutlineLeftOffset) * (pageWidth / docWidth);
            var y = (sheetTitleBlockBottomOffset - sheetOutlineBottomOffset) * (pageHeight / docHeight);

            var arrayt = new PdfArray();
            if (pageSizeWithRotation.Rotation == 0)
            {
                // GetLeft and GetBottom add the offset to the existing crop box's lower-left
                // corner, so a crop box whose origin is not zero keeps that origin.
                arrayt.Add(new PdfNumber(cropBox.GetLeft(x)));
                arrayt.Add(new PdfNumber(cropBox.GetBottom(y)));
                arrayt.Add(new PdfNumber(cropBox.GetLeft(x) + scalingWidth));
                arrayt.Add(new PdfNumber(cropBox.GetBottom(y) + scalingHeight));
            }
            else if (pageSizeWithRotation.Rotation == 90)
            {
                // At 90° the page size is reported with width and height swapped. The visual
                // horizontal offset x therefore becomes the unrotated vertical position, and the
                // visual vertical offset is measured back from the far edge, pageHeight.
                arrayt.Add(new PdfNumber(cropBox.GetLeft(pageHeight - y - scalingHeight)));
                arrayt.Add(new PdfNumber(cropBox.GetBottom(x)));
                arrayt.Add(new PdfNumber(cropBox.GetLeft(pageHeight - y)));
                arrayt.Add(new PdfNumber(cropBox.GetBottom(x) + scalingWidth));
            }
            else
            {
                // Every other rotation, including 180 and 270, swaps x and y and their extents
                // without mirroring either one.
                arrayt.Add(new PdfNumber(cropBox.GetLeft(y)));
                arrayt.Add(new PdfNumber(cropBox.GetBottom(x)));
                arrayt.Add(new PdfNumber(cropBox.GetLeft(y) + scalingHeight));
                arrayt.Add(new PdfNumber(cropBox.GetBottom(x) + scalingWidth));
            }

            pd.Put(PdfName.Cropbox, arrayt);
        }

        private static float MmToPoints(int mm)
        {
            // mm * 72 is integer arithmetic done before the float division; 297 mm gives 21384 /
            // 25.4 ≈ 841.9 pt.
            return mm * 72 / 25.4f;
        }

        private static float FeetToPoints(double feet)
        {
            // One foot is 12 in × 72 pt = 864 pt; the double is narrowed to float before
            // multiplying.
            return (float)feet * 864;
        }

        private static float PointsToMillimeters(float points)
        {
            return points * 25.4f / 72;
        }
    }
}
