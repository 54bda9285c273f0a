using RenbeRia.Utils;

namespace mideDor.Model
{
    /// <summary> Представляет угловую точку рамки листа (в мм и в футах) </summary>
    public class CornerPoint
    {
        /// <summary> Initializes a new instance of the <see cref="CornerPoint"/> class. </summary>
        public CornerPoint(double xft, double yft)
        {
            Xft = xft;
            Yft = yft;
            // Millimetres are rounded to whole numbers (1 ft = 304.8 mm is stored as 305). The
            // feet values stay exact.
            Xmm = (int)System.Math.Round(xft.FtToMm());
            Ymm = (int)System.Math.Round(yft.FtToMm());
        }

        /// <summary> Координата точки по оси X (в футах) </summary>
        public double Xft { get; }

        /// <summary> Координата точки по оси Y (в футах) </summary>
        public double Yft { get; }

        /// <summary> Координата точки по оси X (в миллиметрах) </summary>
        public int Xmm { get; }

        /// <summary> Координата точки по оси Y (в миллиметрах) </summary>
        public int Ymm { get; }
    }
}
