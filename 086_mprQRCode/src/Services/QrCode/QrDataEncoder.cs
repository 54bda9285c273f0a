using System.Collections.Generic;
using System.Text;

namespace mprQRCode.Services.QrCode
{
    /// <summary>
    /// Кодирует входную байтовую строку в поток кодовых слов QR.
    /// Разбивает на блоки данных и вычисляет коррекцию ошибок.
    /// </summary>
    internal static class QrDataEncoder
    {
        /// <summary>
        /// 0100 is the QR byte-mode indicator; content is always encoded as UTF-8 bytes in this
        /// mode.
        /// </summary>
        private const int ByteModeIndicator = 0b0100;

        /// <summary>
        /// The two pad bytes alternate, starting with 0xEC, to fill the capacity left after the
        /// data.
        /// </summary>
        private static readonly byte[] PadBytes = [0xEC, 0x11];

        /// <summary>
        /// Кодирует строку в кодовые слова QR-кода
        /// </summary>
        public static byte[] Encode(string content, int version)
        {
            // The byte count, not the string length, decides the version, so non-ASCII characters
            // take two to four bytes each.
            var contentBytes = Encoding.UTF8.GetBytes(content);
            var dataCodewords = BuildDataCodewords(contentBytes, version);
            // The version must come from GetVersion for the same content, otherwise
            // BuildDataCodewords overflows or truncates.
            return InterleaveWithErrorCorrection(dataCodewords, version);
        }

        /// <summary>
        /// Определяет минимальную версию, в которую укладывается контент.
        /// </summary>
        /// <param name="content">Содержимое QR-кода</param>
        public static int GetVersion(string content)
        {
            return QrVersionTables.GetMinimalVersion(Encoding.UTF8.GetByteCount(content));
        }

        /// <summary>
        /// Result is exactly the total data codeword count for the version; bits beyond it are
        /// dropped by ToArray.
        /// </summary>
        private static byte[] BuildDataCodewords(byte[] contentBytes, int version)
        {
            var totalDataCodewordsCount = QrVersionTables.GetTotalDataCodewords(version);
            var writer = new BitWriter();

            // Индикатор режима (4 бита)
            writer.Write(ByteModeIndicator, 4);

            // Длина контента (8 или 16 бит в зависимости от версии)
            writer.Write(contentBytes.Length, QrVersionTables.GetCharacterCountBits(version));

            foreach (var b in contentBytes)
                writer.Write(b, 8);

            // Терминатор (до 4 нулевых бит); терминатор укорачивается, если ёмкости больше нет.
            var remainingBits = totalDataCodewordsCount * 8 - writer.BitCount;
            // With 3 bits of capacity left only 3 zero bits are written; with 0 or less nothing is
            // written.
            writer.Write(0, remainingBits < 4 ? remainingBits : 4);

            // Выравнивание по границе байта для завершения последнего байта.
            writer.PadToByteBoundary();

            // Чередуем байты заполнения (0xEC, 0x11) до полной ёмкости.
            var codewords = writer.ToArray(totalDataCodewordsCount);
            // Padding starts right after the last fully written byte, e.g. 10 written bytes of 16
            // give EC 11 EC 11 EC 11.
            for (var i = writer.ByteCount; i < totalDataCodewordsCount; i++)
                codewords[i] = PadBytes[(i - writer.ByteCount) % PadBytes.Length];

            return codewords;
        }

        /// <summary>
        /// Разбивает кодовые слова данных на блоки согласно спецификации QR, вычисляет коррекцию ошибок
        /// для каждого блока и выводит итоговый поток: сначала кодовые слова данных чередуясь между
        /// блоками, затем коды коррекции ошибок чередуясь между блоками.
        /// </summary>
        private static byte[] InterleaveWithErrorCorrection(byte[] dataCodewords, int version)
        {
            var group1BlocksCount = QrVersionTables.GetGroup1Blocks(version);
            var group1DataCodewords = QrVersionTables.GetGroup1DataCodewords(version);
            var group2BlocksCount = QrVersionTables.GetGroup2Blocks(version);
            var group2DataCodewords = QrVersionTables.GetGroup2DataCodewords(version);
            var errorCorrectionCount = QrVersionTables.GetErrorCorrectionCodewordsPerBlock(version);

            var dataBlocks = new List<byte[]>();
            var correctionBlocks = new List<byte[]>();

            var offset = 0;
            // Group 1 blocks come first and take the leading codewords; group 2 blocks follow in
            // the same sequence.
            for (var i = 0; i < group1BlocksCount + group2BlocksCount; i++)
            {
                var blockSize = i < group1BlocksCount
                    ? group1DataCodewords
                    : group2DataCodewords;

                var block = new byte[blockSize];
                for (var j = 0; j < blockSize; j++)
                    block[j] = dataCodewords[offset++];

                dataBlocks.Add(block);
                correctionBlocks.Add(GaloisField.ComputeErrorCorrection(block, errorCorrectionCount));
            }

            var result = new List<byte>();

            // Чередуем данные
            var maxDataBytes = group2BlocksCount > 0 ? group2DataCodewords : group1DataCodewords;
            for (var i = 0; i < maxDataBytes; i++)
            {
                foreach (var block in dataBlocks)
                {
                    // Shorter group 1 blocks run out one column earlier; their missing position is
                    // skipped, not padded.
                    if (i < block.Length)
                        result.Add(block[i]);
                }
            }

            // Чередуем байты коррекции ошибок
            for (var i = 0; i < errorCorrectionCount; i++)
            {
                foreach (var block in correctionBlocks)
                    result.Add(block[i]);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Вспомогательный инструмент для записи отдельных битов в буфер с переменной длиной как MSB-first.
        /// </summary>
        private class BitWriter
        {
            private readonly List<byte> _bytes = [];
            private int _currentByte;
            private int _bitsInCurrentByte;

            /// <summary>
            /// Число записанных бит.
            /// </summary>
            public int BitCount => _bytes.Count * 8 + _bitsInCurrentByte;

            /// <summary>
            /// Число записанных байт.
            /// </summary>
            public int ByteCount => _bytes.Count;

            /// <summary>
            /// Записывает значение в заданное число бит (MSB-первый).
            /// Например, при value = 5 и bitLength = 3 записывается '101'.
            /// </summary>
            public void Write(int value, int bitLength)
            {
                for (var i = bitLength - 1; i >= 0; i--)
                {
                    var bit = (value >> i) & 1;
                    // Bits are shifted in from the right, so the first bit written ends up as the
                    // byte's most significant bit.
                    _currentByte = (_currentByte << 1) | bit;
                    _bitsInCurrentByte++;

                    // Only completed bytes enter the list; a partial byte stays out of ByteCount
                    // until padded.
                    if (_bitsInCurrentByte == 8)
                    {
                        _bytes.Add((byte)_currentByte);
                        _currentByte = 0;
                        _bitsInCurrentByte = 0;
                    }
                }
            }

            /// <summary>
            /// Дополняет нулями до 8 бит.
            /// </summary>
            public void PadToByteBoundary()
            {
                // A byte that is already complete needs no padding, so nothing is written at a
                // boundary.
                if (_bitsInCurrentByte > 0)
                    Write(0, 8 - _bitsInCurrentByte);
            }

            /// <summary>
            /// Возвращает массив байтов, записанных ранее.
            /// </summary>
            /// <param name="size">Размер массива (длина последовательности)</param>
            public byte[] ToArray(int size)
            {
                var result = new byte[size];
                // Bytes beyond size are dropped and missing ones stay zero for the caller to pad.
                for (var i = 0; i < _bytes.Count && i < size; i++)
                    result[i] = _bytes[i];

                return result;
            }
        }
    }
}
