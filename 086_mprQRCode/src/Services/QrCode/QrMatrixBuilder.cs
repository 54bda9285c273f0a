/*
 * Lays out a QR symbol as a square bool matrix indexed [x, y], where true is a dark module. Build
 * must keep its order: fixed patterns are drawn first through SetFunctionModule, which also marks
 * them in _isFunctionModule. Only then are codeword bits placed and masks applied, and both steps
 * skip every marked module. Each of the eight masks is tried and scored with QrMaskPenalty, the
 * lowest-scoring one is applied for good, and its format bits are written last. The matrix size
 * comes from QrVersionTables.
 */
using System;

namespace mprQRCode.Services.QrCode
{
    /// <summary>
    /// Построитель матрицы модулей QR-кода.
    /// Создаёт сетку модулей, рисует шаблоны, размещает кодовые слова данных и выбирает лучшую маску.
    /// </summary>
    internal class QrMatrixBuilder
    {
        /// <summary>
        /// Indexed by mask number 0–7; DrawFormatInformation writes the selected entry bit by bit.
        /// </summary>
        private static readonly int[] FormatInformationM =
        [
            0x5412, 0x5125, 0x5E7C, 0x5B4B, 0x45F9, 0x40CE, 0x4F97, 0x4AA0,
        ];

        private readonly int _version;
        private readonly int _size;
        private readonly bool[,] _modules;
        /// <summary>
        /// Marks modules owned by fixed patterns and reserved format areas; PlaceCodewords and
        /// ApplyMask leave these alone.
        /// </summary>
        private readonly bool[,] _isFunctionModule;

        public QrMatrixBuilder(int version)
        {
            _version = version;
            _size = QrVersionTables.GetSize(version);
            _modules = new bool[_size, _size];
            _isFunctionModule = new bool[_size, _size];
        }

        public bool[,] Build(byte[] codewords)
        {
            DrawFinderPatterns();
            DrawAlignmentPatterns();
            DrawTimingPatterns();
            DrawDarkModuleAndReserveFormat();

            // Only versions 7 and above get the two version-information blocks.
            if (_version >= 7)
                DrawVersionInformation();

            PlaceCodewords(codewords);

            // SelectBestMask leaves the data unmasked, so the winning mask is applied once more
            // here. Its format bits are then redrawn, replacing those left by the last trial mask.
            var bestMask = SelectBestMask();
            ApplyMask(bestMask);
            DrawFormatInformation(bestMask);

            return _modules;
        }

        private void DrawFinderPatterns()
        {
            // Три поисковых узора 7×7 в углах, окружённые светлой рамкой.
            DrawFinderPattern(0, 0);
            // Top-right and bottom-left finders; separator modules that would fall outside the
            // matrix are dropped by SetFunctionModule's bounds check.
            DrawFinderPattern(_size - 7, 0);
            DrawFinderPattern(0, _size - 7);
        }

        private void DrawFinderPattern(int left, int top)
        {
            for (var dy = -1; dy <= 7; dy++)
            {
                for (var dx = -1; dx <= 7; dx++)
                {
                    var x = left + dx;
                    var y = top + dy;
                    if (x < 0 || x >= _size || y < 0 || y >= _size)
                        continue;

                    // Chebyshev distance from the centre (3,3): 0–1 is the dark core, 2 the light
                    // ring, 3 the dark border, and 4 (dx or dy of −1 or 7) the light separator.
                    var distance = Math.Max(Math.Abs(dx - 3), Math.Abs(dy - 3));
                    var isDark = distance != 2 && distance <= 3;
                    SetFunctionModule(x, y, isDark);
                }
            }
        }

        private void DrawAlignmentPatterns()
        {
            var centers = QrVersionTables.GetAlignmentPatternCenters(_version);
            foreach (var cy in centers)
            {
                foreach (var cx in centers)
                {
                    // Пропускаем центры, совпадающие с поисковыми узорами
                    if (IsFinderPatternCorner(cx, cy, centers))
                        continue;

                    for (var dy = -2; dy <= 2; dy++)
                    {
                        for (var dx = -2; dx <= 2; dx++)
                        {
                            var distance = Math.Max(Math.Abs(dx), Math.Abs(dy));
                            // Dark at distances 0 and 2 and light at 1, giving a 5×5 pattern
                            // around (cx, cy); any part outside the matrix is clipped.
                            SetFunctionModule(cx + dx, cy + dy, distance != 1);
                        }
                    }
                }
            }
        }

        private bool IsFinderPatternCorner(int centerX, int centerY, int[] centers)
        {
            // Only the three corners that hold finder patterns are excluded; the (last, last)
            // combination keeps its alignment pattern.
            var last = centers[^1];
            var first = centers[0];

            return (centerX == first && centerY == first)
                   || (centerX == last && centerY == first)
                   || (centerX == first && centerY == last);
        }

        private void DrawTimingPatterns()
        {
            // Синхронизирующие линии в строке 6 и столбце 6 между поисковыми узорами.
            for (var i = 8; i < _size - 8; i++)
            {
                // Runs from 8 to size − 9, between the finder separators. Even positions are dark,
                // so for an odd size the line both starts and ends dark.
                var isDark = (i % 2) == 0;
                SetFunctionModule(i, 6, isDark);
                SetFunctionModule(6, i, isDark);
            }
        }

        /// <summary>
        /// Тёмный модуль и резервирование областей под информацию о формате.
        /// На эти модули никогда не влияет выбранная маска.
        /// </summary>
        private void DrawDarkModuleAndReserveFormat()
        {
            // Области информации о формате, каждая размером 1 × 9
            for (var i = 0; i <= 8; i++)
            {
                // Position 6 is where the timing lines cross row 8 and column 8, so the format
                // area skips it.
                if (i == 6)
                    continue;

                SetFunctionModule(i, 8, false);
                SetFunctionModule(8, i, false);
            }

            for (var i = 0; i < 8; i++)
            {
                SetFunctionModule(_size - 1 - i, 8, false);
                // With i = 7 this reserves (8, size − 8) as light, so the dark module must be set
                // after this loop to end up dark.
                SetFunctionModule(8, _size - 1 - i, false);
            }

            // Всегда тёмный модуль
            SetFunctionModule(8, _size - 8, true);
        }

        private void DrawVersionInformation()
        {
            var versionInfo = ComputeVersionInformation(_version);
            // Spreads 18 bits over two 6×3 blocks: bit i goes to (i / 3, size − 11 + i % 3) and
            // its mirror. For i = 5 that is (1, size − 9) and (size − 9, 1).
            for (var i = 0; i < 18; i++)
            {
                var isDark = ((versionInfo >> i) & 1) == 1;
                var row = i / 3;
                var col = _size - 11 + (i % 3);

                SetFunctionModule(row, col, isDark);
                SetFunctionModule(col, row, isDark);
            }
        }

        private int ComputeVersionInformation(int version)
        {
            // Clears bits 17 down to 12 by XOR-ing a shifted fixed constant whenever the current
            // top bit is set. The 12-bit remainder is then appended below the 6 version bits.
            var rem = version << 12;
            for (var i = 0; i < 6; i++)
            {
                if (((rem >> (17 - i)) & 1) == 1)
                    rem ^= 0x1F25 << (5 - i);
            }

            return (version << 12) | (rem & 0xFFF);
        }

        private void PlaceCodewords(byte[] codewords)
        {
            var bitIndex = 0;
            var upward = true;

            // Walks two-column strips from the right edge leftwards, alternating upward and
            // downward passes; within each row the right column is filled before the left.
            for (var right = _size - 1; right >= 1; right -= 2)
            {
                // Column 6 holds the vertical timing line, so this strip shifts to columns 5 and
                // 4; the remaining strips become 3–2 and 1–0.
                if (right == 6)
                    right = 5;

                for (var step = 0; step < _size; step++)
                {
                    var y = upward ? _size - 1 - step : step;

                    for (var col = 0; col < 2; col++)
                    {
                        var x = right - col;
                        if (_isFunctionModule[x, y])
                            continue;

                        var isDark = false;
                        // Bits are taken most significant first; modules left over after the last
                        // codeword stay light.
                        if (bitIndex < codewords.Length * 8)
                        {
                            var bit = (codewords[bitIndex / 8] >> (7 - (bitIndex % 8))) & 1;
                            isDark = bit == 1;
                            bitIndex++;
                        }

                        _modules[x, y] = isDark;
                    }
                }

                upward = !upward;
            }
        }

        private int SelectBestMask()
        {
            var bestMask = 0;
            var bestPenalty = int.MaxValue;

            for (var mask = 0; mask < 8; mask++)
            {
                // Format bits are drawn before scoring so the penalty covers the whole symbol as
                // it would appear with this mask.
                ApplyMask(mask);
                DrawFormatInformation(mask);
                var penalty = QrMaskPenalty.Calculate(_modules, _size);
                // The strict comparison keeps the lowest mask number on ties.
                if (penalty < bestPenalty)
                {
                    bestPenalty = penalty;
                    bestMask = mask;
                }

                // Revert the mask so the next iteration evaluates from a pristine state.
                ApplyMask(mask);
            }

            return bestMask;
        }

        private void ApplyMask(int mask)
        {
            for (var y = 0; y < _size; y++)
            {
                for (var x = 0; x < _size; x++)
                {
                    if (_isFunctionModule[x, y])
                        continue;

                    var invert = GetMaskValue(mask, x, y);
                    if (invert)
                        _modules[x, y] = !_modules[x, y];
                }
            }
        }

        /// <summary>
        /// The default arm serves mask 7; x is the first index and y the second of _modules.
        /// </summary>
        private bool GetMaskValue(int mask, int x, int y) => mask switch
        {
            0 => (x + y) % 2 == 0,
            1 => y % 2 == 0,
            2 => x % 3 == 0,
            3 => (x + y) % 3 == 0,
            4 => ((y / 2) + (x / 3)) % 2 == 0,
            5 => ((x * y) % 2) + ((x * y) % 3) == 0,
            6 => ((((x * y) % 2) + ((x * y) % 3)) % 2) == 0,
            _ => ((((x + y) % 2) + ((x * y) % 3)) % 2) == 0,
        };

        /// <summary>
        /// Записывает 15 бит информации о формате (уровень коррекции M и номер маски)
        /// в две копии рядом с поисковыми узорами.
        /// </summary>
        private void DrawFormatInformation(int mask)
        {
            // Bit 0 is written first. The first copy skips index 6 in both row 8 and column 8,
            // where the timing lines cross.
            var formatBits = FormatInformationM[mask];

            for (var i = 0; i < 15; i++)
            {
                var bit = (formatBits >> i) & 1;
                // Second copy: bits 0–7 run leftwards from (size − 1, 8), and bits 8–14 fill
                // column 8 from size − 7 to size − 1, leaving the dark module at (8, size − 8)
                // untouched.
                var isDark = bit == 1;

                // первая копия около левого верхнего поискового узора
                if (i < 6)
                    _modules[8, i] = isDark;
                else if (i == 6)
                    _modules[8, 7] = isDark;
                else if (i == 7)
                    _modules[8, 8] = isDark;
                else if (i == 8)
                    _modules[7, 8] = isDark;
                else
                    _modules[14 - i, 8] = isDark;

                // вторая копия около правого верхнего и левого нижнего поисковых узоров
                if (i < 8)
                    _modules[_size - 1 - i, 8] = isDark;
                else
                    _modules[8, _size - 15 + i] = isDark;
            }
        }

        private void SetFunctionModule(int x, int y, bool isDark)
        {
            // Coordinates outside the matrix are ignored, so finder separators and alignment
            // patterns near the edge can be drawn without their own range checks.
            if (x < 0 || x >= _size || y < 0 || y >= _size)
                return;

            _modules[x, y] = isDark;
            _isFunctionModule[x, y] = true;
        }
    }
}
