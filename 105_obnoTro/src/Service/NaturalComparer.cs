/*
 * Orders values so that runs of digits inside strings compare by numeric value, making "a2" sort
 * before "a10"; enums use their own ordering and other types the default comparer.
 */
namespace obnoTro.Service;

using System.Numerics;

/// <summary>
/// Сравниватель с учетом цифр в строках
/// </summary>
public class NaturalComparer<TKey> : IComparer<TKey>
{
    public int Compare(TKey? x, TKey? y)
    {
        // Equal references, including two nulls, compare equal; a single null sorts first.
        if (ReferenceEquals(x, y)) return 0;
        if (x == null) return -1;
        if (y == null) return 1;

        if (x is string sx && y is string sy)
        {
            return CompareNatural(sx, sy);
        }

        if (x is System.Enum ex && y is System.Enum ey)
        {
            return ex.CompareTo(ey);
        }

        return Comparer<TKey>.Default.Compare(x, y);
    }

    private int CompareNatural(string? x, string? y)
    {
        if (x is null || y is null)
        {
            return string.Compare(x, y, StringComparison.Ordinal);
        }

        // i and j walk x and y separately, because equal numbers can have different digit counts,
        // as with "007" and "7", which compare equal.
        int i = 0, j = 0;

        // Runs are compared pairwise until either string ends; if all matched, the one with
        // characters left sorts after, so "item" comes before "item2".
        while (i < x.Length && j < y.Length)
        {
            bool isDigitX = char.IsDigit(x[i]);
            bool isDigitY = char.IsDigit(y[j]);

            if (isDigitX && isDigitY)
            {
                // Извлечение чисел
                int startX = i;
                while (i < x.Length && char.IsDigit(x[i])) i++;
                string numStrX = x[startX..i];

                int startY = j;
                while (j < y.Length && char.IsDigit(y[j])) j++;
                string numStrY = y[startY..j];

                // Попытка парсинга в long (64-бит) — быстрее и покрывает большинство кейсов
                int numCmp;
                // Runs too long for long are compared as BigInteger, so digit runs of any length
                // are ordered by value.
                if (long.TryParse(numStrX, out long ln1) && long.TryParse(numStrY, out long ln2))
                {
                    numCmp = ln1.CompareTo(ln2);
                }
                else
                {
                    // Если число не влезает в long — парсим как BigInteger.
                    var bi1 = BigInteger.Parse(numStrX);
                    var bi2 = BigInteger.Parse(numStrY);
                    numCmp = bi1.CompareTo(bi2);
                }

                // Equal numeric runs move on to the next pair of runs, as equal text runs do
                // below.
                if (numCmp != 0) return numCmp;
            }
            else if (!isDigitX && !isDigitY)
            {
                // Сравнение не-цифровых частей
                int start1 = i;
                while (i < x.Length && !char.IsDigit(x[i])) i++;
                string textPart1 = x[start1..i];

                int start2 = j;
                while (j < y.Length && !char.IsDigit(y[j])) j++;
                string textPart2 = y[start2..j];

                // Text runs compare ordinally, so case matters and 'B' sorts before 'a'.
                int textCmp = string.Compare(textPart1, textPart2, StringComparison.Ordinal);
                if (textCmp != 0) return textCmp;
            }
            else
            {
                // Цифра есть, но буквы нет → цифра меньше
                if (isDigitX)
                {
                    // Where one side has a digit and the other does not, the digit side sorts
                    // first.
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        // Если строки равны до одной из них:
        if (i < x.Length) return 1;
        if (j < y.Length) return -1;
        return 0;
    }
}
