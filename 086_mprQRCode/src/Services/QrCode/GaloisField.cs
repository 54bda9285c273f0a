/*
 * Implements byte arithmetic in GF(256) through exponent and logarithm tables that the static
 * constructor builds once. It uses that arithmetic to produce Reed-Solomon error-correction bytes.
 * ComputeErrorCorrection builds a generator polynomial by repeated polynomial multiplication, then
 * divides the data polynomial by it and returns the remainder.
 */
namespace mprQRCode.Services.QrCode
{
    /// <summary>
    /// Арифметика в поле Галуа GF(256) с примитивным многочленом 0x11D.
    /// Нужно для вычисления кодов коррекции ошибок по алгоритму Рида-Соломона.
    /// </summary>
    internal static class GaloisField
    {
        private const int Primitive = 285; // 0x11D

        /// <summary>
        /// Doubled to 512 entries so Exp[Log[a] + Log[b]] needs no modulo 255: the largest sum is
        /// 254 + 254 = 508.
        /// </summary>
        private static readonly byte[] Exp = new byte[512];
        private static readonly byte[] Log = new byte[256];

        static GaloisField()
        {
            var x = 1;
            for (var i = 0; i < 255; i++)
            {
                Exp[i] = (byte)x;
                Log[x] = (byte)i;
                // Multiplies by x; when the value reaches bit 8, XOR with the primitive clears
                // that bit and folds it back. For example, 128 << 1 = 256 and 256 ^ 285 = 29, so
                // Exp[8] = 29.
                x <<= 1;
                if (x >= 256)
                    x ^= Primitive;
            }

            for (var i = 255; i < 512; i++)
                Exp[i] = Exp[i - 255];
        }

        private static byte Multiply(byte a, byte b)
        {
            // Zero has no logarithm (Log[0] is left at 0), so it must be handled before the table
            // lookup.
            if (a == 0 || b == 0)
                return 0;

            return Exp[Log[a] + Log[b]];
        }

        private static byte[] MultiplyPolynomials(byte[] a, byte[] b)
        {
            var result = new byte[a.Length + b.Length - 1];

            for (var i = 0; i < a.Length; i++)
            {
                for (var j = 0; j < b.Length; j++)
                {
                    result[i + j] ^= Multiply(a[i], b[j]);
                }
            }

            return result;
        }

        private static byte[] BuildGeneratorPolynomial(int errorCorrectionCodewordsCount)
        {
            // Builds the product of (x + Exp[i]) for i from 0 to count − 1, highest degree first.
            // For count 2, [1] times [1,1] gives [1,1], then [1,1] times [1,2] gives [1,3,2].
            var generator = new byte[] { 1 };

            for (var i = 0; i < errorCorrectionCodewordsCount; i++)
            {
                generator = MultiplyPolynomials(generator, [1, Exp[i]]);
            }

            return generator;
        }

        /// <summary>
        /// Вычисляет коды коррекции ошибок для переданного блока данных.
        /// </summary>
        /// <param name="data">Блок данных</param>
        /// <param name="errorCorrectionCodewordsCount">Число кодовых слов коррекции ошибок</param>
        /// <returns>Массив байтов с кодами коррекции</returns>
        public static byte[] ComputeErrorCorrection(byte[] data, int errorCorrectionCodewordsCount)
        {
            var generator = BuildGeneratorPolynomial(errorCorrectionCodewordsCount);
            var remainder = new byte[data.Length + errorCorrectionCodewordsCount];
            data.CopyTo(remainder, 0);

            // Long division of data·x^n: because the generator's leading coefficient is 1, each
            // step cancels remainder[i]. After the loop only the last n positions hold the
            // remainder.
            for (var i = 0; i < data.Length; i++)
            {
                var coefficient = remainder[i];
                if (coefficient == 0)
                    continue;

                for (var j = 0; j < generator.Length; j++)
                {
                    remainder[i + j] ^= Multiply(generator[j], coefficient);
                }
            }

            var result = new byte[errorCorrectionCodewordsCount];
            for (var i = 0; i < errorCorrectionCodewordsCount; i++)
                result[i] = remainder[data.Length + i];

            return result;
        }
    }
}
