/*
 * Shows the formula instruction as a styled, navigable document in a single shared window. The
 * static ShowMe either creates the window or reactivates the existing one. Once the window has
 * loaded, BuildContent runs the build steps in a fixed order. It resolves theme brushes, loads the
 * document from FormulaInstructionService, restyles each paragraph by its role and collects table
 * of contents entries along the way. It then builds the table of contents panel and attaches a
 * scroll spy. Table of contents clicks and in-document links push the current offset onto a back
 * stack before scrolling, and the search box collapses table of contents entries that do not
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ModPlusAPI;
using belviRex.Services;
using ModPlusStyle.Controls;
using Application = System.Windows.Application;
using FontFamily = System.Windows.Media.FontFamily;
using FontStyle = System.Windows.FontStyle;
using Visibility = System.Windows.Visibility;

namespace belviRex.View.Windows;

/// <summary>
/// Окно с инструкцией по формулам.
/// </summary>
public partial class FormulaInstructionWindow
{
    /// <summary>
    /// WPF tries the comma-separated families in order, so the first installed one is used for
    /// function entries in the table of contents.
    /// </summary>
    private static readonly FontFamily MonoFont = new("Consolas, Cascadia Mono, Courier New");

    /// <summary>
    /// Тип записи оглавления.
    /// </summary>
    private enum TocKind
    {
        Section,
        FunctionGroup,
        Function
    }

    /// <summary>
    /// One table of contents row: Anchor is the start of the styled paragraph and serves both
    /// scrolling and the scroll spy, Key is compared by ScrollToSection, and BuildTocItem fills in
    /// Element.
    /// </summary>
    private sealed class TocEntry
    {
        public TocKind Kind { get; set; }
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Only section entries receive a key (from the service's anchor); group and function
        /// entries leave it null, so ScrollToSection can only land on sections.
        /// </summary>
        public string? Key { get; set; }
        public TextPointer Anchor { get; set; } = null!;
        public FrameworkElement? Element { get; set; }
    }
    
    /// <summary>
    /// The one shared window; the Closed handler resets it to null so the next ShowMe builds a new
    /// window.
    /// </summary>
    private static FormulaInstructionWindow? _formulaInstructionWindow;

    /// <summary>
    /// Filled in document order while StyleDocument runs (section, its groups, their functions);
    /// FilterToc and UpdateActiveTocEntry depend on that order.
    /// </summary>
    private readonly List<TocEntry> _tocEntries = new();
    /// <summary>
    /// Vertical offsets saved before each table of contents or link jump; the back button pops them
    /// last-in, first-out.
    /// </summary>
    private readonly Stack<double> _backStack = new();

    private SolidColorBrush _textBrush = null!;
    private SolidColorBrush _cardBackground = null!;
    private SolidColorBrush _exampleBackground = null!;
    private SolidColorBrush _inlineCodeBackground = null!;
    private SolidColorBrush _separatorBrush = null!;
    private SolidColorBrush _linkBrush = null!;
    private SolidColorBrush _noteBackground = null!;
    /// <summary>
    /// True when no accent brush was found: links then use the text colour and stay underlined,
    /// because colour alone would not set them apart.
    /// </summary>
    private bool _underlineLinksAlways;

    private const double ParagraphSpacing = 8.0;
    /// <summary>
    /// Space in device-independent pixels left above a scroll target; BuildTocItem also uses it as
    /// the indent of function items.
    /// </summary>
    private const double ScrollTopGap = 24.0;
    /// <summary>
    /// An entry becomes current once the top of its anchor is less than 120 px below the top of the
    /// viewport.
    /// </summary>
    private const double ActiveZoneHeight = 120.0;

    private InstructionDocument _instructionData = null!;
    private System.Windows.Threading.DispatcherTimer _scrollSpyTimer = null!;
    private TocEntry? _activeEntry;
    /// <summary>
    /// Section key requested before content exists; set by ShowMe or by ScrollToSection while the
    /// table of contents is empty, and consumed by BuildContent.
    /// </summary>
    private string? _pendingSectionAnchor;

    /// <summary>
    /// Конструктор
    /// </summary>
    public FormulaInstructionWindow()
    {
        InitializeComponent();
        Title = ModPlusAPI.Language.GetCommonItem("instruction");

        // Building waits for Loaded, so theme resources and the window's DPI are read with the
        // window already shown; the call goes through SafeExecute.
        Loaded += (_, _) => SafeExecute.Execute(BuildContent);
    }

    /// <summary>
    /// Показать окно
    /// </summary>
    /// <param name="owner">Владелец</param>
    /// <param name="sectionAnchor">Ключ якоря секции, к которой нужно прокрутить
    /// (например, "get-parameter-value"). Пустые/значения вне оглавления игнорируются.</param>
    public static void ShowMe(System.Windows.Window owner, string? sectionAnchor = null)
    {
        // The first call creates the window and leaves the anchor for BuildContent. Later calls
        // keep the existing window and its original owner, drop the back history and scroll at
        // once.
        if (_formulaInstructionWindow is null)
        {
            _formulaInstructionWindow = new FormulaInstructionWindow
            {
                Owner = owner,
                _pendingSectionAnchor = sectionAnchor
            };
            // Clearing the static reference on close lets the next ShowMe create a fresh window.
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

    /// <summary>
    /// Закрыть окно
    /// </summary>
    /// <param name="owner"></param>
    public static void CloseMe(System.Windows.Window owner)
    {
        // Closes only when the given window is the owner, so another owner's request leaves the
        // instruction open.
        if (_formulaInstructionWindow is not null && _formulaInstructionWindow.Owner == owner)
            _formulaInstructionWindow.Close();
    }

    #region Building the document

    /// <summary>
    /// Order matters: brushes must exist before styling, StyleDocument fills _tocEntries for
    /// BuildToc, and AttachScrollSpy reads _pendingSectionAnchor before it is cleared below.
    /// </summary>
    private void BuildContent()
    {
        ResolveThemeBrushes();
        LoadInstruction();
        StyleDocument();
        BuildToc();
        AttachScrollSpy();

        // Taken and cleared so the anchor is applied once; the dispatched scroll then fires the
        // scroll spy through ScrollChanged.
        string? sectionAnchor = _pendingSectionAnchor;
        _pendingSectionAnchor = null;

        if (!string.IsNullOrEmpty(sectionAnchor))
        {
            // Выполняем после прорисовки, чтобы ScrollViewer успел вычислить размеры
            Dispatcher.BeginInvoke(
                new Action(() => SafeExecute.Execute(() => ScrollToSection(sectionAnchor))),
                System.Windows.Threading.DispatcherPriority.Background);
        }
    }

    private void ResolveThemeBrushes()
    {
        // FindResource throws when a key is missing and the cast throws for a non-solid brush, so
        // the theme must supply these three keys.
        _textBrush = (SolidColorBrush)FindResource("BlackBrush");
        _cardBackground = (SolidColorBrush)FindResource("CardBackground");
        _separatorBrush = (SolidColorBrush)FindResource("BoxesBorderBrush");

        // Полупрозрачные наложения цвета текста: в светлой теме «чуть темнее фона», в тёмной — «чуть светлее».
        _exampleBackground = MakeOverlay(_textBrush.Color, 20);
        // Alpha 20 of 255 is about 8% for example blocks and 36 is about 14% for inline code, so
        // code inside an example still differs from the block's background.
        _inlineCodeBackground = MakeOverlay(_textBrush.Color, 36);

        // Если акцентная кисть не найдена, ссылки подчёркиваются всегда; иначе — только при наведении.
        _linkBrush = TryFindResource("AccentColorBrush") as SolidColorBrush
                     ?? TryFindResource("ModPlus.Brushes.Accent") as SolidColorBrush
                     ?? TryFindResource("HighlightBrush") as SolidColorBrush;
        // Evaluated before the fallback on the next line; after that assignment _linkBrush is
        // never null.
        _underlineLinksAlways = _linkBrush is null;
        _linkBrush ??= _textBrush;

        // Notes are tinted with the link colour at alpha 26 (about 10%), matching their left
        // border in StyleNote.
        _noteBackground = MakeOverlay(_linkBrush.Color, 26);
    }

    /// <summary>Замороженная кисть «базовый цвет + прозрачность».</summary>
    private static SolidColorBrush MakeOverlay(Color baseColor, byte alpha)
    {
        // Freezing makes the brush read-only, so one instance can be shared by many paragraphs.
        var brush = new SolidColorBrush(Color.FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B));
        brush.Freeze();
        return brush;
    }

    private void LoadInstruction()
    {
        // The service's document replaces the editor's content; _instructionData also supplies
        // paragraph roles and anchor lookup for later steps.
        _instructionData = FormulaInstructionService.Instance.LoadDocument();
        RichTextBox.Document = _instructionData.Document;
    }

    private void StyleDocument()
    {
        // Document-wide defaults; paragraphs inherit them unless a role style below overrides a
        // property.
        RichTextBox.Document.FontFamily = new FontFamily("Segoe UI");
        RichTextBox.Document.FontSize = 13;
        RichTextBox.Document.LineHeight = 20;
        RichTextBox.Document.PagePadding = new Thickness(0);
        RichTextBox.Document.Foreground = _textBrush;

        foreach (var entry in _instructionData.Paragraphs)
        {
            // Entries without a paragraph are skipped.
            if (entry.Paragraph is not { } paragraph) continue;

            switch (entry.Role)
            {
                case InstructionParagraphRole.SectionHeader:
                    StyleSectionHeader(entry);
                    // The loop walks the service's paragraph list, not Document.Blocks, so
                    // inserting a block here does not disturb the iteration.
                    InsertSeparatorAfter(paragraph);
                    break;

                case InstructionParagraphRole.GroupHeader:
                    StyleGroupHeader(paragraph);
                    break;

                case InstructionParagraphRole.Function:
                case InstructionParagraphRole.WriteBackFunction:
                    StyleFunctionHeader(entry);
                    break;

                case InstructionParagraphRole.Example:
                    StyleExample(paragraph);
                    break;

                case InstructionParagraphRole.Note:
                    StyleNote(paragraph);
                    break;

                case InstructionParagraphRole.Body:
                default:
                    StyleBody(paragraph);
                    break;
            }
        }

        // Must run after all paragraphs are styled, because StyleExample zeroes the margin that
        // this step restores on the last example of a run.
        SpaceExampleBlocks();

        // These steps walk the whole block tree, including the separators just inserted;
        // NormalizeTables reads the window's DPI.
        StyleInlineCode();
        StyleLinks();
        NormalizeTables();
    }

    #endregion

    #region Tables

    /// <summary>
    /// Нормализует обрамление таблиц инструкции. Таблицы без единой границы остаются без рамки,
    /// у остальных границы ячеек задаются толщиной в один пиксель устройства без задваивания линий.
    /// </summary>
    private void NormalizeTables()
    {
        var dpi = VisualTreeHelper.GetDpi(this);
        // At 150% scaling DpiScaleX is 1.5, so pixel is about 0.667 DIP, exactly one device pixel;
        // a non-positive scale falls back to 1 DIP.
        double pixel = dpi.DpiScaleX > 0 ? 1.0 / dpi.DpiScaleX : 1.0;
        // Only tables that sit directly in the document's Blocks are visited, and a table whose
        // cells all have zero borders keeps its look.
        foreach (var table in RichTextBox.Document.Blocks.OfType<Table>())
        {
            if (HasAnyVisibleBorder(table))
                NormalizeTable(table, pixel);
        }
    }

    /// <summary>Есть ли у таблицы заданные границы (любая сторона любой ячейки).</summary>
    private static bool HasAnyVisibleBorder(Table table)
    {
        // Returns at the first cell with any non-zero side.
        foreach (TableRowGroup rowGroup in table.RowGroups)
        foreach (TableRow row in rowGroup.Rows)
        foreach (TableCell cell in row.Cells)
        {
            var t = cell.BorderThickness;
            if (t.Left > 0 || t.Top > 0 || t.Right > 0 || t.Bottom > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Внешний контур рисуется первой строкой, первым столбцом и правыми/нижними краями ячеек.
    /// </summary>
    private void NormalizeTable(Table table, double pixel)
    {
        // Контур самой таблицы мы не рисуем — только линии ячеек.
        table.BorderThickness = new Thickness(0);
        // Zero spacing makes neighbouring cell borders meet, so each shared line is drawn by only
        // one cell.
        table.CellSpacing = 0;

        foreach (TableRowGroup rowGroup in table.RowGroups)
        {
            for (int r = 0; r < rowGroup.Rows.Count; r++)
            {
                TableRow row = rowGroup.Rows[r];
                bool isTopRow = r == 0;

                for (int c = 0; c < row.Cells.Count; c++)
                {
                    TableCell cell = row.Cells[c];
                    bool isFirstColumn = c == 0;

                    cell.BorderBrush = _separatorBrush;
                    // For a 2×2 table: cell (0,0) gets all four sides, (0,1) top, right and
                    // bottom, (1,0) left, right and bottom, (1,1) right and bottom; every line is
                    // drawn exactly once.
                    cell.BorderThickness = new Thickness(
                        left: isFirstColumn ? pixel : 0,
                        top: isTopRow ? pixel : 0,
                        right: pixel,
                        bottom: pixel);

                    cell.Padding = new Thickness(8, 4, 8, 4);
                }
            }
        }
    }

    #endregion

    #region Block styling

    private void StyleSectionHeader(InstructionParagraph item)
    {
        // StyleDocument already checked that the paragraph is present.
        var paragraph = item.Paragraph!;
        string text = GetText(paragraph).Trim();

        paragraph.FontFamily = RichTextBox.Document.FontFamily;
        paragraph.FontSize = 20;
        paragraph.FontWeight = FontWeights.SemiBold;
        paragraph.Foreground = _textBrush;
        paragraph.Margin = new Thickness(0, 28, 0, 8);
        paragraph.Padding = new Thickness(0);
        paragraph.Background = null;

        // Only section entries carry a Key, taken from the service's anchor so ScrollToSection can
        // find them.
        _tocEntries.Add(new TocEntry { Kind = TocKind.Section, Title = text, Key = item.Anchor, Anchor = paragraph.ContentStart });
    }

    private void InsertSeparatorAfter(Paragraph header)
    {
        var separator = new System.Windows.Controls.Border
        {
            Height = 1,
            Background = _separatorBrush,
            Margin = new Thickness(0, -4, 0, 12)
        };
        var container = new BlockUIContainer(separator) { Margin = new Thickness(0) };
        RichTextBox.Document.Blocks.InsertAfter(header, container);
    }

    private void StyleGroupHeader(Paragraph paragraph)
    {
        string text = GetText(paragraph).Trim();

        paragraph.FontFamily = RichTextBox.Document.FontFamily;
        paragraph.FontSize = 15;
        paragraph.FontWeight = FontWeights.SemiBold;
        paragraph.Foreground = _textBrush;
        paragraph.Margin = new Thickness(0, 20, 0, 8);
        paragraph.Padding = new Thickness(0);
        paragraph.Background = null;

        // Group entries get no Key, so they can be reached only by clicking in the table of
        // contents.
        _tocEntries.Add(new TocEntry { Kind = TocKind.FunctionGroup, Title = text, Anchor = paragraph.ContentStart });
    }

    private void StyleFunctionHeader(InstructionParagraph item)
    {
        var paragraph = item.Paragraph!;
        paragraph.Foreground = _textBrush;
        paragraph.Background = _cardBackground;
        paragraph.Margin = new Thickness(0, 12, 0, 0);
        paragraph.Padding = new Thickness(12, 10, 12, 10);

        // The owner block's signature is preferred as the title; the paragraph text is used when
        // it is absent.
        string title = (item.OwnerBlock?.Signature ?? GetText(paragraph)).Trim();
        _tocEntries.Add(new TocEntry { Kind = TocKind.Function, Title = title, Anchor = paragraph.ContentStart });
    }

    private void StyleExample(Paragraph paragraph)
    {
        paragraph.Foreground = _textBrush;
        paragraph.Background = _exampleBackground;
        paragraph.FontSize = 12.5;

        // отступ после блока примеров задаёт SpaceExampleBlocks
        paragraph.Margin = new Thickness(0);
        // The bottom margin stays zero here; SpaceExampleBlocks adds it only where a run of
        // examples ends.
        paragraph.Padding = new Thickness(12, 8, 12, 8);
    }

    private void StyleNote(Paragraph paragraph)
    {
        paragraph.Foreground = _textBrush;
        paragraph.Background = _noteBackground;
        paragraph.BorderBrush = _linkBrush;
        // A 3 px bar on the left only, in the link colour.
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
    /// Отделяет последний блок примеров от следующего абзаца отступом <see cref="ParagraphSpacing"/>.
    /// Подряд идущие примеры, примеры перед заголовками и последний абзац документа отступа не получают.
    /// </summary>
    private void SpaceExampleBlocks()
    {
        IReadOnlyList<InstructionParagraph> paragraphs = _instructionData.Paragraphs;
        for (int i = 0; i < paragraphs.Count; i++)
        {
            // Only example paragraphs that have a WPF paragraph are considered.
            if (paragraphs[i].Role != InstructionParagraphRole.Example
                || paragraphs[i].Paragraph is not { } block)
            {
                continue;
            }

            var next = i + 1 < paragraphs.Count ? paragraphs[i + 1] : null;
            // Consecutive examples get no gap, so a run of them reads as one block.
            if (next is { Role: InstructionParagraphRole.Example })
                continue;

            // Roles Example, Example, Body: index 0 is skipped above and index 1 gets an 8 px
            // bottom margin. Example followed by Function, or as the last paragraph, gets none.
            if (next is null
                || next.Role is InstructionParagraphRole.SectionHeader
                    or InstructionParagraphRole.GroupHeader
                    or InstructionParagraphRole.Function
                    or InstructionParagraphRole.WriteBackFunction)
            {
                continue;
            }

            block.Margin = new Thickness(0, 0, 0, ParagraphSpacing);
        }
    }

    private void StyleInlineCode()
    {
        foreach (var run in EnumerateInlines(RichTextBox.Document.Blocks).OfType<Run>())
        {
            // The service marks roles in Tag; only runs tagged as code get the background.
            if (run.Tag is InstructionInlineRole role && role == InstructionInlineRole.Code)
                run.Background = _inlineCodeBackground;
        }
    }

    private void StyleLinks()
    {
        foreach (var hyperlink in EnumerateInlines(RichTextBox.Document.Blocks).OfType<Hyperlink>())
        {
            // Only hyperlinks whose Tag is a non-empty string are styled; any others keep their
            // default look.
            if (hyperlink.Tag is not string anchor || string.IsNullOrEmpty(anchor)) continue;

            // Ссылки с неразрешимым якорем оформляются как обычный текст,
            // чтобы документ не вводил в заблуждение «неработающими» ссылками.
            hyperlink.Foreground = _linkBrush;
            // The base look is applied first and then undone below when the anchor does not
            // resolve.
            hyperlink.TextDecorations = _underlineLinksAlways ? TextDecorations.Underline : null;
            hyperlink.Cursor = Cursors.Hand;

            // Unresolved anchors fall back to plain text and get no hover or click handlers.
            if (_instructionData.TryGetAnchorTarget(anchor) is null)
            {
                hyperlink.Foreground = _textBrush;
                hyperlink.TextDecorations = null;
                hyperlink.Cursor = null;
                continue;
            }

            if (!_underlineLinksAlways)
            {
                // Hover underlining is used only when the accent colour already marks the link.
                hyperlink.MouseEnter += (_, _) => hyperlink.TextDecorations = TextDecorations.Underline;
                hyperlink.MouseLeave += (_, _) => hyperlink.TextDecorations = null;
            }

            // Tag is read again when clicked; NavigateToAnchor ignores anchors it cannot resolve.
            hyperlink.Click += (_, _) => SafeExecute.Execute(() => NavigateToAnchor((string)hyperlink.Tag));
        }
    }

    /// <summary>
    /// Descends into paragraphs, sections and table cells; block kinds other than these three
    /// contribute no inlines.
    /// </summary>
    private static IEnumerable<Inline> EnumerateInlines(IEnumerable<Block> blocks)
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
                foreach (TableRowGroup rowGroup in table.RowGroups)
                foreach (TableRow row in rowGroup.Rows)
                foreach (TableCell cell in row.Cells)
                foreach (var inline in EnumerateInlines(cell.Blocks))
                    yield return inline;
            }
        }
    }

    private static IEnumerable<Inline> EnumerateInlines(IEnumerable<Inline> inlines)
    {
        foreach (var inline in inlines)
        {
            // A parent is yielded before its children, so a Hyperlink (a Span) and the runs inside
            // it are both returned.
            yield return inline;

            if (inline is Span span)
            {
                foreach (var child in EnumerateInlines(span.Inlines))
                    yield return child;
            }
        }
    }

    /// <summary>
    /// Plain text of the element, used for header titles.
    /// </summary>
    private static string GetText(TextElement element) =>
        new TextRange(element.ContentStart, element.ContentEnd).Text;

    #endregion

    #region Table of contents

    private void BuildToc()
    {
        // Rebuilds the panel from scratch, in the same order as _tocEntries.
        StkToc.Children.Clear();
        foreach (var entry in _tocEntries)
        {
            StkToc.Children.Add(BuildTocItem(entry));
        }
    }

    private System.Windows.Controls.Border BuildTocItem(TocEntry entry)
    {
        // Long titles are cut with an ellipsis instead of wrapping.
        var text = new TextBlock { Text = entry.Title, TextTrimming = TextTrimming.CharacterEllipsis };
        Thickness itemMargin;

        switch (entry.Kind)
        {
            case TocKind.Section:
                text.FontWeight = FontWeights.SemiBold;
                itemMargin = new Thickness(0, 8, 0, 0);
                break;

            case TocKind.FunctionGroup:
                text.Margin = new Thickness(12, 0, 0, 0);
                itemMargin = new Thickness(0);
                break;

            case TocKind.Function:
                // Функции смещены глубже своей группы.
                text.Margin = new Thickness(ScrollTopGap, 0, 0, 0);
                text.FontFamily = MonoFont;
                text.FontSize = 12;
                itemMargin = new Thickness(0);
                break;

            default:
                itemMargin = new Thickness(0);
                break;
        }

        var item = new System.Windows.Controls.Border
        {
            Style = (System.Windows.Style)Resources["TocItemStyle"],
            Margin = itemMargin,
            Child = text
        };

        // Saves the current offset before jumping, so the back button returns here.
        item.MouseLeftButtonUp += (_, _) => SafeExecute.Execute(() =>
        {
            PushBackPoint();
            ScrollToAnchor(entry.Anchor);
        });

        // Kept so FilterToc can collapse the item and the scroll spy can restyle it.
        entry.Element = item;
        return item;
    }

    private void ScrollToAnchor(TextPointer anchor)
    {
        // Прокрутка выполняется через диспетчер, после обновления разметки.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // The rectangle is relative to the control. With offset 300 and rect.Top 150 the
            // result is 300 + 150 − 24 = 426; an empty rectangle means no scroll.
            var rect = anchor.GetCharacterRect(LogicalDirection.Forward);
            if (rect.IsEmpty) return;
            double offset = RichTextBox.VerticalOffset + rect.Top - ScrollTopGap;
            if (offset < 0) offset = 0;
            RichTextBox.ScrollToVerticalOffset(offset);
        }), System.Windows.Threading.DispatcherPriority.Render);
    }

    private void NavigateToAnchor(string? anchor)
    {
        // Null or unknown anchors do nothing and leave the back stack unchanged.
        var block = _instructionData.TryGetAnchorTarget(anchor)?.Block;
        if (block is null) return;

        PushBackPoint();
        ScrollToAnchor(block.ContentStart);
    }

    private void PushBackPoint()
    {
        _backStack.Push(RichTextBox.VerticalOffset);
        UpdateBackButton();
    }

    private void UpdateBackButton()
    {
        // The back button is usable only while a saved offset remains.
        BtBack.IsEnabled = _backStack.Count > 0;
    }

    private void BtBack_OnClick(object sender, System.Windows.RoutedEventArgs e) => SafeExecute.Execute(() =>
    {
        // Guards against a click that arrives while the stack is empty.
        if (_backStack.Count == 0) return;
        RichTextBox.ScrollToVerticalOffset(_backStack.Pop());
        UpdateBackButton();
    });

    /// <summary>
    /// Прокрутить к секции по ключу якоря. Если контент ещё не построен, прокрутка откладывается.
    /// </summary>
    private void ScrollToSection(string? sectionAnchor)
    {
        // Null or empty keys are ignored.
        if (string.IsNullOrEmpty(sectionAnchor)) return;

        // An empty table of contents is taken to mean BuildContent has not run, so the key is
        // stored for it.
        if (_tocEntries.Count == 0)
        {
            // Построение контента ещё не завершилось — откладываем и выполним после него.
            _pendingSectionAnchor = sectionAnchor;
            return;
        }

        // Case-insensitive match against section keys; an unknown key is ignored and no back point
        // is pushed.
        var entry = _tocEntries.FirstOrDefault(e => string.Equals(e.Key, sectionAnchor, StringComparison.OrdinalIgnoreCase));
        if (entry is not null) ScrollToAnchor(entry.Anchor);
    }

    #endregion

    #region Search

    private void TbSearch_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Trimmed, so a query of only spaces clears the filter.
        string? query = TbSearch.Text?.Trim();
        FilterToc(query);
    }

    private void FilterToc(string? query)
    {
        // With no query every entry becomes visible again.
        bool isFiltering = !string.IsNullOrEmpty(query);

        if (!isFiltering)
        {
            foreach (var entry in _tocEntries)
            {
                if (entry.Element is not null) entry.Element.Visibility = Visibility.Visible;
            }
            return;
        }

        // Сначала соответствия по тексту каждой записи
        var selfMatches = new bool[_tocEntries.Count];
        // Case-insensitive substring match on each title.
        for (int i = 0; i < _tocEntries.Count; i++)
        {
            selfMatches[i] = _tocEntries[i].Title.IndexOf(query!, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Затем «протаскиваем» соответствие «наверх»: функция показывает своих родителей, группа — свой раздел
        var keepByDescendant = new bool[_tocEntries.Count];
        // Tracks the most recent section and group; this depends on entries being in document
        // order.
        int currentSection = -1;
        int currentGroup = -1;
        for (int i = 0; i < _tocEntries.Count; i++)
        {
            var entry = _tocEntries[i];
            switch (entry.Kind)
            {
                case TocKind.Section:
                    currentSection = i;
                    currentGroup = -1;
                    break;
                case TocKind.FunctionGroup:
                    currentGroup = i;
                    break;
                case TocKind.Function:
                    if (selfMatches[i])
                    {
                        // A function before any group marks only its section; one before any
                        // section marks nothing above it.
                        if (currentGroup >= 0) keepByDescendant[currentGroup] = true;
                        if (currentSection >= 0) keepByDescendant[currentSection] = true;
                    }
                    break;
            }

            // Совпавшая группа раскрывает свой раздел
            if (entry.Kind == TocKind.FunctionGroup && selfMatches[i] && currentSection >= 0)
                keepByDescendant[currentSection] = true;
        }

        // Второй проход: сверху вниз определяем, какие группы и функции попадают в фильтр
        var isSectionMatched = false;
        var isGroupMatched = false;
        // A matching section keeps every group and function under it, and a matching group keeps
        // every function under it.
        for (int i = 0; i < _tocEntries.Count; i++)
        {
            var entry = _tocEntries[i];
            switch (entry.Kind)
            {
                case TocKind.Section:
                    isSectionMatched = selfMatches[i];
                    isGroupMatched = false;
                    break;

                case TocKind.FunctionGroup:
                    // Sets the state for the following functions. Group visibility itself comes
                    // from its own match, its section's match or from the first pass.
                    isGroupMatched = selfMatches[i] || isSectionMatched;
                    // A matching section makes all its groups visible.
                    if (isSectionMatched) keepByDescendant[i] = true;
                    break;

                case TocKind.Function:
                    // сработало название раздела — показывается весь раздел полностью;
                    // сработало название группы — показывается вся группа полностью
                    if (isSectionMatched || isGroupMatched) keepByDescendant[i] = true;
                    break;
            }
        }

        for (int i = 0; i < _tocEntries.Count; i++)
        {
            // Query "sum" over Section "Math", Group "Aggregates", "SUM(x)", "AVG(x)": SUM matches
            // by itself, the first pass keeps Math and Aggregates, and AVG is collapsed.
            bool isKept = selfMatches[i] || keepByDescendant[i];
            if (_tocEntries[i].Element is not null)
                _tocEntries[i].Element!.Visibility = isKept ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    #endregion

    #region Scroll spy

    private void AttachScrollSpy()
    {
        // Handling the routed ScrollChanged event on the RichTextBox catches scrolling of its
        // inner ScrollViewer.
        RichTextBox.AddHandler(
            System.Windows.Controls.ScrollViewer.ScrollChangedEvent,
            new ScrollChangedEventHandler(OnDocumentScrolled));

        // Used as a debounce: every scroll restarts it, so the spy runs only after scrolling
        // pauses for 80 ms.
        _scrollSpyTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(80)
        };
        _scrollSpyTimer.Tick += (_, _) =>
        {
            // Stopped first so that each start leads to exactly one update.
            _scrollSpyTimer.Stop();
            UpdateActiveTocEntry();
        };

        // The first highlight is queued only when no anchor is pending; otherwise the scroll to
        // that anchor fires the spy.
        if (string.IsNullOrEmpty(_pendingSectionAnchor))
            Dispatcher.BeginInvoke(new Action(UpdateActiveTocEntry), System.Windows.Threading.DispatcherPriority.Background);
    }

    private void OnDocumentScrolled(object sender, ScrollChangedEventArgs e)
    {
        // Реагируем только на вертикальную прокрутку, с задержкой таймера.
        if (e.VerticalChange == 0) return;
        // Stop followed by Start restarts the 80 ms interval.
        _scrollSpyTimer?.Stop();
        _scrollSpyTimer?.Start();
    }

    private void UpdateActiveTocEntry()
    {
        // Активна последняя запись, верхний край которой уже поднялся выше активной зоны.
        TocEntry? current = null;
        foreach (var entry in _tocEntries)
        {
            // Rectangle tops are relative to the viewport; with anchors at −300, 40 and 500 the
            // second entry is current and the loop stops at the third.
            var rect = entry.Anchor.GetCharacterRect(LogicalDirection.Forward);
            if (rect.Top < ActiveZoneHeight)
            {
                current = entry;
            }
            else
            {
                // Entries are in document order, so no later entry can be higher.
                break;
            }
        }

        // перед первой записью — выделить самую верхнюю в списке
        if (current is null && _tocEntries.Count > 0)
        {
            // Before the first anchor reaches the zone, the first entry is highlighted.
            current = _tocEntries[0];
        }

        // Restyling is skipped when the current entry has not changed.
        if (ReferenceEquals(current, _activeEntry)) return;

        // The previous item gets its normal style back before the new one is marked active.
        if (_activeEntry?.Element is System.Windows.Controls.Border previous)
            previous.Style = (System.Windows.Style)Resources["TocItemStyle"];
        if (current?.Element is System.Windows.Controls.Border next)
            next.Style = (System.Windows.Style)Resources["TocItemActiveStyle"];

        _activeEntry = current;
    }
    
    /// <summary>
    /// Очищает историю возврата по ссылкам. Срабатывает при повторном открытии окна,
    /// чтобы не вернуться в область, о положении прокрутки которой пользователь не знает.
    /// </summary>
    private void ClearBackHistory()
    {
        // Also disables the back button through UpdateBackButton.
        _backStack.Clear();
        UpdateBackButton();
    }
    #endregion

    /// <summary>
    /// Closing fires Closed, which resets the shared instance.
    /// </summary>
    private void BtClose_OnClick(object sender, System.Windows.RoutedEventArgs e) => Close();
}
