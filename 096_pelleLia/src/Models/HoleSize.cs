/*
 * Holds a hole's length and height as doubles and lazily converts each, through FtToMm, to a
 * rounded whole number cached in a private field.
 */
namespace pelleLia.Models
{
    using System;
    using RenbeRia.Utils;

    public class HoleSize
    {
        private int _lengthInMm;
        private int _heightInMm;

        public HoleSize(double length, double height)
        {
            Length = length;
            Height = height;
        }

        public double Length { get; }

        public double Height { get; }

        public int LengthInMm
        {
            get
            {
                // Zero doubles as "not yet computed", so a size that rounds to 0 is recomputed on
                // every read, and NaN yields 0. Math.Round rounds halves to even, so 152.5 becomes
                // 152.
                if (_lengthInMm == 0)
                {
                    if (!double.IsNaN(Length))
                    {
                        _lengthInMm = (int)Math.Round(Length.FtToMm());
                    }
                    else
                        _lengthInMm = 0;
                }

                return _lengthInMm;
            }
        }

        public int HeightInMm
        {
            get
            {
                if (_heightInMm == 0)
                {
                    if (!double.IsNaN(Height))
                    {
                        _heightInMm = (int)Math.Round(Height.FtToMm());
                    }
                    else
                        _heightInMm = 0;
                }

                return _heightInMm;
            }
        }
    }
}
