namespace ModPlusAPI
{
    using System;

    /// <summary>
    /// Перевод углов между градусами и радианами
    /// </summary>
    public static class AngleExtensions
    {
        /// <summary>
        /// Угол в радианах по углу в градусах, например 90 даёт π/2
        /// </summary>
        /// <param name="degrees">Угол в градусах</param>
        public static double DegreesToRadians(this double degrees) => degrees * Math.PI / 180.0;

        /// <summary>
        /// Угол в градусах по углу в радианах, например π даёт 180
        /// </summary>
        /// <param name="radians">Угол в радианах</param>
        public static double RadiansToDegrees(this double radians) => radians * 180.0 / Math.PI;
    }
}
