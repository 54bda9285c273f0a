using System;

namespace mprQRCode.Services.QrCode
{
    /// <summary>
    /// Таблицы версий QR-кода (1-40) для уровня коррекции ошибок M: размер символа, блоки данных
    /// и коррекции ошибок, центры выравнивающих узоров
    /// </summary>
    internal static class QrVersionTables
    {
        /// <summary>
        /// Для каждой версии: число кодовых слов коррекции в блоке, число блоков и кодовых слов данных
        /// в блоке первой группы, число блоков и кодовых слов данных в блоке второй группы
        /// </summary>
        private static readonly int[][] BlocksM =
        [
            [10, 1, 16, 0, 0], [16, 1, 28, 0, 0], [26, 1, 44, 0, 0], [18, 2, 32, 0, 0], [24, 2, 43, 0, 0],
            [16, 4, 27, 0, 0], [18, 4, 31, 0, 0], [22, 2, 38, 2, 39], [22, 3, 36, 2, 37], [26, 4, 43, 1, 44],
            [30, 1, 50, 4, 51], [22, 6, 36, 2, 37], [22, 8, 37, 1, 38], [24, 4, 40, 5, 41], [24, 5, 41, 5, 42],
            [28, 7, 45, 3, 46], [28, 10, 46, 1, 47], [26, 9, 43, 4, 44], [26, 3, 44, 11, 45], [26, 3, 41, 13, 42],
            [26, 17, 42, 0, 0], [28, 17, 46, 0, 0], [28, 4, 47, 14, 48], [28, 6, 45, 14, 46], [28, 8, 47, 13, 48],
            [28, 19, 46, 4, 47], [28, 22, 45, 3, 46], [28, 3, 45, 23, 46], [28, 21, 45, 7, 46], [28, 19, 47, 10, 48],
            [28, 2, 46, 29, 47], [28, 10, 46, 23, 47], [28, 14, 46, 21, 47], [28, 14, 46, 23, 47], [28, 12, 47, 26, 48],
            [28, 6, 47, 34, 48], [28, 29, 46, 14, 47], [28, 13, 46, 32, 47], [28, 40, 47, 7, 48], [28, 18, 47, 31, 48],
        ];

        /// <summary>
        /// Для каждой версии: координаты центров выравнивающих узоров (по строкам и по столбцам)
        /// </summary>
        private static readonly int[][] AlignmentPatternCenters =
        [
            [], [6, 18], [6, 22], [6, 26], [6, 30], [6, 34], [6, 22, 38], [6, 24, 42], [6, 26, 46], [6, 28, 50],
            [6, 30, 54], [6, 32, 58], [6, 34, 62], [6, 26, 46, 66], [6, 26, 48, 70], [6, 26, 50, 74], [6, 30, 54, 78],
            [6, 30, 56, 82], [6, 30, 58, 86], [6, 34, 62, 90], [6, 28, 50, 72, 94], [6, 26, 50, 74, 98],
            [6, 30, 54, 78, 102], [6, 28, 54, 80, 106], [6, 32, 58, 84, 110], [6, 30, 58, 86, 114],
            [6, 34, 62, 90, 118], [6, 26, 50, 74, 98, 122], [6, 30, 54, 78, 102, 126], [6, 26, 52, 78, 104, 130],
            [6, 30, 56, 82, 108, 134], [6, 34, 60, 86, 112, 138], [6, 30, 58, 86, 114, 142], [6, 34, 62, 90, 118, 146],
            [6, 30, 54, 78, 102, 126, 150], [6, 24, 50, 76, 102, 128, 154], [6, 28, 54, 80, 106, 132, 158],
            [6, 32, 58, 84, 110, 136, 162], [6, 26, 54, 82, 110, 138, 166], [6, 30, 58, 86, 114, 142, 170],
        ];

        /// <summary>
        /// Размер символа в модулях: 21 для версии 1, на 4 больше с каждой версией
        /// </summary>
        public static int GetSize(int version) => 17 + 4 * version;

        /// <summary>
        /// Наименьшая версия, в которую укладываются данные заданной длины в байтовом режиме
        /// </summary>
        /// <param name="byteCount">Длина данных в байтах</param>
        public static int GetMinimalVersion(int byteCount)
        {
            for (var version = 1; version <= 40; version++)
            {
                // индикатор режима, длина и данные
                if (4 + GetCharacterCountBits(version) + byteCount * 8 <= GetTotalDataCodewords(version) * 8)
                    return version;
            }

            throw new ArgumentOutOfRangeException(nameof(byteCount), byteCount, "The content is too long for a QR code");
        }

        /// <summary>
        /// Число кодовых слов данных версии
        /// </summary>
        public static int GetTotalDataCodewords(int version) =>
            GetGroup1Blocks(version) * GetGroup1DataCodewords(version) + GetGroup2Blocks(version) * GetGroup2DataCodewords(version);

        /// <summary>
        /// Число бит длины данных в байтовом режиме
        /// </summary>
        public static int GetCharacterCountBits(int version) => version < 10 ? 8 : 16;

        /// <summary>
        /// Число блоков первой группы
        /// </summary>
        public static int GetGroup1Blocks(int version) => BlocksM[version - 1][1];

        /// <summary>
        /// Число кодовых слов данных в блоке первой группы
        /// </summary>
        public static int GetGroup1DataCodewords(int version) => BlocksM[version - 1][2];

        /// <summary>
        /// Число блоков второй группы
        /// </summary>
        public static int GetGroup2Blocks(int version) => BlocksM[version - 1][3];

        /// <summary>
        /// Число кодовых слов данных в блоке второй группы
        /// </summary>
        public static int GetGroup2DataCodewords(int version) => BlocksM[version - 1][4];

        /// <summary>
        /// Число кодовых слов коррекции ошибок в каждом блоке
        /// </summary>
        public static int GetErrorCorrectionCodewordsPerBlock(int version) => BlocksM[version - 1][0];

        /// <summary>
        /// Центры выравнивающих узоров (для версии 1 - нет)
        /// </summary>
        public static int[] GetAlignmentPatternCenters(int version) => AlignmentPatternCenters[version - 1];
    }
}
