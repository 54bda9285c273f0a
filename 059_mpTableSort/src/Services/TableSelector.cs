using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using mpTableSort.Exceptions;
using ModPlusAPI;

namespace mpTableSort.Services;

/// <summary>
/// Выбор таблицы и её ячеек, с которыми работает команда
/// </summary>
public static class TableSelector
{
    /// <summary>
    /// Ячейки, выбранные в текущей команде; сбрасываются при выборе таблицы
    /// </summary>
    private static CellRange? _selectedRange;

    /// <summary>
    /// Таблица команды: выбранная до запуска команды (например, из контекстного меню), иначе
    /// указанная пользователем. Открывается для записи в текущей транзакции
    /// </summary>
    /// <returns>Таблица или null, если пользователь отказался от выбора</returns>
    public static Table? GetSelectedTable()
    {
        // Each command starts with choosing its table, so the cells chosen by the previous command
        // are forgotten here.
        _selectedRange = null;

        var document = Application.DocumentManager.MdiActiveDocument;
        var editor = document.Editor;
        var transaction = document.Database.TransactionManager.TopTransaction;

        var tableId = ObjectId.Null;
        var implied = editor.SelectImplied();
        if (implied.Status == PromptStatus.OK)
        {
            tableId = implied.Value.GetObjectIds()
                .FirstOrDefault(id => transaction.GetObject(id, OpenMode.ForRead) is Table);
        }

        if (tableId.IsNull)
        {
            var options = new PromptEntityOptions($"\n{Language.GetItem("msg3")}");
            options.SetRejectMessage($"\n{Language.GetItem("msg3")}");
            options.AddAllowedClass(typeof(Table), true);
            var result = editor.GetEntity(options);
            if (result.Status != PromptStatus.OK)
                return null;
            tableId = result.ObjectId;
        }

        return (Table)transaction.GetObject(tableId, OpenMode.ForWrite);
    }

    /// <summary>
    /// Выбранные ячейки таблицы: прямоугольник между двумя указанными ячейками. В одной команде
    /// ячейки указываются один раз, повторный вызов возвращает тот же диапазон
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <exception cref="NullableException">Ячейки не указаны</exception>
    public static CellRange GetSelectedRange(Table table)
    {
        if (_selectedRange != null && ReferenceEquals(_selectedRange.ParentTable, table))
            return _selectedRange;

        var editor = Application.DocumentManager.MdiActiveDocument.Editor;
        var first = PickCell(editor, table, new PromptPointOptions($"\n{Language.GetItem("msg5")}"));
        var firstPoint = first.Point;
        var last = PickCell(
            editor, table, new PromptCornerOptions($"\n{Language.GetItem("msg6")}", firstPoint));

        _selectedRange = CellRange.Create(table, first.Row, first.Column, last.Row, last.Column);
        return _selectedRange;
    }

    /// <summary>
    /// Выбранные строки целиком (все столбцы таблицы)
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <exception cref="TitleIncludeException">Выбрана первая строка (заголовок)</exception>
    public static CellRange? GetSelectedRows(Table table)
    {
        var range = GetSelectedRange(table);

        // Rows are never inserted above the first one, so the title row can't be moved.
        if (range.TopRow == 0)
            throw new TitleIncludeException(Language.GetItem("e5"));

        return CellRange.Create(table, range.TopRow, 0, range.BottomRow, table.Columns.Count - 1);
    }

    /// <summary>
    /// Выбранные столбцы целиком, без первой строки (заголовка), который остаётся над всеми столбцами
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <exception cref="TitleIncludeException">В таблице нет строк, кроме заголовка</exception>
    public static CellRange? GetSelectedColumns(Table table)
    {
        var range = GetSelectedRange(table);
        if (table.Rows.Count < 2)
            throw new TitleIncludeException(Language.GetItem("e5"));

        return CellRange.Create(table, 1, range.LeftColumn, table.Rows.Count - 1, range.RightColumn);
    }

    /// <summary>
    /// Запрашивает точку и находит ячейку таблицы под ней
    /// </summary>
    private static (int Row, int Column, Point3d Point) PickCell(Editor editor, Table table, PromptPointOptions options)
    {
        var result = editor.GetPoint(options);
        if (result.Status != PromptStatus.OK)
            throw new NullableException(Language.GetItem("e4"));

        // Points come in the user coordinate system, the table lies in the world one.
        var point = result.Value.TransformBy(editor.CurrentUserCoordinateSystem);
        var hit = table.HitTest(point, Vector3d.ZAxis);
        if (hit.Type != TableHitTestType.Cell || hit.Row < 0 || hit.Column < 0)
            throw new NullableException(Language.GetItem("e4"));

        return (hit.Row, hit.Column, result.Value);
    }
}
