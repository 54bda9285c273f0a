/*
 * Works out a sheet's printable size and lower-left corner in feet, either from the Revit sheet
 * outline or from the box around all of its title blocks. Define must run before the size or
 * corner is read. SetPrintedInfo then overrides them with a print format's size and a given
 * corner, first saving the values it replaces. Once anything has been saved, every later Define
 * call restores those saved values instead of measuring again.
 */
using System.Collections.Generic;
using System.Linq;
using RenbeRia.Utils;
using mideDor.Model.Printer;

namespace mideDor.Model
{
    public class SheetOutline
    {
        private readonly SheetRowItem _sheet;
        private readonly List<TitleBlock> _titleBlocks;

        private double _widthFtCached;
        private double _heightFtCached;
        private CornerPoint _leftBottomCorner;
        private CornerPoint _leftBottomCornerCached;
        /// <summary>
        /// Set by SetPrintedInfo and never cleared here, so from then on Define always takes the
        /// restore path and ignores byOutline.
        /// </summary>
        private bool _hasCached;

        public SheetOutline(SheetRowItem sheet, List<TitleBlock> titleBlocks)
        {
            _sheet = sheet;
            _titleBlocks = titleBlocks;
        }

        /// <summary>
        /// Rounded to the nearest whole millimetre before truncating to int, so a tiny
        /// floating-point shortfall does not drop a millimetre.
        /// </summary>
        public int WidthMm => (int)System.Math.Round(NumericExtensions.FtToMm(WidthFt));

        public double WidthFt { get; private set; }

        public int HeightMm => (int)System.Math.Round(NumericExtensions.FtToMm(HeightFt));

        public double HeightFt { get; private set; }

        public CornerPoint GetLeftBottomCorner() =>
            _leftBottomCorner;

        public void SetPrintedInfo(PrintFormat printFormat, CornerPoint cornerPoint)
        {
            // Saves the current values before overwriting them. A second call with no Define in
            // between would save the first printed values instead of the measured ones.
            _widthFtCached = WidthFt;
            _heightFtCached = HeightFt;
            _leftBottomCornerCached = _leftBottomCorner;
            _hasCached = true;
            WidthFt = printFormat.WidthMm.MmToFt();
            HeightFt = printFormat.HeightMm.MmToFt();
            _leftBottomCorner = cornerPoint;
        }

        public void Define(bool byOutline)
        {
            if (_hasCached)
            {
                RestoreOriginInfo();
            }
            else
            {
                if (byOutline)
                    DefineByOutline();
                else
                    DefineByAllTitleBlocks();
            }
        }

        private void RestoreOriginInfo()
        { 
            WidthFt = _widthFtCached;
            HeightFt = _heightFtCached;
            _leftBottomCorner = _leftBottomCornerCached;
        }

        private void DefineByOutline()
        {
            var viewSheet = _sheet.RevitView;
            var outLine = viewSheet.Outline;
            // Each list holds one value, so the Min calls below just return the outline's minimum
            // U and V.
            var leftBottomXs = new List<double> { outLine.Min.U };
            var leftBottomYs = new List<double> { outLine.Min.V };

            // The sheet outline's U and V extents give the width and height directly.
            WidthFt = outLine.Max.U - outLine.Min.U;
            HeightFt = outLine.Max.V - outLine.Min.V;
            _leftBottomCorner = new CornerPoint(leftBottomXs.Min(), leftBottomYs.Min());
        }

        /// <summary>
        /// Define outline by all title blocks on sheet
        /// </summary>
        private void DefineByAllTitleBlocks()
        {
            // A single title block sets the size and corner from that block; multiple
            // blocks move the corner to their shared minimum.
            if (_titleBlocks.Count == 1)
            {
                WidthFt = _titleBlocks[0].WidthFt;
                HeightFt = _titleBlocks[0].HeightFt;
                _leftBottomCorner = _titleBlocks[0].GetLeftBottomCorner();
            }
            else
            {
                // Both edges of every block go into the lists. For example, blocks at (0,0) sized
                // 2×1 and at (2,0) sized 1×1 give xs {0,2,2,3} and ys {0,1,0,1}, so the width is
                // 3, the height is 1 and the corner is (0,0).
                var xs = new List<double>();
                var ys = new List<double>();
                foreach (var titleBlock in _titleBlocks)
                {
                    var titleBlockLbc = titleBlock.GetLeftBottomCorner();
                    xs.Add(titleBlockLbc.Xft);
                    xs.Add(titleBlockLbc.Xft + titleBlock.WidthFt);
                    ys.Add(titleBlockLbc.Yft);
                    ys.Add(titleBlockLbc.Yft + titleBlock.HeightFt);
                }

                WidthFt = xs.Max() - xs.Min();
                HeightFt = ys.Max() - ys.Min();
                _leftBottomCorner = new CornerPoint(xs.Min(), ys.Min());
            }
        }
    }
}
