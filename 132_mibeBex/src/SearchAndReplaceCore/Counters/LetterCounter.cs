/*
 * Turns a zero-based index into a letter label over a Latin or Cyrillic alphabet chosen by the
 * start letter. The public ToLetters picks the alphabet, shifts the index by the start letter's
 * position, then runs a bijective base-N conversion. Cyrillic labels use the short alphabet, and
 * the full one serves only to locate the start letter.
 */
using System.Text;

namespace SearchAndReplaceCore.Counters
{
    // Generates letter sequences: A..Z, AA..AZ, BA..BZ, ..., AAA.. — with support for
    // Latin and Cyrillic alphabets (upper / lower case).
    public static class LetterCounter
    {
        private const string LatinUpper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string LatinLower = "abcdefghijklmnopqrstuvwxyz";

        // full Cyrillic alphabets — used to recognize the start letter
        private const string CyrillicUpperFull = "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";
        private const string CyrillicLowerFull = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";

        // short Cyrillic alphabets used for labels (without "Ё", "Й", "Ъ", "Ь")
        private const string CyrillicUpper = "АБВГДЕЖЗИКЛМНОПРСТУФХЦЧШЩЫЭЮЯ";
        private const string CyrillicLower = "абвгдежзиклмнопрстуфхцчшщыэюя";

        // converts a zero-based index into a letter label: 0 -> "A", 26 -> "AA", ...
        public static string ToLetters(int index, char startLetter)
        {
            var alphabet = GetAlphabet(startLetter);
            var startIndex = GetStartIndex(startLetter, alphabet);

            // The start offset is added to the index, so the sequence runs past the end of the
            // alphabet: start 'C' gives C, D, ..., Z, then AA rather than CA.
            return ToLetters(index + startIndex, alphabet);
        }

        // returns the alphabet (Latin / Cyrillic, upper / lower case) of the start letter
        public static string GetAlphabet(char startLetter)
        {
            if (LatinLower.IndexOf(startLetter) >= 0)
                return LatinLower;

            if (CyrillicUpperFull.IndexOf(startLetter) >= 0)
                return CyrillicUpper;

            if (CyrillicLowerFull.IndexOf(startLetter) >= 0)
                return CyrillicLower;

            // Any other character, including a letter outside these alphabets, falls back to
            // upper-case Latin, where GetStartIndex then yields 0.
            return LatinUpper;
        }

        // position of the start letter in its alphabet (0 — for "A" or its analog)
        private static int GetStartIndex(char startLetter, string alphabet)
        {
            var index = alphabet.IndexOf(startLetter);
            if (index >= 0)
                return index;

            // the start letter is not in the used (short) alphabet — find its position
            // in the full one and continue with the next letter of the short alphabet
            var fullAlphabet = alphabet == CyrillicUpper ? CyrillicUpperFull :
                alphabet == CyrillicLower ? CyrillicLowerFull : null;
            if (fullAlphabet == null)
                return 0;

            var position = fullAlphabet.IndexOf(startLetter);
            if (position < 0)
                return 0;

            // Scans forward from the start letter for the first letter the short alphabet keeps.
            // For example, 'Й' is skipped and 'К' at short index 9 is used.
            for (var i = position; i < fullAlphabet.Length; i++)
            {
                var next = alphabet.IndexOf(fullAlphabet[i]);
                if (next >= 0)
                    return next;
            }

            return 0;
        }

        // bijective numbering (A..Z, AA..) over an arbitrary alphabet such as
        // the short Cyrillic one
        private static string ToLetters(int value, string alphabet)
        {
            // Negative values are clamped, so all of them label as the first letter.
            if (value < 0)
                value = 0;

            var sb = new StringBuilder();
            var n = value;

            do
            {
                sb.Insert(0, alphabet[n % alphabet.Length]);
                // Subtracting one after the division makes the numbering bijective with no zero
                // digit. For example, 27 gives 'B', then 27/26-1 = 0 gives a leading 'A', so the
                // label is "AB"; 701 gives "ZZ".
                n = n / alphabet.Length - 1;
            }
            while (n >= 0);

            return sb.ToString();
        }
    }
}
