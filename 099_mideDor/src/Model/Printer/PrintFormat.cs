/*
 * Describes an immutable paper format sized in whole millimetres. Its orientation is derived from
 * those sizes, and it can optionally name a Revit export paper format. Equality and the hash use
 * only width, height and orientation, so two formats that differ only in name or export paper
 * format compare equal.
 */
using Autodesk.Revit.DB;
using mideDor.Enum;

namespace mideDor.Model.Printer
{
    /// <summary>
    /// Формат печати
    /// </summary>
    public class PrintFormat
    {
        /// <summary>
        /// Height comes before width in the parameter list. For example, (name, 297, 420) gives
        /// HeightMm 297 and WidthMm 420, which is Landscape.
        /// </summary>
        public PrintFormat(string formName, int heightMm, int widthMm, ExportPaperFormat? exportPaperFormat = null)
        {
            FormName = formName;
            WidthMm = widthMm;
            HeightMm = heightMm;
            // A square format such as 210×210 counts as Portrait, because the comparison uses >=.
            OrientationType = heightMm >= widthMm ? OrientationType.Portrait : OrientationType.Landscape;
            ExportPaperFormat = exportPaperFormat;
        }

        /// <summary>
        /// Имя формата
        /// </summary>
        public string FormName { get; }

        /// <summary>
        /// Ширина бумаги, мм
        /// </summary>
        public int WidthMm { get; }

        /// <summary>
        /// Высота бумаги, мм
        /// </summary>
        public int HeightMm { get; }

        /// <summary>
        /// Ориентация бумаги
        /// </summary>
        public OrientationType OrientationType { get; }

        /// <summary>
        /// Формат бумаги метода Document.Export
        /// </summary>
        public ExportPaperFormat? ExportPaperFormat { get; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is PrintFormat other && Equals(other);
        }

        /// <inheritdoc />
        protected bool Equals(PrintFormat other)
        {
            // FormName and ExportPaperFormat are deliberately left out of the comparison, matching
            // GetHashCode.
            return WidthMm == other.WidthMm && HeightMm == other.HeightMm && OrientationType == other.OrientationType;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three compared fields with the multiplier 397. The unchecked block
                // lets the arithmetic wrap on overflow instead of throwing.
                var hashCode = WidthMm;
                hashCode = (hashCode * 397) ^ HeightMm;
                hashCode = (hashCode * 397) ^ (int)OrientationType;
                return hashCode;
            }
        }
    }
}
