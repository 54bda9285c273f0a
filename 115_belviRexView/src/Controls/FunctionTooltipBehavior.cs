/*
 * Shows a hover card describing the formula function under the mouse in an AvalonEdit formula
 * editor. Each mouse move over the text view restarts a one-shot dispatcher timer, so the card
 * appears only after the pointer rests for the hover delay. When the timer fires,
 * FunctionTooltipProvider is asked which function is at that point, and a ToolTip is opened for
 * it. The card content comes from the instruction document's block for the function when there is
 * one; otherwise it uses the function's enum display name and description, or localized write-back
 * text. The last pointer position, the open ToolTip and the function it shows are shared state:
 * ShowToolTip sets them together and CloseToolTip clears them, and moving onto other text, leaving
 * the view, scrolling or relayout closes the card.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using Expression.Core.Enums;
using belviRex.Enums;
using belviRex.Services;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Всплывающая карточка с описанием функции под курсором в поле ввода формулы.
    /// Задержка появления и время показа настраиваются параметрами.
    /// </summary>
    internal sealed class FunctionTooltipBehavior
    {
        private readonly TextEditor _editor;
        private readonly FunctionTooltipProvider _provider;
        private readonly bool _isDarkTheme;
        private readonly System.Windows.Threading.DispatcherTimer _hoverTimer;
        private readonly TimeSpan _showDuration;

        /// <summary>
        /// Pointer position relative to the editor. It is written on every move and read when the
        /// timer fires, so the lookup uses the point where the mouse came to rest.
        /// </summary>
        private Point _lastMousePosition;
        /// <summary>
        /// Function the open card describes. It is non-null only between ShowToolTip and the next
        /// CloseToolTip, which lets the move and tick handlers tell whether the pointer is still on
        /// the same function.
        /// </summary>
        private FormulaFunctionKey? _currentFunction;
        private ToolTip _toolTip;
        private readonly Brush _textBrush;
        private readonly Brush _cardBackground;
        private readonly Brush _exampleBackground;
        private readonly Brush _borderBrush;
        /// <summary>
        /// WPF treats the comma-separated names as a fallback list and uses the first family that
        /// is installed.
        /// </summary>
        private static readonly FontFamily MonoFont =
            new FontFamily("Consolas, Cascadia Mono, Courier New");

        /// <summary>
        /// Without arguments the card appears after 500 ms of rest and gets a 20 s show duration.
        /// FindResource throws when a key cannot be reached from the editor, so the three brush
        /// keys must be available when this runs.
        /// </summary>
        public FunctionTooltipBehavior(
            TextEditor editor,
            FunctionTooltipProvider provider,
            bool isDarkTheme,
            TimeSpan? hoverDelay = null,
            TimeSpan? showDuration = null)
        {
            _editor = editor;
            _provider = provider;
            _isDarkTheme = isDarkTheme;
            _showDuration = showDuration ?? TimeSpan.FromSeconds(20);

            _textBrush = (Brush)_editor.FindResource("BlackBrush");
            _cardBackground = (Brush)_editor.FindResource("CardBackground");
            _borderBrush = (Brush)_editor.FindResource("BoxesBorderBrush");
            // The example tint is taken from the theme's text brush, so it follows whatever text
            // colour the resources supply.
            _exampleBackground = BuildExampleBackground(_textBrush);

            _hoverTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = hoverDelay ?? TimeSpan.FromMilliseconds(500)
            };
            // OnHoverTimerTick stops the timer, so each rest produces exactly one tick.
            _hoverTimer.Tick += OnHoverTimerTick;

            var textView = _editor.TextArea.TextView;
            textView.MouseMove += OnMouseMove;
            textView.MouseLeave += OnMouseLeave;
            // Relayout or scrolling moves the text under a card that was placed at the mouse, so
            // either one closes it; the next pointer move starts a new delay.
            textView.VisualLinesChanged += (_, __) => CloseToolTip();
            textView.ScrollOffsetChanged += (_, __) => CloseToolTip();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Stored relative to the editor because ResolveAt maps it through
            // TextEditor.GetPositionFromPoint.
            _lastMousePosition = e.GetPosition(_editor);

            // While a card is open, moving onto a different function, or onto text with no
            // function, closes it at once instead of waiting for the timer.
            if (_currentFunction != null)
            {
                var pointerFn = ResolveAt(_lastMousePosition);
                if (pointerFn != _currentFunction)
                    CloseToolTip();
            }

            // Stop followed by Start resets the countdown, so the tick comes only after the
            // pointer has been still for the whole interval.
            _hoverTimer.Stop();
            _hoverTimer.Start();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            _hoverTimer.Stop();
            CloseToolTip();
        }

        private void OnHoverTimerTick(object sender, EventArgs e)
        {
            // Stopped first so the tick fires once per rest; the next mouse move starts the timer
            // again.
            _hoverTimer.Stop();

            var function = ResolveAt(_lastMousePosition);
            if (function == null)
            {
                CloseToolTip();
                return;
            }

            // If the pointer is still on the function already shown, the card is kept rather than
            // rebuilt and reopened.
            if (_currentFunction == function && _toolTip != null && _toolTip.IsOpen)
                return;

            ShowToolTip(function.Value);
        }

        private FormulaFunctionKey? ResolveAt(Point pointRelativeToEditor)
        {
            // GetPositionFromPoint returns null when the point does not map to a text position; in
            // that case there is no function.
            var position = _editor.GetPositionFromPoint(pointRelativeToEditor);
            if (position == null)
                return null;

            // The line and column location is converted to a character offset, which is the form
            // the provider scans from.
            var offset = _editor.Document.GetOffset(position.Value.Location);
            return _provider.ResolveFunctionAt(_editor.Document, offset);
        }

        private void ShowToolTip(FormulaFunctionKey function)
        {
            // Closing first keeps at most one card open at a time.
            CloseToolTip();

            // In the dark theme the window background brush replaces the card background brush;
            // the text and border brushes are the same in both themes.
            _toolTip = new ToolTip
            {
                PlacementTarget = _editor,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
                Content = BuildContent(function),
                Background = _isDarkTheme
                    ? (Brush)_editor.FindResource("WindowBackgroundColorBrush")
                    : _cardBackground,
                Foreground = _textBrush,
                BorderBrush = _borderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 8, 10, 8),
                StaysOpen = true,
                MaxWidth = double.PositiveInfinity,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // The configured show duration is attached through ToolTipService in whole
            // milliseconds, so 20 s becomes 20000.
            ToolTipService.SetShowDuration(_toolTip, (int)_showDuration.TotalMilliseconds);
            _toolTip.IsOpen = true;
            // Recorded after opening, so the move and tick handlers compare against the function
            // that is now displayed.
            _currentFunction = function;
        }

        /// <summary>
        /// Clearing _currentFunction even when no card is open makes the next tick treat any
        /// function it finds as new.
        /// </summary>
        private void CloseToolTip()
        {
            if (_toolTip != null)
            {
                _toolTip.IsOpen = false;
                _toolTip = null;
            }

            _currentFunction = null;
        }

        private object BuildContent(FormulaFunctionKey function)
        {
            // The instruction document is requested from the service each time a card is built. A
            // block for the function selects the rich layout; without one, the enum and
            // localization text is used.
            var document = FormulaInstructionService.Instance.LoadDocument();
            var block = document.TryGetBlock(function);
            return block != null ? BuildFromInstructionBlock(block) : BuildFromLocalization(function);
        }

        private object BuildFromInstructionBlock(FunctionInstructionBlock block)
        {
            var panel = new StackPanel();

            // Header choice: a non-blank Signature wins. Otherwise a regular function shows its
            // enum display name, while a missing Function or a write-back one gives an empty
            // header line.
            var header = string.IsNullOrWhiteSpace(block.Signature)
                ? (block.Function == null || block.Function.Value.IsWriteBack
                    ? string.Empty
                    : EnumUtils.GetDisplayName(block.Function.Value.Expression.Value))
                : block.Signature;

            // The ToolTip's MaxWidth is unlimited, so each text element caps itself at 520 for
            // TextWrapping to take effect.
            panel.Children.Add(new TextBlock
            {
                Text = header,
                FontFamily = MonoFont,
                FontWeight = FontWeights.SemiBold,
                FontSize = 13,
                MaxWidth = 520,
                HorizontalAlignment = HorizontalAlignment.Left
            });

            if (!string.IsNullOrWhiteSpace(block.TypeName))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = block.TypeName,
                    FontSize = 11,
                    Opacity = 0.7,
                    Margin = new Thickness(0, 2, 0, 0),
                    MaxWidth = 520,
                    HorizontalAlignment = HorizontalAlignment.Left
                });
            }

            if (!string.IsNullOrWhiteSpace(block.HeaderDescription))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = block.HeaderDescription,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 6, 0, 0),
                    MaxWidth = 520,
                    HorizontalAlignment = HorizontalAlignment.Left
                });
            }

            // Body nodes keep their order. Tables go through BuildTablePresenter, and paragraphs
            // are flattened to trimmed plain text, with blank ones dropped.
            foreach (var node in block.Body)
            {
                if (node.IsTable)
                {
                    panel.Children.Add(BuildTablePresenter(node.Table));
                    continue;
                }

                var text = GetParagraphText(node.Paragraph);
                if (string.IsNullOrWhiteSpace(text))
                    continue;

                // Example paragraphs get the monospace font on the faint tint derived from the
                // text colour; every other role is shown as plain wrapped text.
                if (node.Role == InstructionParagraphRole.Example)
                {
                    var exampleBorder = new Border
                    {
                        Background = _exampleBackground,
                        Padding = new Thickness(8, 4, 8, 4),
                        Margin = new Thickness(0, 6, 0, 0),
                        MaxWidth = 520,
                        Child = new TextBlock
                        {
                            Text = text,
                            FontFamily = MonoFont,
                            FontSize = 12,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left
                        }
                    };
                    panel.Children.Add(exampleBorder);
                }
                else
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = text,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 6, 0, 0),
                        MaxWidth = 520,
                        HorizontalAlignment = HorizontalAlignment.Left
                    });
                }
            }

            return panel;
        }

        private FrameworkElement BuildTablePresenter(Table sourceTable)
        {
            // Клонируем таблицу через временный FlowDocument (RTF round-trip),
            // чтобы не отсоединять оригинальную таблицу от её документа.
            var clone = CloneBlock(sourceTable);
            // A clone that is null or not a Table becomes an empty TextBlock, so the rest of the
            // card still builds.
            if (!(clone is Table table))
                return new TextBlock();

            // Нормализуем таблицу: убираем внешние границы, добавляем внутренние
            NormalizeTableForTooltip(table);

            // The clone becomes the only block of a new FlowDocument. This works because
            // CloneBlock has already removed it from its temporary document, and a block can
            // belong to only one document.
            var document = new FlowDocument(table)
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12,
                PagePadding = new Thickness(0),
                Foreground = _textBrush
            };

            // The RichTextBox width is fixed to the column estimate and both scroll bars are
            // disabled, so the table is laid out at that width.
            var tableWidth = CalculateTableWidth(table);

            // Оборачиваем таблицу в RichTextBox, чтобы она правильно отображалась в ToolTip
            var richTextBox = new RichTextBox
            {
                Document = document,
                IsReadOnly = true,
                IsDocumentEnabled = false,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 6, 0, 0),
                Focusable = false,
                IsTabStop = false,
                Width = tableWidth,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
            };

            return richTextBox;
        }

        /// <summary>
        /// Sums the absolute column widths and counts 120 for every non-absolute width, then adds
        /// 16. For example, one 100 px column plus one star column gives 100 + 120 + 16 = 236. A
        /// table with no columns, or whose widths add up to zero, gets 400.
        /// </summary>
        private static double CalculateTableWidth(Table table)
        {
            var totalWidth = 0.0;
            foreach (var column in table.Columns)
            {
                if (column.Width.IsAbsolute)
                {
                    totalWidth += column.Width.Value;
                }
                else
                {
                    // Для пропорциональной ширины оцениваем примерный размер
                    totalWidth += 120; // Средняя ширина колонки
                }
            }

            return totalWidth > 0 ? totalWidth + 16 : 400; // +16 для padding
        }

        private static Block CloneBlock(Block source)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                // The source's content range is written to the stream as RTF and read back into an
                // empty FlowDocument, which produces new elements carrying whatever content and
                // formatting RTF preserves.
                var rangeOut = new TextRange(source.ContentStart, source.ContentEnd);
                rangeOut.Save(ms, DataFormats.Rtf);
                // Rewinding is required; otherwise Load would start reading at the end of what was
                // just written.
                ms.Position = 0;

                var tempDoc = new FlowDocument();
                var rangeIn = new TextRange(tempDoc.ContentStart, tempDoc.ContentEnd);
                rangeIn.Load(ms, DataFormats.Rtf);

                // Only the first loaded block is returned, and it is removed from the temporary
                // document so it can join another one. An empty load returns null.
                var clone = tempDoc.Blocks.FirstBlock;
                if (clone != null)
                    tempDoc.Blocks.Remove(clone);
                return clone;
            }
        }

        /// <summary>
        /// В тултипе таблица показывается без внешних границ, но с внутренними линиями
        /// (BoxesBorderBrush).
        /// </summary>
        private void NormalizeTableForTooltip(Table table)
        {
            // Убираем внешние границы таблицы и добавляем только внутренние
            table.BorderThickness = new Thickness(0);

            // Удаляем дополнительные отступы между ячейками, оставляя только бордюры
            table.CellSpacing = 0;

            // Each cell draws its right and bottom edges, plus the left edge in the first column
            // and the top edge in the first row of its row group, so neighbouring cells share a
            // single 1 px line. In a 2×2 group the thicknesses (left, top, right, bottom) are
            // 1,1,1,1 and 0,1,1,1 in the first row, then 1,0,1,1 and 0,0,1,1 in the second.
            foreach (var rowGroup in table.RowGroups)
            {
                for (var r = 0; r < rowGroup.Rows.Count; r++)
                {
                    var row = rowGroup.Rows[r];
                    for (var cIdx = 0; cIdx < row.Cells.Count; cIdx++)
                    {
                        var cell = row.Cells[cIdx];

                        // Добавляем внутренние границы только между ячейками
                        cell.BorderBrush = _borderBrush;
                        cell.BorderThickness = new Thickness(
                            cIdx == 0 ? 1 : 0,  // Левая граница только для первой ячейки
                            r == 0 ? 1 : 0,    // Верхняя только для первой строки
                            1,                // Правая всегда
                            1);                 // Нижняя всегда

                        cell.Padding = new Thickness(6, 2, 6, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Fallback card used when the instruction document has no block. Write-back functions show
        /// their upper-cased enum name followed by (...) and a localized text; other functions show
        /// their EnumUtils display name and description. A blank description leaves only the
        /// header.
        /// </summary>
        private static object BuildFromLocalization(FormulaFunctionKey function)
        {
            if (function.IsWriteBack)
            {
                var writeBack = function.WriteBack.Value.ToString();
                var panel = new StackPanel { MaxWidth = 480 };
                panel.Children.Add(new TextBlock
                {
                    Text = writeBack.ToUpperInvariant() + "(...)",
                    FontFamily = MonoFont,
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 13
                });

                // The lookup key is d-wb- followed by the lowercased enum name.
                var wbDescription = ModPlusAPI.Language.GetItem(
                    $"d-wb-{writeBack.ToLowerInvariant()}");
                if (!string.IsNullOrWhiteSpace(wbDescription))
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = wbDescription,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 4, 0, 0)
                    });
                }

                return panel;
            }

            // A key that is not write-back is expected to carry an Expression; Nullable.Value
            // throws InvalidOperationException when it has none.
            var expr = function.Expression.Value;
            {
                var panel = new StackPanel { MaxWidth = 480 };
                panel.Children.Add(new TextBlock
                {
                    Text = EnumUtils.GetDisplayName(expr),
                    FontFamily = MonoFont,
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 13
                });

                var description = EnumUtils.GetDescription(expr);
                if (!string.IsNullOrWhiteSpace(description))
                {
                    panel.Children.Add(new TextBlock
                    {
                        Text = description,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 4, 0, 0)
                    });
                }

                return panel;
            }
        }

        private static string GetParagraphText(System.Windows.Documents.Paragraph p) =>
            new TextRange(p.ContentStart, p.ContentEnd).Text.Trim();

        /// <summary>
        /// Фоновая подложка для примеров: текущий цвет текста с малой прозрачностью.
        /// Если текущая кисть не SolidColorBrush, используется Transparent.
        /// </summary>
        private static Brush BuildExampleBackground(Brush textBrush)
        {
            // Alpha 20 out of 255 is roughly 8% of the text colour. Freezing makes the brush
            // immutable, so one instance can serve every example border.
            if (textBrush is SolidColorBrush solid)
            {
                var c = solid.Color;
                var overlay = new SolidColorBrush(Color.FromArgb(20, c.R, c.G, c.B));
                overlay.Freeze();
                return overlay;
            }

            return Brushes.Transparent;
        }
    }
}
