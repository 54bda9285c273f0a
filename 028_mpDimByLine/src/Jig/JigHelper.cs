namespace mpDimByLine.Jig
{
    using Autodesk.AutoCAD.ApplicationServices.Core;

    /// <summary>
    /// Snapping modes move the cursor in jumps, so jigs skip their smoothing thresholds while any
    /// of them is on.
    /// </summary>
    public static class JigHelper
    {
        /// <summary>Checks if POLAR, ORTHO or OSNAP are enabled</summary>
        /// <returns>If POLAR, ORTHO or OSNAP is enabled - true</returns>
        public static bool IsOrthoOrPolarEnabled()
        {
            return IsPolarEnabled() || IsOrthoEnabled() || IsOSnapEnabled();
        }

        /// <summary>Checks if OSNAP system variable is enabled</summary>
        /// <returns>True if OSNAP enabled, otherwise - false</returns>
        public static bool IsOSnapEnabled()
        {
            // Any nonzero OSMODE bit means at least one object snap mode is on.
            return Application.GetSystemVariable("OSMODE") is int mode && mode > 0;
        }

        /// <summary>Checks if AUTOSNAP POLAR tracking is enabled</summary>
        /// <returns>True if POLAR enabled, otherwise - false</returns>
        public static bool IsPolarEnabled()
        {
            // Bit 8 of AUTOSNAP controls polar tracking.
            return Application.GetSystemVariable("AUTOSNAP") is int autoSnap && (autoSnap & 8) != 0;
        }

        /// <summary>Checks if ORTHOMODE is enabled</summary>
        /// <returns>True if ORTHO enabled, otherwise - false</returns>
        public static bool IsOrthoEnabled()
        {
            // A non-int value is treated as off.
            return Application.GetSystemVariable("ORTHOMODE") is int orthoMode && orthoMode != 0;
        }
    }
}
