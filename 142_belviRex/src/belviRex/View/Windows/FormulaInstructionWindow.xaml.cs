/*
 * Shows a help window that loads a formatted instruction document from the instruction service,
 * restyles it, and adds a searchable table-of-contents sidebar. A static field keeps a single
 * shared window: ShowMe creates it or brings the existing one forward, and the Closed handler
 * clears the field. When the window loads, BuildContent runs a fixed sequence: theme brushes, then
 * the document, then per-paragraph styling, which also records the TOC entries in document order,
 * then the sidebar, then the scroll spy. After that, TOC clicks and in-document hyperlinks scroll
 * to text positions and record the old offset on a back stack. The search box collapses
 * non-matching TOC items, and scrolling highlights the entry nearest the viewport top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ModPlusAPI;

using Border = System.Windows.Controls.Border;
using TextBox = System.Windows.Controls.TextBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Cursors = System.Windows.Input.Cursors;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Key = System.Windows.Input.Key;
using Cursor = System.Windows.Input.Cursor;
using TextBlock = System.Windows.Controls.TextBlock;

namespace belviRex.View.Windows
{
    public partial class FormulaInstructionWindow : ModPlusStyle.Controls.ModPlusWindow
    {
        /// <summary>
        /// The one shared window used by ShowMe and CloseMe. It is reset to null on close, so the
        /// next ShowMe builds a fresh window.
        /// </summary>
        private static FormulaInstructionWindow _formulaInstructionWindow;

        /// <summary>
        /// Resolved in ResolveThemeBrushes before any styling runs. Every styling method reads
        /// these brushes, so they are null until the window has loaded.
        /// </summary>
        private SolidColorBrush _textBrush;
        private SolidColorBrush _cardBackground;
        private SolidColorBrush _exampleBackground;
        private SolidColorBrush _inlineCodeBackground;
        private SolidColorBrush _separatorBrush;
        private SolidColorBrush _linkBrush;
        private SolidColorBrush _noteBackground;
        /// <summary>
        /// True when no accent brush could be found. Links then use the text colour and keep a
        /// permanent underline so they still stand out; otherwise they underline only on hover.
        /// </summary>
        private bool _underlineLinksAlways;

        /// <summary>
        /// Bottom margin used for body paragraphs and for the last line of an example block that is
        /// followed by body text.
        /// </summary>
        private const double ParagraphSpacing = 8;

        /// <summary>
        /// Holds the loaded document, its role-tagged paragraph list and the anchor lookup used by
        /// styling, link resolution and navigation.
        /// </summary>
        private belviRex.Services.InstructionDocument _instructionData;

        /// <summary>
        /// One-shot debounce timer created in AttachScrollSpy. Its Tick handler stops the timer
        /// before updating the highlight.
        /// </summary>
        private DispatcherTimer _scrollSpyTimer;
        /// <summary>
        /// TOC entry that currently has the active style. It is compared by reference so styles are
        /// swapped only when the active entry changes.
        /// </summary>
        private TocEntry _activeEntry;
        /// <summary>
        /// Section to scroll to once the TOC exists. It is set at creation or by an early
        /// ScrollToSection call, and BuildContent consumes it once.
        /// </summary>
        private string _pendingSectionAnchor;

        /// <summary>
        /// Distance left between the viewport top and the target line after a scroll.
        /// </summary>
        private const double ScrollTopGap = 24;

        public FormulaInstructionWindow()
        {
            InitializeComponent();
            Title = Language.GetCommonItem("instruction");
            // All building is deferred to Loaded and run through SafeExecute.Execute, so the
            // XAML-defined controls and resources are in place first.
            Loaded += (_, _) => SafeExecute.Execute(BuildContent);
        }

        /// <summary>
        /// The first call creates the window, sets its owner and stores the section for
        /// BuildContent. Later calls reuse the window: they activate it, drop the previous back
        /// history and scroll straight to the section. Owner is only set on creation, so a later
        /// call from another window keeps the first owner.
        /// </summary>
        public static void ShowMe(Window owner, string sectionAnchor = null)
        {
            if (_formulaInstructionWindow is null)
            {
                _formulaInstructionWindow = new FormulaInstructionWindow
                {
                    Owner = owner,
                    _pendingSectionAnchor = sectionAnchor
                };
                _formulaInstructionWindow.Closed += (_, _) => _formulaInstructionWindow = null;
                _formulaInstructionWindow.Show();
            }
            else
            {
                _formulaInstructionWindow.Activate();
                _formulaInstructionWindow.ClearBackHistory();
                _formulaInstructionWindow.ScrollToSection(sectionAnchor);
            }
        }

        public static void CloseMe(Window owner)
        {
            // Closes only when the shared window belongs to the given owner. A request from any
            // other owner leaves it open.
            if (_formulaInstructionWindow is not null && _formulaInstructionWindow.Owner == owner)
                _formulaInstructionWindow.Close();
        }

        private void BuildContent()
        {
            // Order matters: brushes must exist before styling, StyleDocument fills _tocEntries
            // which BuildToc reads, and AttachScrollSpy needs the TOC items.
            ResolveThemeBrushes();
            LoadInstruction();
            StyleDocument();
            BuildToc();
            AttachScrollSpy();

            // AttachScrollSpy has already looked at the pending anchor to skip its initial
            // highlight. The anchor is cleared here and the scroll is queued at Background
            // priority, so it runs after pending layout and rendering, when character positions
            // are available.
            var sectionAnchor = _pendingSectionAnchor;
            _pendingSectionAnchor = null;
            if (!string.IsNullOrEmpty(sectionAnchor))
                Dispatcher.BeginInvoke(
                    new Action(() => SafeExecute.Execute(() => ScrollToSection(sectionAnchor))),
                    DispatcherPriority.Background);
        }

        private void ResolveThemeBrushes()
        {
            // FindResource throws if a key is missing, so these three brushes are required by the
            // theme.
            _textBrush = (SolidColorBrush)FindResource("BlackBrush");
            _cardBackground = (SolidColorBrush)FindResource("CardBackground");
            _separatorBrush = (SolidColorBrush)FindResource("BoxesBorderBrush");
            // Overlay backgrounds are the text colour at low alpha. Alpha 20 of 255 is about 8%
            // opacity for example blocks, and 36 is about 14% for inline code, so the tint follows
            // the theme's text colour.
            _exampleBackground = MakeOverlay(_textBrush.Color, 20);
            _inlineCodeBackground = MakeOverlay(_textBrush.Color, 36);

            // The accent brush is looked up under three keys in turn with TryFindResource, which
            // returns null instead of throwing. If none exists, links fall back to the text brush.
            _linkBrush = TryFindResource("AccentColorBrush") as SolidColorBrush
                         ?? TryFindResource("ModPlus.Brushes.Accent") as SolidColorBrush
                         ?? TryFindResource("HighlightBrush") as SolidColorBrush;
            _underlineLinksAlways = _linkBrush is null;
            _linkBrush ??= _textBrush;
            // Computed after the fallback, so _linkBrush is never null here. The note tint is 26
            // of 255, about 10% of the link colour.
            _noteBackground = MakeOverlay(_linkBrush.Color, 26);
        }

        private static SolidColorBrush MakeOverlay(Color baseColor, byte alpha)
        {
            // The brush is frozen so the same instance can be shared by many paragraphs without
            // change tracking.
            var brush = new SolidColorBrush(Color.FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B));
            brush.Freeze();
            return brush;
        }

        private void LoadInstruction()
        {
            _instructionData = belviRex.Services.FormulaInstructionService.Instance.LoadDocument();
            // The RichTextBox shows the loaded FlowDocument itself, so all later styling changes
            // that document in place.
            RichTextBox.Document = _instructionData.Document;
        }

        private void StyleDocument()
        {
            // Document-wide defaults come first. Role styles below override them per paragraph,
            // and the whole-document passes at the end run last.
            RichTextBox.Document.FontFamily = new FontFamily("Segoe UI");
            RichTextBox.Document.FontSize = 13;
            RichTextBox.Document.LineHeight = 20;
            RichTextBox.Document.PagePadding = new Thickness(0);
            RichTextBox.Document.Foreground = _textBrush;

            // Header roles append TOC entries while this loop runs. The TOC therefore follows the
            // order of the paragraph list, which FilterToc and UpdateActiveTocEntry walk as a
            // hierarchy.
            foreach (var item in _instructionData.Paragraphs)
            {
                if (item.Paragraph is null)
                    continue;

                var paragraph = item.Paragraph;
                switch (item.Role)
                {
                    case belviRex.Services.InstructionParagraphRole.SectionHeader:
                        StyleSectionHeader(item);
                        // Only section headers get a separator line, inserted directly after them
                        // in the document's top-level blocks.
                        InsertSeparatorAfter(paragraph);
                        break;

                    case belviRex.Services.InstructionParagraphRole.GroupHeader:
                        StyleGroupHeader(paragraph);
                        break;

                    case belviRex.Services.InstructionParagraphRole.Function:
                    // Both function roles get the same card styling and the same Function TOC
                    // kind.
                    case belviRex.Services.InstructionParagraphRole.WriteBackFunction:
                        StyleFunctionHeader(item);
                        break;

                    case belviRex.Services.InstructionParagraphRole.Example:
                        StyleExample(paragraph);
                        break;

                    case belviRex.Services.InstructionParagraphRole.Note:
                        StyleNote(paragraph);
                        break;

                    default:
                        StyleBody(paragraph);
                        break;
                }
            }

            // Bottom spacing after example blocks
            SpaceExampleBlocks();

            // Inline-code runs and link hyperlinks deliver a Tag marker from the parser
            StyleInlineCode();
            // StyleLinks must run after LoadInstruction and ResolveThemeBrushes, because it
            // resolves anchors against the loaded data and assigns the link brushes.
            StyleLinks();
            NormalizeTables();
        }

        private void NormalizeTables()
        {
            // One device pixel in device-independent units
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            // Gives one device pixel in device-independent units. At 150% scaling DpiScaleX is
            // 1.5, so pixel is about 0.667. A non-positive scale falls back to 1.0.
            var pixel = dpi.DpiScaleX > 0 ? 1.0 / dpi.DpiScaleX : 1.0;

            // Only top-level tables are visited. Tables nested inside a Section are not
            // normalised.
            foreach (var table in RichTextBox.Document.Blocks.OfType<Table>())
            {
                // Table blocks without any visible border are layout tables
                if (!HasAnyVisibleBorder(table))
                    continue;

                NormalizeTable(table, pixel);
            }
        }

        private static bool HasAnyVisibleBorder(Table table)
        {
            // Returns true at the first cell with any non-zero side. A table with no bordered cell
            // returns false.
            foreach (var group in table.RowGroups)
            {
                foreach (var row in group.Rows)
                {
                    foreach (var cell in row.Cells)
                    {
                        var borders = cell.BorderThickness;
                        if (borders.Left > 0 || borders.Top > 0 || borders.Right > 0 || borders.Bottom > 0)
                            return true;
                    }
                }
            }

            return false;
        }

        private void NormalizeTable(Table table, double pixel)
        {
            // With the table border and cell spacing at zero, the cell borders alone draw the
            // grid.
            table.BorderThickness = new Thickness(0);
            table.CellSpacing = 0;

            foreach (var group in table.RowGroups)
            {
                for (var r = 0; r < group.Rows.Count; r++)
                {
                    var row = group.Rows[r];
                    var isFirstRow = r == 0;
                    for (var c = 0; c < row.Cells.Count; c++)
                    {
                        var cell = row.Cells[c];
                        var isFirstCell = c == 0;
                        cell.BorderBrush = _separatorBrush;
                        // Each cell draws its right and bottom edges; only the first column adds a
                        // left edge and only the first row adds a top edge, so shared edges are
                        // not doubled. In a 2×2 grid the thicknesses are (p,p,p,p), (0,p,p,p),
                        // (p,0,p,p) and (0,0,p,p). Row indexes restart per row group, so each
                        // group's first row also gets a top edge.
                        cell.BorderThickness = new Thickness(isFirstCell ? pixel : 0, isFirstRow ? pixel : 0, pixel, pixel);
                        cell.Padding = new Thickness(8, 4, 8, 4);
                    }
                }
            }
        }

        private void StyleSectionHeader(belviRex.Services.InstructionParagraph item)
        {
            var paragraph = item.Paragraph;
            var text = GetText(paragraph).Trim();
            paragraph.FontFamily = RichTextBox.Document.FontFamily;
            paragraph.FontSize = 20;
            paragraph.FontWeight = FontWeights.SemiBold;
            paragraph.Foreground = _textBrush;
            paragraph.Margin = new Thickness(0, 28, 0, 8);
            paragraph.Padding = new Thickness(0);
            paragraph.Background = null;

            // Only section entries carry a Key, taken from the parser's anchor. ScrollToSection
            // matches against this Key.
            _tocEntries.Add(new TocEntry
            {
                Kind = TocKind.Section,
                Title = text,
                Key = item.Anchor,
                Anchor = paragraph.ContentStart
            });
        }

        private void InsertSeparatorAfter(Paragraph header)
        {
            // The negative top margin pulls the line up toward its header, and the bottom margin
            // separates it from the following content.
            var separator = new Border
            {
                Height = 1,
                Background = _separatorBrush,
                Margin = new Thickness(0, -4, 0, 12)
            };
            var container = new BlockUIContainer(separator)
            {
                Margin = new Thickness(0)
            };
            RichTextBox.Document.Blocks.InsertAfter(header, container);
        }

        private void StyleGroupHeader(Paragraph paragraph)
        {
            var text = GetText(paragraph).Trim();
            paragraph.FontFamily = RichTextBox.Document.FontFamily;
            paragraph.FontSize = 15;
            paragraph.FontWeight = FontWeights.SemiBold;
            paragraph.Foreground = _textBrush;
            paragraph.Margin = new Thickness(0, 20, 0, 8);
            paragraph.Padding = new Thickness(0);
            paragraph.Background = null;

            // Group entries have no Key, so ScrollToSection cannot target them; they can be
            // reached only through the TOC.
            _tocEntries.Add(new TocEntry
            {
                Kind = TocKind.FunctionGroup,
                Title = text,
                Anchor = paragraph.ContentStart
            });
        }

        private void StyleFunctionHeader(belviRex.Services.InstructionParagraph item)
        {
            var paragraph = item.Paragraph;
            paragraph.Foreground = _textBrush;
            paragraph.Background = _cardBackground;
            paragraph.Margin = new Thickness(0, 12, 0, 0);
            paragraph.Padding = new Thickness(12, 10, 12, 10);

            // The TOC title prefers the owning block's signature and falls back to the paragraph's
            // own text when there is no owner block.
            var signature = (item.OwnerBlock?.Signature ?? GetText(paragraph)).Trim();
            _tocEntries.Add(new TocEntry
            {
                Kind = TocKind.Function,
                Title = signature,
                Anchor = paragraph.ContentStart
            });
        }

        private void StyleExample(Paragraph paragraph)
        {
            paragraph.Foreground = _textBrush;
            paragraph.Background = _exampleBackground;
            paragraph.FontSize = 12.5;
            // Zero margin makes consecutive example lines stack into one shaded block.
            // SpaceExampleBlocks later adds spacing below the last line where it is needed.
            paragraph.Margin = new Thickness(0);
            paragraph.Padding = new Thickness(12, 8, 12, 8);
        }

        private void StyleNote(Paragraph paragraph)
        {
            paragraph.Foreground = _textBrush;
            paragraph.Background = _noteBackground;
            paragraph.BorderBrush = _linkBrush;
            // Draws a 3-unit bar in the link colour on the left edge only.
            paragraph.BorderThickness = new Thickness(3, 0, 0, 0);
            paragraph.Margin = new Thickness(0, 4, 0, 12);
            paragraph.Padding = new Thickness(12, 8, 12, 8);
        }

        private void StyleBody(Paragraph paragraph)
        {
            paragraph.Foreground = _textBrush;
            paragraph.Margin = new Thickness(0, 0, 0, ParagraphSpacing);
            paragraph.Padding = new Thickness(0);
        }

        /// <summary>
        /// Gives the last line of an example block bottom spacing when it is followed by body text or a note.
        /// Headers and function cards bring their own top margin.
        /// </summary>
        private void SpaceExampleBlocks()
        {
            var paragraphs = _instructionData.Paragraphs;
            for (var i = 0; i < paragraphs.Count; i++)
            {
                if (paragraphs[i].Role != belviRex.Services.InstructionParagraphRole.Example
                    || paragraphs[i].Paragraph is null)
                    continue;

                // next is null for the final paragraph. That case, like a following header or
                // function card, is skipped below.
                var next = i + 1 < paragraphs.Count ? paragraphs[i + 1] : null;
                if (next is not null && next.Role == belviRex.Services.InstructionParagraphRole.Example)
                {
                    // intra-block line, keep tight
                    continue;
                }

                if (next is null
                    || next.Role == belviRex.Services.InstructionParagraphRole.SectionHeader
                    || next.Role == belviRex.Services.InstructionParagraphRole.GroupHeader
                    || next.Role == belviRex.Services.InstructionParagraphRole.Function
                    || next.Role == belviRex.Services.InstructionParagraphRole.WriteBackFunction)
                    continue;

                // last line of the example block
                paragraphs[i].Paragraph.Margin = new Thickness(0, 0, 0, ParagraphSpacing);
            }
        }

        private void StyleInlineCode()
        {
            // Only runs whose Tag holds the Code role value get the code tint. Other runs keep
            // their current background.
            foreach (var run in EnumerateInlines(RichTextBox.Document.Blocks).OfType<Run>())
            {
                if (run.Tag is belviRex.Services.InstructionInlineRole role
                    && role == belviRex.Services.InstructionInlineRole.Code)
                    run.Background = _inlineCodeBackground;
            }
        }

        private void StyleLinks()
        {
            foreach (var link in EnumerateInlines(RichTextBox.Document.Blocks).OfType<Hyperlink>())
            {
                // Only hyperlinks tagged with a non-empty string anchor are handled. Untagged
                // links keep their default look.
                if (link.Tag is not string anchor || string.IsNullOrEmpty(anchor))
                    continue;

                link.Foreground = _linkBrush;
                link.TextDecorations = _underlineLinksAlways ? TextDecorations.Underline : null;
                link.Cursor = Cursors.Hand;

                // Unresolved anchors are restyled as plain text below and get no click handler.
                var target = _instructionData.TryGetAnchorTarget(anchor);
                if (target is null)
                {
                    // unresolved id, leave it as plain text so the click does nothing and the underline is not misleading
                    link.Foreground = _textBrush;
                    link.TextDecorations = null;
                    link.Cursor = null;
                }
                else
                {
                    if (!_underlineLinksAlways)
                    {
                        link.MouseEnter += (sender, _) => ((Hyperlink)sender).TextDecorations = TextDecorations.Underline;
                        link.MouseLeave += (sender, _) => ((Hyperlink)sender).TextDecorations = null;
                    }
                    // The anchor is read from the sender's Tag when the link is clicked.
                    // NavigateToAnchor looks it up again and does nothing if it is missing.
                    link.Click += (sender, _) =>
                        SafeExecute.Execute(() => NavigateToAnchor((string)((Hyperlink)sender).Tag));
                }
            }
        }

        /// <summary>
        /// Recursively walks Paragraphs, Sections and table cells. Other block types, such as List
        /// or BlockUIContainer, yield nothing, so inlines inside them are not styled.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Inline> EnumerateInlines(System.Collections.Generic.IEnumerable<System.Windows.Documents.Block> blocks)
        {
            foreach (var block in blocks)
            {
                if (block is Paragraph paragraph)
                {
                    foreach (var inline in EnumerateInlines(paragraph.Inlines))
                        yield return inline;
                }
                else if (block is Section section)
                {
                    foreach (var inline in EnumerateInlines(section.Blocks))
                        yield return inline;
                }
                else if (block is Table table)
                {
                    foreach (var rowGroup in table.RowGroups)
                    {
                        foreach (var row in rowGroup.Rows)
                        {
                            foreach (var cell in row.Cells)
                            {
                                foreach (var inline in EnumerateInlines(cell.Blocks))
                                    yield return inline;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields in pre-order: each Span comes before its children. Hyperlinks, which are Spans,
        /// and the Runs nested inside them are therefore both visited.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Inline> EnumerateInlines(System.Collections.Generic.IEnumerable<Inline> inlines)
        {
            foreach (var inline in inlines)
            {
                yield return inline;
                if (inline is Span span)
                {
                    foreach (var child in EnumerateInlines(span.Inlines))
                        yield return child;
                }
            }
        }

        private static string GetText(TextElement element) => new TextRange(element.ContentStart, element.ContentEnd).Text;

        /// <summary>
        /// Creates one sidebar item per recorded entry, in the same order as _tocEntries.
        /// </summary>
        private void BuildToc()
        {
            StkToc.Children.Clear();
            foreach (var entry in _tocEntries)
            {
                StkToc.Children.Add(BuildTocItem(entry));
            }
        }

        private Border BuildTocItem(TocEntry entry)
        {
            var tb = new TextBlock
            {
                Text = entry.Title,
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            // Indents of 0, 12 and 24 show the Section, Group and Function levels. Sections also
            // get extra top spacing, and functions use the monospace font.
            Thickness margin;
            switch (entry.Kind)
            {
                case TocKind.Section:
                    tb.FontWeight = FontWeights.SemiBold;
                    margin = new Thickness(0, 8, 0, 0);
                    break;
                case TocKind.FunctionGroup:
                    tb.Margin = new Thickness(12, 0, 0, 0);
                    margin = new Thickness(0);
                    break;
                case TocKind.Function:
                    tb.Margin = new Thickness(24, 0, 0, 0);
                    tb.FontFamily = MonoFont;
                    tb.FontSize = 12;
                    margin = new Thickness(0);
                    break;
                default:
                    margin = new Thickness(0);
                    break;
            }

            var item = new Border
            {
                Style = (Style)Resources["TocItemStyle"],
                Margin = margin,
                Child = tb
            };
            // A TOC click records the current offset for Back before scrolling.
            item.MouseLeftButtonUp += (_, _) => SafeExecute.Execute(() =>
            {
                PushBackPoint();
                ScrollToAnchor(entry.Anchor);
            });

            // The Border is stored on the entry so that FilterToc and UpdateActiveTocEntry can
            // change its visibility and style later.
            entry.Element = item;
            return item;
        }

        private void ScrollToAnchor(TextPointer anchor)
        {
            // Queued at Render priority so pending layout finishes before the target's character
            // rectangle is measured.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // scroll so the target's top edge sits with a small gap below the viewport top
                var rect = anchor.GetCharacterRect(LogicalDirection.Forward);
                // GetCharacterRect returns an empty rectangle when layout information is not
                // available, in which case no scroll happens.
                if (rect.IsEmpty)
                    return;

                // The rectangle is relative to the visible area, so adding the current offset
                // gives an absolute position. At offset 300 with the target 150 below the top, the
                // target is 426. A target 10 below the top at offset 0 gives -14, which is clamped
                // to 0.
                var target = RichTextBox.VerticalOffset + rect.Top - ScrollTopGap;
                if (target < 0)
                {
                    target = 0;
                }

                RichTextBox.ScrollToVerticalOffset(target);
            }), DispatcherPriority.Render);
        }

        private void NavigateToAnchor(string anchor)
        {
            // An unknown anchor returns before PushBackPoint, so no empty history entry is added.
            var block = _instructionData.TryGetAnchorTarget(anchor)?.Block;
            if (block is null)
                return;

            PushBackPoint();
            ScrollToAnchor(block.ContentStart);
        }

        private void PushBackPoint()
        {
            // Records the offset before a jump so Back can return to it.
            _backStack.Push(RichTextBox.VerticalOffset);
            UpdateBackButton();
        }

        private void UpdateBackButton() => BtBack.IsEnabled = _backStack.Count > 0;

        private void BtBack_OnClick(object sender, RoutedEventArgs e) =>
            SafeExecute.Execute(() =>
            {
                if (_backStack.Count == 0)
                    return;

                // The most recent offset is popped first, so repeated Back clicks retrace jumps in
                // reverse order.
                RichTextBox.ScrollToVerticalOffset(_backStack.Pop());
                UpdateBackButton();
            });

        /// <summary>
        /// Filled in document order while StyleDocument runs. It is the single source for the
        /// sidebar, filtering, the active highlight and section lookup.
        /// </summary>
        private readonly System.Collections.Generic.List<TocEntry> _tocEntries = new();

        /// <summary>
        /// Vertical offsets saved before each TOC or link jump. It is emptied by ClearBackHistory
        /// when the window is reused.
        /// </summary>
        private readonly System.Collections.Generic.Stack<double> _backStack = new();

        private void ScrollToSection(string sectionAnchor)
        {
            if (string.IsNullOrEmpty(sectionAnchor))
                return;

            // The TOC is built when the window is loaded,
            // so the request may arrive before it exists
            if (_tocEntries.Count == 0)
            {
                _pendingSectionAnchor = sectionAnchor;
                return;
            }

            // Matches Key case-insensitively. Only section entries have a Key, so only sections
            // can be found. This scroll pushes no back point.
            var entry = _tocEntries.FirstOrDefault(e =>
                string.Equals(e.Key, sectionAnchor, StringComparison.OrdinalIgnoreCase));
            if (entry is not null)
                ScrollToAnchor(entry.Anchor);
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // A null or whitespace-only query trims to empty or null, which restores the full TOC.
            var query = TbSearch.Text?.Trim();
            FilterToc(query);
        }

        private void FilterToc(string query)
        {
            var filtering = !string.IsNullOrEmpty(query);

            if (!filtering)
            {
                // Restore the full TOC
                foreach (var entry in _tocEntries)
                {
                    if (entry.Element is not null)
                    {
                        entry.Element.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                return;
            }

            // Step 1: collect which Section and FunctionGroup TocItems are ancestors of a matching Function
            var n = _tocEntries.Count;
            // Substring match, case-insensitive. A query "sum" matches a function titled "SUM(a)".
            var directMatch = new bool[n];
            for (var i = 0; i < n; i++)
            {
                directMatch[i] = _tocEntries[i].Title.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            // This array means "kept visible because of a relative".
            // It is filled by the upward pass and then the downward pass, and step 2 ORs it with
            // directMatch.
            var visibleByRelative = new bool[n];
            // upward propagation: for each matching Function, mark its containing Section / FunctionGroup
            {
                // -1 means no Section or Group has been seen yet, so functions before any header
                // mark nothing.
                var curSection = -1;
                var curGroup = -1;
                for (var i = 0; i < n; i++)
                {
                    var entry = _tocEntries[i];
                    switch (entry.Kind)
                    {
                        case TocKind.Section:
                            curSection = i;
                            // The group is reset at each new section, so a function before that
                            // section's first group does not mark the previous section's group.
                            curGroup = -1;
                            break;
                        case TocKind.FunctionGroup:
                            curGroup = i;
                            break;
                        case TocKind.Function:
                            if (directMatch[i])
                            {
                                // For example, a match on "SUM(a)" under group G in section S
                                // keeps G and S visible while non-matching sibling functions
                                // collapse.
                                if (curGroup >= 0) visibleByRelative[curGroup] = true;
                                if (curSection >= 0) visibleByRelative[curSection] = true;
                            }
                            break;
                    }

                    // a matching FunctionGroup keeps its Section visible
                    if (entry.Kind == TocKind.FunctionGroup && directMatch[i] && curSection >= 0)
                    {
                        visibleByRelative[curSection] = true;
                    }
                }
            }

            // downward propagation: a matching Section or FunctionGroup brings all of its Functions along
            var sectionExpanded = false;
            var groupExpanded = false;
            for (var i = 0; i < n; i++)
            {
                var entry = _tocEntries[i];
                switch (entry.Kind)
                {
                    case TocKind.Section:
                        sectionExpanded = directMatch[i];
                        groupExpanded = false;
                        break;
                    case TocKind.FunctionGroup:
                        // A group expands when it matches itself or when its section matched. A
                        // matching section therefore shows all of its groups and functions.
                        groupExpanded = directMatch[i] || sectionExpanded;
                        if (sectionExpanded) visibleByRelative[i] = true;
                        break;
                    case TocKind.Function:
                        if (sectionExpanded || groupExpanded)
                        {
                            visibleByRelative[i] = true;
                        }
                        break;
                }
            }

            // Step 2: apply visibility to the TOC items
            for (var i = 0; i < n; i++)
            {
                // An item is shown if it matched directly or was kept by either pass.
                var visible = directMatch[i] || visibleByRelative[i];
                var element = _tocEntries[i].Element;
                if (element is not null)
                {
                    element.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void AttachScrollSpy()
        {
            // ScrollChanged is raised by the ScrollViewer inside the RichTextBox, so the handler
            // is added on the RichTextBox as a routed event.
            RichTextBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnDocumentScrolled));

            // The timer is one-shot: Tick stops it first, so each burst of scrolling produces one
            // update.
            _scrollSpyTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
            _scrollSpyTimer.Tick += (_, _) =>
            {
                _scrollSpyTimer.Stop();
                UpdateActiveTocEntry();
            };

            if (string.IsNullOrEmpty(_pendingSectionAnchor)) // a pending section anchor owns the scroll offset, keep it
                Dispatcher.BeginInvoke(new Action(UpdateActiveTocEntry), DispatcherPriority.Background);
        }

        private void OnDocumentScrolled(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange == 0) // auto-sizing fires growth events without moving the viewport, not worth a debounce round
                return;

            // Each scroll event restarts the 80 ms countdown, so the highlight updates only after
            // scrolling has paused for 80 ms.
            _scrollSpyTimer?.Stop();
            _scrollSpyTimer?.Start();
        }

        /// <summary>
        /// An entry whose top is less than 120 units below the viewport top counts as reached.
        /// Entries scrolled above the viewport have negative tops.
        /// </summary>
        private const double ActiveZoneHeight = 120;

        private void UpdateActiveTocEntry()
        {
            TocEntry active = null;
            // Entries are in document order, so the loop stops at the first entry below the zone.
            // For tops -300, -40, 90 and 400, the third entry is active.
            foreach (var entry in _tocEntries)
            {
                var y = entry.Anchor.GetCharacterRect(LogicalDirection.Forward).Top;
                if (y < ActiveZoneHeight)
                    active = entry;
                else
                    break;
            }

            // When no entry has reached the zone, for example at the very top before the first
            // header, the first entry is highlighted.
            active ??= _tocEntries.Count > 0 ? _tocEntries[0] : null;
            if (ReferenceEquals(active, _activeEntry))
                return;

            if (_activeEntry?.Element is Border previous)
                previous.Style = (Style)Resources["TocItemStyle"];

            if (active?.Element is Border current)
                current.Style = (Style)Resources["TocItemActiveStyle"];

            _activeEntry = active;
        }

        /// <summary>
        /// Resets the back stack when the window is reused, history of the previous session should not leak in.
        /// </summary>
        private void ClearBackHistory()
        {
            // Clears history from the previous use of the shared window, and UpdateBackButton then
            // disables Back.
            _backStack.Clear();
            UpdateBackButton();
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// One sidebar row. Key is set only for sections, Anchor is the header's start position in
        /// the document, and Element is the Border created by BuildTocItem.
        /// </summary>
        private sealed class TocEntry
        {
            public TocKind Kind { get; set; }

            public string Title { get; set; } = string.Empty;

            public string Key { get; set; }

            public TextPointer Anchor { get; set; }

            public FrameworkElement Element { get; set; }
        }

        private enum TocKind
        {
            Section,
            FunctionGroup,
            Function
        }

        /// <summary>
        /// WPF treats the comma-separated names as a fallback chain and uses the first installed
        /// font.
        /// </summary>
        private static readonly FontFamily MonoFont = new("Consolas, Cascadia Mono, Courier New");
    }
}
