using System;
using System.Collections.Generic;
using System.Linq;
using mpTableSort.Models;

namespace mpTableSort.Services;

/// <summary>
/// Сортировка ячеек и линий (строк или столбцов) таблицы по тексту ячеек. Числа сравниваются как
/// числа и идут перед текстом, текст - по правилам текущей культуры без учёта регистра; пустые
/// ячейки при любом направлении остаются в конце
/// </summary>
public static class TableSortingService
{
    /// <summary>
    /// Сортирует ячейки внутри каждой линии
    /// </summary>
    /// <param name="lines">Линии ячеек (строки или столбцы)</param>
    /// <param name="ascending">По возрастанию</param>
    public static List<List<string>> SortCells(List<List<string>> lines, bool ascending)
    {
        return lines.Select(line => Sort(line, text => text, ascending)).ToList();
    }

    /// <summary>
    /// Сортирует снепшоты ячеек внутри каждой линии
    /// </summary>
    /// <param name="lines">Линии снепшотов ячеек (строки или столбцы)</param>
    /// <param name="ascending">По возрастанию</param>
    public static List<List<CellSnapshot>> SortCells(List<List<CellSnapshot>> lines, bool ascending)
    {
        return lines.Select(line => Sort(line, snapshot => snapshot.TextString, ascending)).ToList();
    }

    /// <summary>
    /// Сортирует линии по значению ячейки с ключевым индексом. Размеры линий (высоты строк или
    /// ширины столбцов) переставляются вместе с линиями
    /// </summary>
    /// <param name="lines">Линии</param>
    /// <param name="ascending">По возрастанию</param>
    /// <param name="keyIndex">Индекс ключевой ячейки в линии</param>
    /// <param name="sizes">Размеры линий, по одному на линию</param>
    public static List<List<string>> SortLinesByKeyIndex(
        List<List<string>> lines, bool ascending, int keyIndex, List<double> sizes)
    {
        return SortLines(lines, text => text, ascending, keyIndex, sizes);
    }

    /// <summary>
    /// Сортирует линии снепшотов по значению ячейки с ключевым индексом. Размеры линий (высоты
    /// строк или ширины столбцов) переставляются вместе с линиями
    /// </summary>
    /// <param name="lines">Линии</param>
    /// <param name="ascending">По возрастанию</param>
    /// <param name="keyIndex">Индекс ключевой ячейки в линии</param>
    /// <param name="sizes">Размеры линий, по одному на линию</param>
    public static List<List<CellSnapshot>> SortLinesByKeyIndex(
        List<List<CellSnapshot>> lines, bool ascending, int keyIndex, List<double> sizes)
    {
        return SortLines(lines, snapshot => snapshot.TextString, ascending, keyIndex, sizes);
    }

    /// <summary>
    /// Сравнение текстов ячеек: числа - по значению и перед текстом, текст - без учёта регистра
    /// </summary>
    /// <param name="x">Текст первой ячейки</param>
    /// <param name="y">Текст второй ячейки</param>
    public static int Compare(string x, string y)
    {
        // Numbers are read as KeyIndexFinder reads them, in the current culture.
        var isNumberX = double.TryParse(x, out var numberX);
        var isNumberY = double.TryParse(y, out var numberY);
        if (isNumberX && isNumberY)
            return numberX.CompareTo(numberY);
        if (isNumberX != isNumberY)
            return isNumberX ? -1 : 1;
        return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
    }

    private static List<List<T>> SortLines<T>(
        List<List<T>> lines, Func<T, string> text, bool ascending, int keyIndex, List<double> sizes)
    {
        // A line shorter than the key index sorts as an empty one.
        var order = Sort(
            Enumerable.Range(0, lines.Count).ToList(),
            i => keyIndex < lines[i].Count ? text(lines[i][keyIndex]) : string.Empty,
            ascending);

        if (sizes != null && sizes.Count == lines.Count)
        {
            var sortedSizes = order.Select(i => sizes[i]).ToList();
            sizes.Clear();
            sizes.AddRange(sortedSizes);
        }

        return order.Select(i => lines[i]).ToList();
    }

    private static List<T> Sort<T>(List<T> items, Func<T, string> text, bool ascending)
    {
        var keyed = items.Select(item => (Item: item, Text: text(item)?.Trim() ?? string.Empty)).ToList();
        var filled = keyed.Where(k => k.Text.Length > 0);
        var comparer = Comparer<string>.Create(Compare);

        // OrderBy is stable, so equal cells keep their order.
        var sorted = ascending
            ? filled.OrderBy(k => k.Text, comparer)
            : filled.OrderByDescending(k => k.Text, comparer);

        return sorted.Concat(keyed.Where(k => k.Text.Length == 0)).Select(k => k.Item).ToList();
    }
}
