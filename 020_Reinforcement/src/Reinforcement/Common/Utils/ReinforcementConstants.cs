/*
 * Exposes fixed lookup tables for rebar work as static properties. Each getter builds a new list
 * or array on every access, so a caller can sort, trim or edit its copy without changing what the
 * next caller gets. ReinforcementDiameters, ReinforcementModelDiameters and ReinforcementAreas
 * each hold 29 entries, so a position found in one list can index the others.
 */
namespace Reinforcement.Common.Utils
{
    using System.Collections.Generic;

    /// <summary>
    /// Константы для работы с армированием
    /// </summary>
    public static class ReinforcementConstants
    {
        /// <summary>
        /// Диаметры
        /// </summary>
        public static List<double> ReinforcementDiameters => 
            new List<double> { 4, 4.5, 5, 5.5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 
                11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 22, 25, 28, 32, 36, 40 };

        /// <summary>
        /// Holds the same 29 values, in the same order, as ReinforcementDiameters, but as a
        /// separate copy.
        /// </summary>
        public static List<double> ReinforcementModelDiameters =>
            new List<double> { 4, 4.5, 5, 5.5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 
                11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 22, 25, 28, 32, 36, 40 };

        /// <summary>
        /// Each area sits at the same index as its diameter in the diameter lists; adding or
        /// removing a diameter without changing this array breaks that pairing.
        /// </summary>
        public static double[] ReinforcementAreas => new[] { 12.6, 15.9, 19.6, 23.8, 28.3, 33.2, 38.5, 44.2, 50.3, 56.7, 63.6, 70.9, 78.5, 95.0, 113.1, 132.7,
            153.9, 176.7, 201.1, 227.0, 254.5, 283.5, 314.4, 380.1, 490.9, 615.8, 804.3, 1017.9, 1256.6 };

        /// <summary>
        /// Диаметры
        /// </summary>
        public static double[] ReinforcementStirrupDiameters => new double[] { 4, 4.5, 5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 11, 12 };

        /// <summary>
        /// Масштаб вида
        /// </summary>
        public static int[] ViewScales =>
            new[] { 1, 2, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 100 };

        /// <summary>
        /// Числа от 1 до 10
        /// </summary>
        public static int[] OneToTen =>
            new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
    }
}
