/*
 * Scores a finished module matrix so the eight masks can be compared; lower totals are better.
 * Calculate adds four independent scores over modules[x, y]: long same-colour runs, solid 2×2
 * squares, 1:1:3:1:1 dark/light sequences with a light margin, and how far the dark share strays
 * from half. No state is kept between calls.
 */
namespace mprQRCode.Services.QrCode
{
    /// <summary>
    /// Вычисляет "штрафные очки" шаблонов масок согласно спецификации.
    /// </summary>
    internal static class QrMaskPenalty
    {
        /// <summary>
        /// Вычисляет штраф шаблонов масок для заданной матрицы.
        /// Чем ниже значение - тем лучше (применяется та маска, у которой значение штрафа ниже).
        /// </summary>
        public static int Calculate(bool[,] modules, int size)
        {
            return CalculateAdjacentPenalty(modules, size)
                + CalculateBlockPenalty(modules, size)
                + CalculatePatternPenalty(modules, size)
                + CalculateBalancePenalty(modules, size);
        }

        /// <summary>
        /// Штраф за последовательности из 5 и более модулей одного цвета в строках и столбцах.
        /// Чем меньше штрафов, тем легче будет считать данные.
        /// </summary>
        private static int CalculateAdjacentPenalty(bool[,] modules, int size)
        {
            var penalty = 0;
            for (var i = 0; i < size; i++)
            {
                // With isRow true the walk varies x at fixed y, so each index contributes one row
                // and one column.
                penalty += CalculateLinePenalty(modules, size, i, isRow: true);
                penalty += CalculateLinePenalty(modules, size, i, isRow: false);
            }

            return penalty;
        }

        private static int CalculateLinePenalty(bool[,] modules, int size, int index, bool isRow)
        {
            var penalty = 0;
            var runLength = 1;
            // The first run starts at the line's first module with length 1.
            var previous = isRow ? modules[0, index] : modules[index, 0];

            for (var i = 1; i < size; i++)
            {
                var current = isRow ? modules[i, index] : modules[index, i];
                if (current == previous)
                {
                    runLength++;
                }
                else
                {
                    // A run of 5 scores 3 and a run of 6 scores 4: the run length minus 2.
                    if (runLength >= 5)
                        penalty += runLength - 2;

                    previous = current;
                    runLength = 1;
                }
            }

            // The last run ends at the border without a colour change, so it is scored after the
            // loop.
            if (runLength >= 5)
                penalty += runLength - 2;

            return penalty;
        }

        /// <summary>
        /// Подсчитывает количество блоков 2×2 одинакового цвета.
        /// Чем больше найдено таких блоков - тем сложнее сканировать qr-код
        /// </summary>
        private static int CalculateBlockPenalty(bool[,] modules, int size)
        {
            var penalty = 0;
            for (var r = 0; r < size - 1; r++)
            {
                for (var c = 0; c < size - 1; c++)
                {
                    // Windows overlap: a solid 3×3 area contains four 2×2 windows and adds 12.
                    var value = modules[c, r];
                    if (modules[c + 1, r] == value
                        && modules[c, r + 1] == value
                        && modules[c + 1, r + 1] == value)
                        penalty += 3;
                }
            }

            return penalty;
        }

        private static int CalculatePatternPenalty(bool[,] modules, int size)
        {
            // Checked in both directions from every starting module; each direction that matches
            // adds 40.
            bool[] pattern = [true, false, true, true, true, false, true];
            var penalty = 0;

            for (var r = 0; r < size; r++)
            {
                for (var c = 0; c < size; c++)
                {
                    if (IsPatternAt(modules, size, c, r, pattern, isHorizontal: true))
                        penalty += 40;

                    if (IsPatternAt(modules, size, c, r, pattern, isHorizontal: false))
                        penalty += 40;
                }
            }

            return penalty;
        }

        private static bool IsPatternAt(bool[,] modules, int size, int x, int y, bool[] pattern, bool isHorizontal)
        {
            var remaining = isHorizontal ? size - x : size - y;
            if (remaining < pattern.Length)
                return false;

            for (var i = 0; i < pattern.Length; i++)
            {
                var module = isHorizontal ? modules[x + i, y] : modules[x, y + i];
                if (module != pattern[i])
                    return false;
            }

            // A match also needs four light modules directly before or after it. A sequence with
            // too little room on both sides scores nothing, because HasLightRun rejects runs that
            // leave the matrix.
            return HasLightRun(modules, size, x, y, pattern.Length, isHorizontal, isBefore: true)
                   || HasLightRun(modules, size, x, y, pattern.Length, isHorizontal, isBefore: false);
        }

        private static bool HasLightRun(bool[,] modules, int size, int x, int y, int patternLength, bool isHorizontal, bool isBefore)
        {
            var start = isBefore
                ? (isHorizontal ? x : y) - 4
                : (isHorizontal ? x : y) + patternLength;

            // Modules outside the matrix do not count as light here.
            if (start < 0 || start + 4 > size)
                return false;

            for (var i = 0; i < 4; i++)
            {
                var module = isHorizontal ? modules[start + i, y] : modules[x, start + i];
                if (module)
                    return false;
            }

            return true;
        }

        private static int CalculateBalancePenalty(bool[,] modules, int size)
        {
            var darkModules = 0;
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    if (modules[x, y])
                        darkModules++;
                }
            }

            var totalModules = size * size;
            // Integer division floors both steps. For 21×21 = 441 modules, 270 dark gives 61
            // percent, |61 − 50| / 5 = 2, penalty 20. 230 dark gives 52 percent and penalty 0.
            var percent = darkModules * 100 / totalModules;
            var deviation = System.Math.Abs(percent - 50) / 5;
            return deviation * 10;
        }
    }
}
