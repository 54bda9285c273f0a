/*
 * Converts between points, screen pixels, millimetres and feet using the screen DPI, and reads the
 * display scaling of the monitor under the mouse through Win32 calls. The DPI values are read once
 * when the class is first used, and every conversion reuses them. For example, 12 pt at 96 DPI
 * gives 16 px, and 96 px at 96 DPI gives 25.4 mm.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenbeRia.Utils;

namespace fenlaLor.Utils
{
    // ReSharper disable once InconsistentNaming
    public static class UnitConverters
    {
        /// <summary>
        /// Win32 flag asking MonitorFromPoint for the nearest monitor when the point lies on none.
        /// </summary>
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// Static initialisers run once per process, so later DPI changes are not picked up.
        /// </summary>
        private static readonly float DpiX = GetDpiX();
        private static readonly float DpiY = GetDpiY();

        /// <summary>
        /// Преобразование пойнтов в пиксели по вертикали
        /// </summary>
        public static double ConvertPtToPx_Vertical(this double pt, double scalingFactor = 1) => 
            pt * DpiY / 72.0;

        /// <summary>
        /// Преобразование пикселей в футы по вертикали
        /// </summary>
        public static double ConvertPxToFt_Vertical(this double valueInPx) =>
            ConvertPxToMm_Vertical(valueInPx).MmToFt();

        /// <summary>
        /// Преобразование пикселей в футы по горизонтали
        /// </summary>
        public static double ConvertPxToFt_Horizontal(this double valueInPx) =>
            ConvertPxToMm_Horizontal(valueInPx).MmToFt();

        /// <summary>
        /// Преобразование пикселей в мм по вертикали
        /// </summary>
        public static double ConvertPxToMm_Vertical(this double valueInPx) => 
            valueInPx * 25.4 / DpiY;

        /// <summary>
        /// Преобразование пиксреля в мм по горизонтали
        /// </summary>
        public static double ConvertPxToMm_Horizontal(this double valueInPx) => 
            valueInPx * 25.4 / DpiX;

        /// <summary>
        /// Получение коэффициента масштабирования текущего монитора
        /// </summary>
        public static float GetScalingAtMouse()
        {
            // Returns 1.0 when no monitor is found or the call reports a non-zero HRESULT.
            var pos = Control.MousePosition;
            var hMon = MonitorFromPoint(new POINT(pos.X, pos.Y), MONITOR_DEFAULTTONEAREST);
            if (hMon == IntPtr.Zero) return 1.0f;
            int hr = GetScaleFactorForMonitor(hMon, out var scale);
            if (hr != 0) return 1.0f;
            // Enum values are percentages, so the cast gives e.g. 150, which becomes 1.5.
            return (int)scale / 100f;
        }

        #region API

        [DllImport("shcore.dll", EntryPoint = "GetScaleFactorForMonitor")]
        private static extern int GetScaleFactorForMonitor(IntPtr hMon, out DEVICE_SCALE_FACTOR pScale);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        /// <summary>
        /// Field layout matches the Win32 POINT, which is passed by value to MonitorFromPoint.
        /// </summary>
        private struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Values are percentages, as reported by GetScaleFactorForMonitor.
        /// </summary>
        private enum DEVICE_SCALE_FACTOR
        {
            SCALE_100_PERCENT = 100,
            SCALE_120_PERCENT = 120,
            SCALE_125_PERCENT = 125,
            SCALE_140_PERCENT = 140,
            SCALE_150_PERCENT = 150,
            SCALE_160_PERCENT = 160,
            SCALE_175_PERCENT = 175,
            SCALE_180_PERCENT = 180,
            SCALE_200_PERCENT = 200
        }

        /// <summary>
        /// Measures DPI from a Graphics created for a null window handle and disposes it right
        /// away.
        /// </summary>
        private static float GetDpiX()
        {
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return graphics.DpiX;
        }

        private static float GetDpiY()
        {
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return graphics.DpiY;
        }

        #endregion
    }
}
