namespace ModPlusAPI.IO
{
    using System.Collections.Generic;

    /// <summary>
    /// Сравнение строк в порядке номеров: группы цифр сравниваются как числа ("2" перед "10", "Лист 9"
    /// перед "Лист 10"), остальные символы - по их кодам, без учета культуры. Порядок одинаков на любой машине
    /// </summary>
    public class OrdinalStringComparer : IComparer<string>
    {
        /// <inheritdoc />
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return string.CompareOrdinal(x, y);

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    // Runs of digits compare by value: without leading zeros, the longer run is the larger number.
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i]))
                        i++;
                    while (j < y.Length && char.IsDigit(y[j]))
                        j++;
                    var digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    var digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    var result = digitsX.Length != digitsY.Length
                        ? digitsX.Length.CompareTo(digitsY.Length)
                        : string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0)
                        return result;
                }
                else
                {
                    if (x[i] != y[j])
                        return x[i].CompareTo(y[j]);
                    i++;
                    j++;
                }
            }

            // Equal so far: the shorter string goes first, and strings equal by number ("01", "1") keep an order.
            var rest = (x.Length - i).CompareTo(y.Length - j);
            return rest != 0 ? rest : string.CompareOrdinal(x, y);
        }
    }
}
