// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): tables with rows, columns, cells, merged ranges and hit testing.
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using Teigha.Colors;
    using Teigha.Geometry;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    /// <summary>Cell alignments, 1..9: rows top, middle, bottom, each left, centre, right.</summary>
    public enum CellAlignment
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9,
    }

    /// <summary>What a hit test found; a miss is None in AutoCAD and Invalid in nanoCAD (the default value in both).</summary>
    public enum TableHitTestType
    {
#if NANOCAD
        Invalid = 0,
        None = 4,
#else
        None = 0,
        Invalid = 4,
#endif
        Cell = 1,
        RowSeparator = 2,
        ColumnSeparator = 3,
    }

    public enum FormatOption
    {
        FormatOptionNone = 0,
        IgnoreMtextFormat = 1,
        ForExpression = 2,
        UseMaximumPrecision = 4,
    }

    public enum CellContentType
    {
        Unknown = 0,
        Value = 1,
        Field = 2,
        Block = 4,
    }

    public struct TableHitTestInfo
    {
        public TableHitTestInfo(TableHitTestType type, int row, int column)
        {
            Type = type;
            Row = row;
            Column = column;
        }

        public TableHitTestType Type { get; }

        public int Row { get; }

        public int Column { get; }
    }

    /// <summary>
    /// A table: rows of cells from its position (the top-left corner) along its direction and down. Each cell has its text,
    /// text height, alignment, contents and borders; rectangles of cells may be merged.
    /// </summary>
    public class Table : BlockReference
    {
        private readonly List<RowData> _rows = new List<RowData>();
        private readonly List<ColumnData> _columns = new List<ColumnData>();
        private readonly List<List<CellData>> _cells = new List<List<CellData>>();
        private readonly List<MergeData> _merges = new List<MergeData>();
        private Vector3d _direction = Vector3d.XAxis;
        private ObjectId _tableStyle;

        public Table()
        {
        }

        public ObjectId TableStyle
        {
            get => _tableStyle;
            set => _tableStyle = value;
        }

        public string TableStyleName => _tableStyle.Object is TableStyle s ? s.Name : string.Empty;

        /// <summary>The direction of the table's rows (its X axis).</summary>
        public Vector3d Direction
        {
            get => _direction;
            set => _direction = value.GetNormal();
        }

        public RowsCollection Rows => new RowsCollection(this);

        public ColumnsCollection Columns => new ColumnsCollection(this);

        public CellRange Cells => CellRange.Create(this, 0, 0, Math.Max(0, _rows.Count - 1), Math.Max(0, _columns.Count - 1));

        public int NumRows => _rows.Count;

        public int NumColumns => _columns.Count;

        public double Width => _columns.Sum(c => c.Width);

        public double Height => _rows.Sum(r => r.Height);

        public double MinimumTableWidth => Width;

        public double MinimumTableHeight => Height;

        public void SetSize(int rows, int columns)
        {
            if (rows < 1 || columns < 1)
                throw new Exception(ErrorStatus.InvalidInput);
            while (_rows.Count > rows)
                DeleteRows(_rows.Count - 1, 1);
            while (_columns.Count > columns)
                DeleteColumns(_columns.Count - 1, 1);
            while (_columns.Count < columns)
            {
                _columns.Add(new ColumnData());
                foreach (var r in _cells)
                    r.Add(new CellData());
            }

            while (_rows.Count < rows)
            {
                _rows.Add(new RowData());
                _cells.Add(Enumerable.Range(0, _columns.Count).Select(_ => new CellData()).ToList());
            }
        }

        public void SetRowHeight(double height)
        {
            foreach (var r in _rows)
                r.Height = height;
        }

        public void SetColumnWidth(double width)
        {
            foreach (var c in _columns)
                c.Width = width;
        }

        public void SetTextString(int row, int column, string value) => Data(row, column).Text = value ?? string.Empty;

        public string TextString(int row, int column) => Data(row, column).Text;

        public void InsertRows(int row, double height, int rows)
        {
            CheckInsert(row, _rows.Count);
            for (var k = 0; k < rows; k++)
            {
                _rows.Insert(row, new RowData { Height = height });
                _cells.Insert(row, Enumerable.Range(0, _columns.Count).Select(_ => new CellData()).ToList());
            }

            ShiftMerges(true, row, rows);
        }

        /// <summary>Inserts rows at the index that take the format of the row at inheritFrom (an index before the insertion).</summary>
        public void InsertRowsAndInherit(int index, int inheritFrom, int numRows)
        {
            CheckInsert(index, _rows.Count);
            CheckIndex(inheritFrom, _rows.Count);
            var template = _rows[inheritFrom];
            var templateCells = _cells[inheritFrom];
            for (var k = 0; k < numRows; k++)
            {
                var row = (RowData)StateCopy.CloneObject(template);
                _rows.Insert(index, row);
                _cells.Insert(index, templateCells.Select(c => c.FormatCopy()).ToList());
            }

            ShiftMerges(true, index, numRows);
        }

        public void InsertColumns(int column, double width, int columns)
        {
            CheckInsert(column, _columns.Count);
            for (var k = 0; k < columns; k++)
            {
                _columns.Insert(column, new ColumnData { Width = width });
                foreach (var r in _cells)
                    r.Insert(column, new CellData());
            }

            ShiftMerges(false, column, columns);
        }

        /// <summary>Inserts columns at the index that take the format of the column at inheritFrom (an index before the insertion).</summary>
        public void InsertColumnsAndInherit(int col, int inheritFrom, int numCols)
        {
            CheckInsert(col, _columns.Count);
            CheckIndex(inheritFrom, _columns.Count);
            var template = _columns[inheritFrom];
            var templateCells = _cells.Select(r => r[inheritFrom]).ToList();
            for (var k = 0; k < numCols; k++)
            {
                _columns.Insert(col, (ColumnData)StateCopy.CloneObject(template));
                for (var r = 0; r < _cells.Count; r++)
                    _cells[r].Insert(col, templateCells[r].FormatCopy());
            }

            ShiftMerges(false, col, numCols);
        }

        public void DeleteRows(int row, int rows)
        {
            CheckIndex(row, _rows.Count);
            CheckIndex(row + rows - 1, _rows.Count);
            _rows.RemoveRange(row, rows);
            _cells.RemoveRange(row, rows);
            DropMerges(true, row, rows);
        }

        public void DeleteColumns(int column, int columns)
        {
            CheckIndex(column, _columns.Count);
            CheckIndex(column + columns - 1, _columns.Count);
            _columns.RemoveRange(column, columns);
            foreach (var r in _cells)
                r.RemoveRange(column, columns);
            DropMerges(false, column, columns);
        }

        /// <summary>Merges the cells of the range; its top-left cell keeps the content.</summary>
        public void MergeCells(CellRange range)
        {
            if (range.TopRow == range.BottomRow && range.LeftColumn == range.RightColumn)
                return;
            if (_merges.Any(m => m.Overlaps(range.TopRow, range.LeftColumn, range.BottomRow, range.RightColumn)))
                throw new Exception(ErrorStatus.InvalidInput, "cells are merged already");
            _merges.Add(new MergeData { Top = range.TopRow, Left = range.LeftColumn, Bottom = range.BottomRow, Right = range.RightColumn });
        }

        public void UnmergeCells(CellRange range) =>
            _merges.RemoveAll(m => m.Overlaps(range.TopRow, range.LeftColumn, range.BottomRow, range.RightColumn));

        public bool IsMergedCell(int row, int column, out int minRow, out int maxRow, out int minColumn, out int maxColumn)
        {
            var m = MergeAt(row, column);
            minRow = m?.Top ?? row;
            maxRow = m?.Bottom ?? row;
            minColumn = m?.Left ?? column;
            maxColumn = m?.Right ?? column;
            return m != null;
        }

        /// <summary>The cell under a point (seen along the view direction); a merged cell answers with its top-left cell.</summary>
        public TableHitTestInfo HitTest(Point3d point, Vector3d viewVector)
        {
            var (x, y) = Local(point);
            if (x < 0 || y < 0 || x > Width || y > Height)
                return new TableHitTestInfo(default, -1, -1);
            var column = Find(_columns.Select(c => c.Width).ToList(), x);
            var row = Find(_rows.Select(r => r.Height).ToList(), y);
            var m = MergeAt(row, column);
            return m != null
                ? new TableHitTestInfo(TableHitTestType.Cell, m.Top, m.Left)
                : new TableHitTestInfo(TableHitTestType.Cell, row, column);
        }

        /// <summary>Lays the table out again (sizes are kept as set here).</summary>
        public void GenerateLayout()
        {
        }

        public void RecomputeTableBlock(bool forceUpdate)
        {
        }

        public void SuppressRegenerateTable(bool value)
        {
        }

        /// <summary>The corners of a cell: top-left, top-right, bottom-right, bottom-left.</summary>
        public Point3dCollection GetCellExtents(int row, int column, bool isOuterCell)
        {
            var x0 = _columns.Take(column).Sum(c => c.Width);
            var y0 = _rows.Take(row).Sum(r => r.Height);
            var x1 = x0 + _columns[column].Width;
            var y1 = y0 + _rows[row].Height;
            return new Point3dCollection(new[] { World(x0, y0), World(x1, y0), World(x1, y1), World(x0, y1) });
        }

        internal Vector3d Down => Normal.CrossProduct(_direction).GetNormal().Negate();

        internal override IEnumerable<Seg> Outline()
        {
            var w = Width;
            var h = Height;
            return w == 0 && h == 0 ? Enumerable.Empty<Seg>() : Box(Position + Down * h, _direction, Down.Negate(), w, h);
        }

        public override void TransformBy(Matrix3d transform)
        {
            var x = _direction.TransformBy(transform);
            var y = Down.Negate().TransformBy(transform);
            var scale = y.Length;
            Position = Position.TransformBy(transform);
            var n = x.CrossProduct(y);
            if (!n.IsZeroLength())
                Normal = n.GetNormal();
            _direction = x.GetNormal();
            if (Math.Abs(scale - 1) > 1e-12)
            {
                foreach (var r in _rows)
                    r.Height *= scale;
                foreach (var c in _columns)
                    c.Width *= scale;
            }
        }

        /// <summary>Grid lines and the texts of the cells.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var s in Outline())
                entitySet.Add(new Line(s.Start, s.End));
            for (var r = 0; r < _rows.Count; r++)
            {
                for (var c = 0; c < _columns.Count; c++)
                {
                    var d = _cells[r][c];
                    if (string.IsNullOrEmpty(d.Text))
                        continue;
                    var corners = GetCellExtents(r, c, false);
                    entitySet.Add(new MText { Contents = d.Text, TextHeight = d.TextHeight, Location = corners[0], Attachment = AttachmentPoint.TopLeft });
                }
            }
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            if (_tableStyle.IsNull)
                _tableStyle = Database.Tablestyle;
        }

        internal int RowCount => _rows.Count;

        internal int ColumnCount => _columns.Count;

        internal RowData RowAt(int i) => _rows[CheckIndex(i, _rows.Count)];

        internal ColumnData ColumnAt(int i) => _columns[CheckIndex(i, _columns.Count)];

        internal CellData Data(int row, int column)
        {
            CheckIndex(row, _rows.Count);
            CheckIndex(column, _columns.Count);
            return _cells[row][column];
        }

        internal CellRange MergeRangeOf(int row, int column)
        {
            var m = MergeAt(row, column);
            return m == null ? null : CellRange.Create(this, m.Top, m.Left, m.Bottom, m.Right);
        }

        private MergeData MergeAt(int row, int column) => _merges.FirstOrDefault(m => m.Contains(row, column));

        private (double, double) Local(Point3d point)
        {
            var v = point - Position;
            return (v.DotProduct(_direction), v.DotProduct(Down));
        }

        private Point3d World(double x, double y) => Position + _direction * x + Down * y;

        private static int Find(List<double> sizes, double v)
        {
            var acc = 0.0;
            for (var i = 0; i < sizes.Count; i++)
            {
                acc += sizes[i];
                if (v <= acc)
                    return i;
            }

            return sizes.Count - 1;
        }

        private void ShiftMerges(bool rows, int index, int count)
        {
            foreach (var m in _merges)
            {
                ref var first = ref rows ? ref m.Top : ref m.Left;
                ref var last = ref rows ? ref m.Bottom : ref m.Right;
                if (first >= index)
                {
                    first += count;
                    last += count;
                }
                else if (last >= index)
                {
                    last += count;
                }
            }
        }

        private void DropMerges(bool rows, int index, int count)
        {
            var end = index + count - 1;
            foreach (var m in _merges.ToList())
            {
                ref var first = ref rows ? ref m.Top : ref m.Left;
                ref var last = ref rows ? ref m.Bottom : ref m.Right;
                if (first >= index && last <= end)
                {
                    _merges.Remove(m);
                    continue;
                }

                var removedBefore = Math.Max(0, Math.Min(end, first - 1) - index + 1);
                var removedInside = Math.Max(0, Math.Min(end, last) - Math.Max(index, first) + 1);
                first -= removedBefore;
                last -= removedBefore + removedInside;
                if (m.Top == m.Bottom && m.Left == m.Right)
                    _merges.Remove(m);
            }
        }

        private static void CheckInsert(int index, int count)
        {
            if (index < 0 || index > count)
                throw new Exception(ErrorStatus.InvalidIndex);
        }

        private static int CheckIndex(int index, int count) =>
            index >= 0 && index < count ? index : throw new Exception(ErrorStatus.InvalidIndex);

        internal sealed class RowData : IOwnedState
        {
            public double Height = 8;
            public string Style = "_DATA";
        }

        internal sealed class ColumnData : IOwnedState
        {
            public double Width = 20;
        }

        internal sealed class MergeData : IOwnedState
        {
            public int Top;
            public int Left;
            public int Bottom;
            public int Right;

            public bool Contains(int row, int column) => row >= Top && row <= Bottom && column >= Left && column <= Right;

            public bool Overlaps(int top, int left, int bottom, int right) =>
                top <= Bottom && bottom >= Top && left <= Right && right >= Left;
        }

        internal sealed class CellData : IOwnedState
        {
            public string Text = string.Empty;
            public double TextHeight = 2.5;
            public double Rotation;
            public ObjectId TextStyleId;
            public CellAlignment Alignment = CellAlignment.MiddleCenter;
            public Color ContentColor = Color.FromColorIndex(ColorMethod.ByBlock, 0);
            public Color BackgroundColor = Color.FromColorIndex(ColorMethod.None, 257);
            public string Style = "_DATA";
            public object Value;
            public Dictionary<string, BorderData> Borders = new Dictionary<string, BorderData>();
            public List<string> ExtraContents = new List<string>();

            /// <summary>A new empty cell with this one's format.</summary>
            public CellData FormatCopy()
            {
                var c = (CellData)StateCopy.CloneObject(this);
                c.Text = string.Empty;
                c.Value = null;
                c.ExtraContents.Clear();
                return c;
            }
        }

        internal sealed class BorderData : IOwnedState
        {
            public double Margin = 1.5;
            public ObjectId Linetype;
            public LineWeight LineWeight = LineWeight.ByBlock;
            public Color Color = Color.FromColorIndex(ColorMethod.ByBlock, 0);
            public bool IsVisible = true;
        }
    }

    public sealed class RowsCollection : IEnumerable<Row>
    {
        private readonly Table _table;

        internal RowsCollection(Table table)
        {
            _table = table;
        }

        public int Count => _table.RowCount;

        public Row this[int index] => new Row(_table, index);

        public IEnumerator<Row> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ColumnsCollection : IEnumerable<Column>
    {
        private readonly Table _table;

        internal ColumnsCollection(Table table)
        {
            _table = table;
        }

        public int Count => _table.ColumnCount;

        public Column this[int index] => new Column(_table, index);

        public IEnumerator<Column> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A row of a table; setting its text height sets that of its cells.</summary>
    public sealed class Row : CellRange
    {
        internal Row(Table table, int index)
            : base(table, index, 0, index, Math.Max(0, table.ColumnCount - 1))
        {
            Index = index;
        }

        public int Index { get; }

        public double Height
        {
            get => Table.RowAt(Index).Height;
            set => Table.RowAt(Index).Height = value;
        }

        public override string Style
        {
            get => Table.RowAt(Index).Style;
            set
            {
                Table.RowAt(Index).Style = value;
                base.Style = value;
            }
        }
    }

    /// <summary>A column of a table; setting its text height sets that of its cells.</summary>
    public sealed class Column : CellRange
    {
        internal Column(Table table, int index)
            : base(table, 0, index, Math.Max(0, table.RowCount - 1), index)
        {
            Index = index;
        }

        public int Index { get; }

        public double Width
        {
            get => Table.ColumnAt(Index).Width;
            set => Table.ColumnAt(Index).Width = value;
        }
    }

    /// <summary>A rectangle of cells of a table; setting a property sets it in all of them, reading it reads the top-left cell.</summary>
    public class CellRange : IEquatable<CellRange>
    {
        internal CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            Table = table;
            TopRow = topRow;
            LeftColumn = leftColumn;
            BottomRow = bottomRow;
            RightColumn = rightColumn;
        }

        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) =>
            new CellRange(table, Math.Min(topRow, bottomRow), Math.Min(leftColumn, rightColumn), Math.Max(topRow, bottomRow), Math.Max(leftColumn, rightColumn));

        internal Table Table { get; }

        public Table ParentTable => Table;

        public int TopRow { get; }

        public int LeftColumn { get; }

        public int BottomRow { get; }

        public int RightColumn { get; }

        public Cell this[int row, int column] =>
            row < 0 || column < 0 || row >= Table.RowCount || column >= Table.ColumnCount
                ? throw new Exception(ErrorStatus.InvalidIndex)
                : new Cell(Table, row, column);

        public string TextString
        {
            get => First.Text;
            set => Each(d => d.Text = value ?? string.Empty);
        }

        public double TextHeight
        {
            get => First.TextHeight;
            set => Each(d => d.TextHeight = value);
        }

        public CellAlignment Alignment
        {
            get => First.Alignment;
            set => Each(d => d.Alignment = value);
        }

        public ObjectId TextStyleId
        {
            get => First.TextStyleId;
            set => Each(d => d.TextStyleId = value);
        }

        public Color ContentColor
        {
            get => First.ContentColor;
            set => Each(d => d.ContentColor = value);
        }

        public Color BackgroundColor
        {
            get => First.BackgroundColor;
            set => Each(d => d.BackgroundColor = value);
        }

        public virtual string Style
        {
            get => First.Style;
            set => Each(d => d.Style = value);
        }

        public object Value
        {
            get => First.Value ?? First.Text;
            set => Each(d =>
            {
                d.Value = value;
                d.Text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
            });
        }

        public CellBorders Borders => new CellBorders(this);

        /// <summary>The top-left cell of the range.</summary>
        public Cell TopLeft => new Cell(Table, TopRow, LeftColumn);

        public Cell BottomRight => new Cell(Table, BottomRow, RightColumn);

        public bool IsMerged => TopRow == BottomRow && LeftColumn == RightColumn
            ? Table.MergeRangeOf(TopRow, LeftColumn) != null
            : false;

        public string GetTextString(FormatOption nOption) =>
            nOption == FormatOption.IgnoreMtextFormat ? TextMetrics.Plain(First.Text) : First.Text;

        /// <summary>The merged range the (top-left) cell belongs to, or null.</summary>
        public CellRange GetMergeRange() => Table.MergeRangeOf(TopRow, LeftColumn);

        internal Table.CellData First => Table.Data(TopRow, LeftColumn);

        internal IEnumerable<Table.CellData> All()
        {
            for (var r = TopRow; r <= BottomRow; r++)
            {
                for (var c = LeftColumn; c <= RightColumn; c++)
                    yield return Table.Data(r, c);
            }
        }

        internal void Each(Action<Table.CellData> action)
        {
            Table.Database?.TransactionManager.TopTransaction?.Opened(Table);
            foreach (var d in All())
                action(d);
        }

        public bool Equals(CellRange other) =>
            other != null && ReferenceEquals(Table, other.Table) && TopRow == other.TopRow && LeftColumn == other.LeftColumn &&
            BottomRow == other.BottomRow && RightColumn == other.RightColumn && GetType() == other.GetType();

        public override bool Equals(object obj) => obj is CellRange r && Equals(r);

        public override int GetHashCode() => HashCode.Combine(TopRow, LeftColumn, BottomRow, RightColumn);

        public override string ToString() => "[" + TopRow + "," + LeftColumn + ".." + BottomRow + "," + RightColumn + "]";
    }

    /// <summary>A cell of a table.</summary>
    public sealed class Cell : CellRange
    {
        internal Cell(Table table, int row, int column)
            : base(table, row, column, row, column)
        {
        }

        public int Row => TopRow;

        public int Column => LeftColumn;

        public CellContentsCollection Contents => new CellContentsCollection(this);

        public Extents3d GetExtents()
        {
            var corners = Table.GetCellExtents(Row, Column, false);
            var e = new Extents3d(corners[0], corners[0]);
            foreach (Point3d p in corners)
                e.AddPoint(p);
            return e;
        }
    }

    /// <summary>The contents of a cell: the first is its text.</summary>
    public sealed class CellContentsCollection : IEnumerable<CellContent>
    {
        private readonly Cell _cell;

        internal CellContentsCollection(Cell cell)
        {
            _cell = cell;
        }

        public int Count => 1 + _cell.First.ExtraContents.Count;

        public CellContent this[int index] =>
            index >= 0 && index < Count ? new CellContent(_cell, index) : throw new Exception(ErrorStatus.InvalidIndex);

        public CellContent Add()
        {
            _cell.Each(d => d.ExtraContents.Add(string.Empty));
            return this[Count - 1];
        }

        public void Clear() => _cell.Each(d =>
        {
            d.ExtraContents.Clear();
            d.Text = string.Empty;
        });

        public IEnumerator<CellContent> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class CellContent
    {
        private readonly Cell _cell;
        private readonly int _index;

        internal CellContent(Cell cell, int index)
        {
            _cell = cell;
            _index = index;
        }

        public string TextString
        {
            get => _index == 0 ? _cell.First.Text : _cell.First.ExtraContents[_index - 1];
            set => _cell.Each(d =>
            {
                if (_index == 0)
                    d.Text = value ?? string.Empty;
                else
                    d.ExtraContents[_index - 1] = value ?? string.Empty;
            });
        }

        public double Rotation
        {
            get => _cell.First.Rotation;
            set => _cell.Each(d => d.Rotation = value);
        }

        public ObjectId TextStyleId
        {
            get => _cell.First.TextStyleId;
            set => _cell.Each(d => d.TextStyleId = value);
        }

        public double TextHeight
        {
            get => _cell.First.TextHeight;
            set => _cell.Each(d => d.TextHeight = value);
        }

        public Color ContentColor
        {
            get => _cell.First.ContentColor;
            set => _cell.Each(d => d.ContentColor = value);
        }

        public CellContentType ContentType => CellContentType.Value;
    }

    public sealed class CellBorders
    {
        private readonly CellRange _range;

        internal CellBorders(CellRange range)
        {
            _range = range;
        }

        public CellBorder Top => new CellBorder(_range, "Top");

        public CellBorder Bottom => new CellBorder(_range, "Bottom");

        public CellBorder Left => new CellBorder(_range, "Left");

        public CellBorder Right => new CellBorder(_range, "Right");

        public CellBorder Horizontal => new CellBorder(_range, "Horizontal");

        public CellBorder Vertical => new CellBorder(_range, "Vertical");
    }

    /// <summary>One border of the cells of a range: its margin, line and visibility.</summary>
    public sealed class CellBorder
    {
        private readonly CellRange _range;
        private readonly string _side;

        internal CellBorder(CellRange range, string side)
        {
            _range = range;
            _side = side;
        }

        private Table.BorderData Get(Table.CellData d)
        {
            if (!d.Borders.TryGetValue(_side, out var b))
            {
                b = new Table.BorderData();
                d.Borders.Add(_side, b);
            }

            return b;
        }

        public double Margin
        {
            get => Get(_range.First).Margin;
            set => _range.Each(d => Get(d).Margin = value);
        }

        public ObjectId Linetype
        {
            get => Get(_range.First).Linetype;
            set => _range.Each(d => Get(d).Linetype = value);
        }

        public LineWeight LineWeight
        {
            get => Get(_range.First).LineWeight;
            set => _range.Each(d => Get(d).LineWeight = value);
        }

        public Color Color
        {
            get => Get(_range.First).Color;
            set => _range.Each(d => Get(d).Color = value);
        }

        public bool IsVisible
        {
            get => Get(_range.First).IsVisible;
            set => _range.Each(d => Get(d).IsVisible = value);
        }
    }
}
