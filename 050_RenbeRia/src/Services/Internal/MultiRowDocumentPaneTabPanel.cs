/*
 * A tab panel for the AvalonDock document pane that wraps tabs into several rows. Optionally it
 * starts a new row for each document and draws that document's title above its first row. Both
 * measure and arrange call BuildRows, which places tabs left to right and breaks a row on width
 * overflow or, when the setting is on, on a change of document id. Arrange stacks the rows,
 * bottom-aligns tabs inside each row and keeps the rows for OnRender, which draws the titles. A
 * layout hash avoids redrawing when nothing has changed. Settings come from TabsService, and any
 * failure to read them counts as false.
 */
namespace RenbeRia.Services.Internal
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using UIFramework;
    using Xceed.Wpf.AvalonDock.Controls;
    using Xceed.Wpf.AvalonDock.Layout;

    /// <summary>
    /// Custom DocumentPaneTabPanel, allowing wrapping.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class MultiRowDocumentPaneTabPanel : DocumentPaneTabPanel
    {
        /// <summary>
        /// Header text is 85% of the panel font, rounded to one decimal and at least 9: a 12-point
        /// font gives 10.2, while 10 gives 8.5 and is raised to 9.
        /// </summary>
        private const double HeaderFontScale = 0.85;
        private const double HeaderMinFontSize = 9;
        private const double HeaderTextLeftPadding = 7;
        private const double HeaderTextRightPadding = 7;
        private const double HeaderTopPadding = 4;
        private const double HeaderBottomPadding = 1;

        /// <summary>
        /// Rows from the last arrange pass; OnRender and the layout hash read them.
        /// </summary>
        private readonly List<TabRow> _rows = new List<TabRow>();
        private static readonly Brush LightHeaderForeground = CreateFrozenBrush(255, 31, 31, 31);
        private static readonly Brush DarkHeaderForeground = CreateFrozenBrush(255, 245, 245, 245);
        /// <summary>
        /// Width from the last arrange pass; header text is limited to this width minus both
        /// paddings.
        /// </summary>
        private double _renderWidth;
        /// <summary>
        /// The header row height is cached together with the font size and DPI it was computed for,
        /// and recomputed when either changes by 0.01 or more.
        /// </summary>
        private double _cachedHeaderRowHeight;
        private double _cachedHeaderFontSize;
        private double _cachedPixelsPerDip;
        private int _lastLayoutHash;
        /// <summary>
        /// Distinguishes the first hash comparison from a stored hash that happens to be 0.
        /// </summary>
        private bool _hasLastLayoutHash;

        /// <summary>
        /// The desired width is the widest row, capped at the available width, and the height is
        /// the sum of row and header heights. For example, a 300-wide row with header 19 and height
        /// 24 plus a 200-wide row of height 24 gives (300, 67).
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var inNewRow = IsEachDocumentOnNewRow();
            var headerHeight = inNewRow && IsShowDocumentHeaders() ? GetHeaderRowHeight() : 0d;
            // Children are measured with unlimited size here, so the arrange pass can reuse their
            // natural DesiredSize.
            var rows = BuildRows(availableSize.Width, true, inNewRow, headerHeight);
            double w = 0;
            double h = 0;
            foreach (TabRow row in rows)
            {
                w = System.Math.Max(w, row.Width);
                h += row.Height + row.HeaderHeight;
            }

            return new Size(System.Math.Min(w, availableSize.Width), h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool inNewRow = IsEachDocumentOnNewRow();
            double headerHeight = inNewRow && IsShowDocumentHeaders() ? GetHeaderRowHeight() : 0;
            // Rebuilds rows with the final width; children are not measured again, and the
            // DesiredSize from the measure pass is used.
            var rows = BuildRows(finalSize.Width, false, inNewRow, headerHeight);
            double h = 0;
            foreach (TabRow row in rows)
            {
                if (row.HasHeader)
                {
                    row.HeaderY = h;
                    h += row.HeaderHeight;
                }

                double x = 0;
                foreach (UIElement child in row.Children)
                {
                    double cw = child.DesiredSize.Width;
                    double ch = child.DesiredSize.Height;
                    // Bottom-aligns each tab in its row: a 20-high tab in a 24-high row is placed
                    // 4 lower.
                    double yOffset = row.Height - ch;
                    child.Arrange(new Rect(x, h + yOffset, cw, ch));
                    x += cw;
                }

                h += row.Height;
            }

            // Rows are stored only after arranging, so OnRender sees the HeaderY values set above.
            _rows.Clear();
            _rows.AddRange(rows);
            _renderWidth = finalSize.Width;
            InvalidateHeadersRenderIfNeeded();
            return finalSize;
        }

        /// <summary>
        /// Creates frozen brush to avoid repeated brush allocations during every visual invalidation.
        /// </summary>
        private static Brush CreateFrozenBrush(byte a, byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }

        private static bool IsEachDocumentOnNewRow()
        {
            try
            {
                return ModPlus.TabsService?.Settings?.EachDocumentOnNewRow == true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsShowDocumentHeaders()
        {
            try
            {
                return ModPlus.TabsService?.Settings?.ShowDocumentHeaders == true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsDarkTheme()
        {
            try
            {
                return ModPlus.TabsService?.IsDarkTheme == true;
            }
            catch
            {
                return false;
            }
        }

        private static string GetDocumentTitle(long documentId)
        {
            // -1 marks a tab whose document could not be resolved, so no title is looked up.
            if (documentId == -1)
                return null;
            try
            {
                return ModPlus.TabsService?.GetDocumentTitle(documentId);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the first row of each run of consecutive rows with the same DocumentId gets a
        /// header; rows that wrap within the same document get none. With row ids A, A, B, rows one
        /// and three get headers. A blank title leaves that row without a header.
        /// </summary>
        private static void AssignHeaders(List<TabRow> rows, double headerHeight)
        {
            bool started = false;
            long lastDocId = 0;
            foreach (TabRow row in rows)
            {
                // The started flag makes the very first row begin a run even though lastDocId
                // starts at 0.
                bool isFirstOfRun = !started || row.DocumentId != lastDocId;
                lastDocId = row.DocumentId;
                started = true;
                if (!isFirstOfRun)
                    continue;
                string title = GetDocumentTitle(row.DocumentId);
                if (string.IsNullOrWhiteSpace(title))
                    continue;
                row.HeaderText = title;
                row.HeaderHeight = headerHeight;
            }
        }

        private static long GetTabDocumentId(UIElement uiElement)
        {
            if (uiElement is System.Windows.Controls.TabItem ti)
                return GetTabDocumentId(ti);
            return -1;
        }

        /// <summary>
        /// Follows the tab content through LayoutDocument, MFCMDIChildFrameControl and
        /// MFCMDIFrameHost to the document handle. Any cast or null failure gives -1, so such tabs
        /// group together as one document.
        /// </summary>
        private static long GetTabDocumentId(System.Windows.Controls.TabItem tab)
        {
            if (tab == null)
                return -1;
            try
            {
                return ((MFCMDIFrameHost)((MFCMDIChildFrameControl)((LayoutDocument)tab.Content).Content).Content)
                    .document.ToInt64();
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns rows in child order; a tab wider than availableWidth still gets a row of its
        /// own.
        /// </summary>
        private List<TabRow> BuildRows(double availableWidth, bool measureChildren, bool eachDocumentOnNewRow, double headerHeight)
        {
            var rows = new List<TabRow>();
            var currentRow = new TabRow { DocumentId = -1 };
            var currentX = 0d;
            bool hasPriorDoc = false;
            long priorDocId = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (measureChildren)
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                double childWidth = child.DesiredSize.Width;
                double childHeight = child.DesiredSize.Height;
                long childDocId = eachDocumentOnNewRow ? GetTabDocumentId(child) : -1;
                bool docChange = false;
                if (eachDocumentOnNewRow)
                {
                    // A document change breaks the row only when the row already has tabs;
                    // priorDocId tracks every child, even when no break happens.
                    if (hasPriorDoc && childDocId != priorDocId && currentX > 0)
                        docChange = true;
                    priorDocId = childDocId;
                    hasPriorDoc = true;
                }

                // Overflow example: with width 300, currentX 250 and a child 80 wide, 330 > 300
                // starts a new row. The currentX > 0 test keeps an oversized first tab in the
                // current row instead of adding an empty one.
                if (docChange || (currentX + childWidth > availableWidth && currentX > 0))
                {
                    rows.Add(currentRow);
                    currentRow = new TabRow { DocumentId = childDocId };
                    currentX = 0;
                }

                // The starting row's -1 id is replaced by its first child's id.
                if (currentRow.Children.Count == 0)
                    currentRow.DocumentId = childDocId;
                currentRow.Children.Add(child);
                currentX += childWidth;
                currentRow.Width = currentX;
                currentRow.Height = System.Math.Max(currentRow.Height, childHeight);
            }

            // An empty panel yields no rows, so measure returns (0, 0) and OnRender draws nothing.
            if (currentRow.Children.Count > 0)
                rows.Add(currentRow);
            if (eachDocumentOnNewRow && headerHeight > 0)
                AssignHeaders(rows, headerHeight);
            return rows;
        }

        private double GetPixelsPerDip()
        {
            try
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                return dpi.PixelsPerDip;
            }
            catch
            {
                // A failed DPI lookup falls back to 1, meaning 96 DPI.
                return 1d;
            }
        }

        private double GetHeaderFontSize()
        {
            // Takes the inherited font size; NaN or non-positive values fall back to the system
            // message font size.
            double size = TextElement.GetFontSize(this);
            if (double.IsNaN(size) || size <= 0)
                size = SystemFonts.MessageFontSize;

            return System.Math.Max(HeaderMinFontSize, System.Math.Round(size * HeaderFontScale, 1));
        }

        private Typeface GetHeaderTypeface()
        {
            var family = TextElement.GetFontFamily(this) ?? SystemFonts.MessageFontFamily;
            return new Typeface(
                family,
                FontStyles.Normal,
                FontWeights.Bold,
                FontStretches.Normal);
        }

        private double GetHeaderRowHeight()
        {
            double headerFontSize = GetHeaderFontSize();
            double pixelsPerDip = GetPixelsPerDip();
            if (_cachedHeaderRowHeight > 0 &&
                System.Math.Abs(_cachedHeaderFontSize - headerFontSize) < 0.01 &&
                System.Math.Abs(_cachedPixelsPerDip - pixelsPerDip) < 0.01)
            {
                return _cachedHeaderRowHeight;
            }

            // "Ag" covers both ascender and descender height. The row height is that text height
            // plus 5 of padding, rounded up: text 13.3 high gives ceil(18.3) = 19.
            var formattedText = new FormattedText(
                "Ag",
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                GetHeaderTypeface(),
                headerFontSize,
                Brushes.Black,
                pixelsPerDip);

            _cachedHeaderFontSize = headerFontSize;
            _cachedPixelsPerDip = pixelsPerDip;
            _cachedHeaderRowHeight = System.Math.Ceiling(
                formattedText.Height + HeaderTopPadding + HeaderBottomPadding);
            return _cachedHeaderRowHeight;
        }

        private void InvalidateHeadersRenderIfNeeded()
        {
            // Lets the multiply-and-add wrap around on overflow instead of throwing.
            unchecked
            {
                int hash = 17;
                hash = (hash * 31) + _renderWidth.GetHashCode();
                foreach (TabRow row in _rows)
                {
                    hash = (hash * 31) + row.DocumentId.GetHashCode();
                    hash = (hash * 31) + row.HeaderY.GetHashCode();
                    hash = (hash * 31) + row.HeaderHeight.GetHashCode();
                    hash = (hash * 31) + (row.HeaderText?.GetHashCode() ?? 0);
                }

                if (_hasLastLayoutHash && _lastLayoutHash == hash)
                    return;
                _lastLayoutHash = hash;
                _hasLastLayoutHash = true;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Draws each header title in bold at x 7 and y HeaderY + 4, as a single line trimmed with
        /// an ellipsis. A render width of 200 allows 186 for the text; a width of 14 or less draws
        /// nothing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (_rows.Count == 0 || _renderWidth <= 0)
                return;
            var headerForeground = IsDarkTheme() ? DarkHeaderForeground : LightHeaderForeground;
            var headerTypeface = GetHeaderTypeface();
            double headerFontSize = GetHeaderFontSize();
            double pixelsPerDip = GetPixelsPerDip();
            double maxTextWidth = _renderWidth - HeaderTextLeftPadding - HeaderTextRightPadding;
            if (maxTextWidth <= 0)
                return;
            foreach (TabRow row in _rows)
            {
                if (!row.HasHeader)
                    continue;

                var formattedText = new FormattedText(
                    row.HeaderText,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    headerTypeface,
                    headerFontSize,
                    headerForeground,
                    pixelsPerDip)
                {
                    MaxLineCount = 1,
                    MaxTextWidth = maxTextWidth,
                    Trimming = TextTrimming.CharacterEllipsis
                };

                drawingContext.DrawText(
                    formattedText,
                    new Point(HeaderTextLeftPadding, row.HeaderY + HeaderTopPadding));
            }
        }

        /// <summary>
        /// One laid-out row: its tabs, total width, tallest tab height, and an optional header
        /// placed above it at HeaderY.
        /// </summary>
        private sealed class TabRow
        {
            public long DocumentId { get; set; }

            public double Width { get; set; }

            public double Height { get; set; }

            public double HeaderHeight { get; set; }

            public double HeaderY { get; set; }

            public string HeaderText { get; set; }

            /// <summary>
            /// Both a positive height and a title are needed, so rows that AssignHeaders skipped
            /// draw nothing.
            /// </summary>
            public bool HasHeader => HeaderHeight > 0 && !string.IsNullOrEmpty(HeaderText);

            public List<UIElement> Children { get; } = new List<UIElement>();
        }
    }
}
