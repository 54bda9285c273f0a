/*
 * Hosts an AvalonEdit editor (TbEditor) for formula text, keeps it in sync with the Formula
 * dependency property, and offers context-menu insertion of parameter names and function calls.
 * Typing raises the editor's TextChanged, which writes Formula. FormulaChangedCallback then finds
 * the text already equal and leaves the document alone, while an outside change to Formula
 * rebuilds the document. Assigning a FormulaHighlightingDefinition registers it, applies it to the
 * editor and fills the insert menus, whose items carry the control in Tag so static click handlers
 * reach InsertOrReplaceText. Caret moves and selection changes first remove their previous line
 * transformer and then add a new one for bracket matching or for marking repeats of the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;
using dalnoRex.Helpers;
using dalnoRex.Models;
using ModPlusStyle;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Interaction logic for FormulaControl.xaml
    /// </summary>
    public partial class FormulaControl
    {
        /// <summary>The formula dependency property</summary>
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
            nameof(Formula), typeof(string), typeof(FormulaControl), new PropertyMetadata(default(string), FormulaChangedCallback));

        /// <summary>The highlighting definition dependency property</summary>
        public static readonly DependencyProperty HighlightingDefinitionProperty = DependencyProperty.Register(
            nameof(HighlightingDefinition), typeof(IHighlightingDefinition), typeof(FormulaControl), new PropertyMetadata(default(IHighlightingDefinition), HighlightingDefinitionChangedCallback));
        /// <summary>
        /// Read once in the constructor from the theme of this control's resources. It chooses the
        /// editor background and the color MarkSameWord uses, and being readonly it keeps that
        /// value for the control's lifetime.
        /// </summary>
        private readonly bool _isDarkTheme;

        /// <summary>Initializes a new instance of the <see cref="FormulaControl" /> class.</summary>
        public FormulaControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            _isDarkTheme = ThemeManager.GetTheme(Resources).IsDark;
            // Brushes are looked up by resource key, and FindResource throws if a key is not
            // found, so each of these keys must exist in the styled resources.
            TbEditor.Foreground = (System.Windows.Media.SolidColorBrush)FindResource("BlackBrush");
            // A dark theme uses the window background brush, otherwise the card background brush.
            TbEditor.Background = _isDarkTheme
                ? (System.Windows.Media.SolidColorBrush)FindResource("WindowBackgroundColorBrush")
                : (System.Windows.Media.SolidColorBrush)FindResource("CardBackground");
            TbEditor.BorderBrush = (System.Windows.Media.SolidColorBrush)FindResource("BoxesBorderBrush");
            // Set on the control itself; TextFormattingMode is an inherited attached property, so
            // the editor inside picks it up.
            SetValue(System.Windows.Media.TextOptions.TextFormattingModeProperty, System.Windows.Media.TextFormattingMode.Display);
            // Text drag-and-drop and rectangular selection are turned off, links are not rendered,
            // indentation is two columns and spaces are not drawn.
            TbEditor.Options.EnableTextDragDrop = false;
            TbEditor.Options.EnableRectangularSelection = false;
            TbEditor.Options.EnableEmailHyperlinks = false;
            TbEditor.Options.EnableHyperlinks = false;
            TbEditor.Options.IndentationSize = 2;
            TbEditor.Options.ShowSpaces = false;
            // Formula is updated before the control's own TextChanged is raised, so subscribers
            // already read the new value. Because Formula now matches the editor text,
            // FormulaChangedCallback does not replace the document while the user types.
            TbEditor.TextChanged += (_, e) =>
            {
                Formula = TbEditor.Text;
                TextChanged?.Invoke(this, e);
            };
            SubscribeEditableEvents();
        }

        /// <summary>The text changed event</summary>
        public event EventHandler<EventArgs> TextChanged;

        /// <summary>Gets or sets the text</summary>
        public string Formula
        {
            get => (string)GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }

        /// <summary>Gets or sets the highlighting definition</summary>
        public IHighlightingDefinition HighlightingDefinition
        {
            get => (IHighlightingDefinition)GetValue(HighlightingDefinitionProperty);
            set => SetValue(HighlightingDefinitionProperty, value);
        }

        /// <summary>Вставка или замена текста в соответствии с позицией курсора текста в режиме редактирования</summary>
        /// <param name="value">Вставляемый текст</param>
        /// <param name="isParameterName">Является именем параметра? Тогда его нужно обернуть в []</param>
        public void InsertOrReplaceText(string value, bool isParameterName = false)
        {
            // Only parameter names are wrapped. A name containing a space, '-', '+', '/', '\' or
            // '*' gets brackets, so "Width 1" becomes "[Width 1]" while "Width" is inserted as is.
            if (isParameterName)
            {
                if (new List<string> { " ", "-", "+", "/", @"\", "*" }.Any(c => value.Contains(c)))
                {
                    value = $"[{value}]";
                }
            }

            // A non-empty selection is replaced in place; otherwise the value goes in at the
            // caret.
            if (!string.IsNullOrEmpty(TbEditor.SelectedText))
            {
                TbEditor.SelectedText = value;
            }
            else
            {
                // The target caret is computed before Text is reassigned, because the whole text
                // is rebuilt. For example, with the caret at 4, inserting "SUM(" puts the caret at
                // 8, right after the inserted text. Assigning Text also raises TextChanged, which
                // updates Formula.
                int caret = TbEditor.CaretOffset + value.Length;
                TbEditor.Text = TbEditor.Text.Insert(TbEditor.CaretOffset, value);
                TbEditor.CaretOffset = caret;
            }

            // Returns focus to the editor after a menu click so the user can keep typing.
            TbEditor.Focus();
        }

        /// <summary>
        /// Acts only when the new value is a FormulaHighlightingDefinition; any other value,
        /// including null, is not applied to the editor and adds no menu items.
        /// </summary>
        private static void HighlightingDefinitionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FormulaControl formulaControl
                && e.NewValue is FormulaHighlightingDefinition highlighting)
            {
                // Each call registers the definition under a freshly generated name for the ".mpf"
                // extension, so names never clash with earlier registrations.
                HighlightingManager.Instance.RegisterHighlighting(Guid.NewGuid().ToString(), new[] { ".mpf" }, highlighting);
                formulaControl.TbEditor.SyntaxHighlighting = highlighting;

                foreach (var parameter in highlighting.Parameters)
                {
                    // The first TextBlock is named so ParameterMenuItemOnClick can find the
                    // parameter name; the second shows the data type in smaller, dimmed text.
                    var panel = new StackPanel { Orientation = Orientation.Horizontal };
                    panel.Children.Add(new TextBlock { Text = parameter.Name, Name = "TbParameterName" });
                    panel.Children.Add(new TextBlock
                    {
                        Text = parameter.DataTypeLabel,
                        FontSize = 10,
                        Margin = new Thickness(10, 0, 0, 0),
                        Opacity = 0.7
                    });
                    var miParameterName = new MenuItem
                    {
                        Header = panel,
                        Tag = formulaControl
                    };
                    // The Tag set above lets this shared static handler act on the control that
                    // owns the menu item.
                    miParameterName.Click += ParameterMenuItemOnClick;
                    formulaControl.MiInsertParameter.Items.Add(miParameterName);
                }

                foreach (var function in highlighting.Functions.OrderBy(f => f, new OrdinalStringComparer()))
                {
                    // The header is the plain function name, which FunctionMenuItemOnClick turns
                    // into the inserted text.
                    var miFunction = new MenuItem { Header = function, Tag = formulaControl };
                    miFunction.Click += FunctionMenuItemOnClick;
                    formulaControl.MiInsertFunction.Items.Add(miFunction);
                }
            }
        }

        private static void ParameterMenuItemOnClick(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            // Only the named TextBlock's text is inserted, not the data-type label, and passing
            // true lets InsertOrReplaceText bracket-wrap the name when needed.
            var panel = (StackPanel)mi.Header;
            ((FormulaControl)mi.Tag).InsertOrReplaceText(
                panel.Children.OfType<TextBlock>().First(t => t.Name == "TbParameterName").Text,
                true);
        }

        private static void FunctionMenuItemOnClick(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            ((FormulaControl)mi.Tag).InsertOrReplaceText($"{mi.Header}(");
        }

        private static void FormulaChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null Formula is treated as empty text.
            string str = (e.NewValue ?? string.Empty).ToString();
            if (d is FormulaControl formulaControl)
            {
                // Skips the rebuild when the editor already holds this text, which is the case for
                // every change that came from typing.
                if (formulaControl.TbEditor.Text != str)
                {
                    // A new TextDocument replaces the editor content wholesale rather than editing
                    // the existing document.
                    formulaControl.TbEditor.Document = new TextDocument(str);
                }
            }
        }

        private void SubscribeEditableEvents()
        {
            TbEditor.TextArea.Caret.PositionChanged += CaretOnPositionChanged;
            TbEditor.TextArea.SelectionChanged += TextAreaOnSelectionChanged;
        }

        /// <summary>
        /// Removes every MarkSameWord first; ToList copies them so the collection can be changed
        /// during the loop.
        /// </summary>
        private void TextAreaOnSelectionChanged(object sender, EventArgs e)
        {
            foreach (var transformer in TbEditor.TextArea.TextView.LineTransformers.OfType<MarkSameWord>().ToList())
            {
                TbEditor.TextArea.TextView.LineTransformers.Remove(transformer);
            }

            // An empty or whitespace-only selection leaves no word marking.
            if (!string.IsNullOrWhiteSpace(TbEditor.SelectedText))
            {
                TbEditor.TextArea.TextView.LineTransformers.Add(new MarkSameWord(TbEditor.SelectedText, _isDarkTheme));
            }
        }

        /// <summary>
        /// Finds the character on each side of the caret plus the character before each of them, so
        /// that a bracket preceded by '\' is ignored. '\0' stands in where an offset falls outside
        /// the text.
        /// </summary>
        private void CaretOnPositionChanged(object sender, EventArgs e)
        {
            int caretOffset = TbEditor.TextArea.Caret.Offset;
            char leftChar = '\0';
            char rightChar = '\0';
            char char2Left = '\0';
            char char2Right = '\0';
            if (caretOffset < TbEditor.Document.TextLength)
            {
                rightChar = TbEditor.Document.GetCharAt(caretOffset);
                // The character just before rightChar, which is the same character as leftChar.
                if (caretOffset - 1 > -1)
                    char2Right = TbEditor.Document.GetCharAt(caretOffset - 1);
            }

            if (caretOffset > 0)
            {
                leftChar = TbEditor.Document.GetCharAt(caretOffset - 1);
                if (caretOffset - 2 > -1)
                    char2Left = TbEditor.Document.GetCharAt(caretOffset - 2);
            }

            // Clears the previous bracket markings on every caret move so they do not accumulate.
            foreach (var transformer in TbEditor.TextArea.TextView.LineTransformers.OfType<MarkSameBracket>().ToList())
            {
                TbEditor.TextArea.TextView.LineTransformers.Remove(transformer);
            }

            // The bracket left of the caret takes precedence over the one to its right. In "f(a)"
            // with the caret at 2, leftChar is '(' at offset 1, and MarkSameBracket pairs it with
            // ')' at offset 3. The whole document text is passed because the partner may be on
            // another line.
            if (leftChar is '(' or ')' && char2Left != '\\')
            {
                TbEditor.TextArea.TextView.LineTransformers.Add(new MarkSameBracket(
                    caretOffset - 1,
                    leftChar,
                    TbEditor.Document.GetText(0, TbEditor.Document.TextLength)));
            }
            else if (rightChar is '(' or ')' && char2Right != '\\')
            {
                TbEditor.TextArea.TextView.LineTransformers.Add(new MarkSameBracket(
                    caretOffset,
                    rightChar,
                    TbEditor.Document.GetText(0, TbEditor.Document.TextLength)));
            }
        }

        private class MarkSameWord : DocumentColorizingTransformer
        {
            private readonly string _selectedText;
            private readonly bool _isDarkTheme;

            public MarkSameWord(string selectedText, bool isDarkTheme)
            {
                _isDarkTheme = isDarkTheme;
                _selectedText = selectedText;
            }

            protected override void ColorizeLine(DocumentLine line)
            {
                // Guards against an empty search string, which IndexOf would match at every
                // position.
                if (string.IsNullOrEmpty(_selectedText))
                    return;

                int lineStartOffset = line.Offset;
                // Searches one line at a time, so a selection that spans a line break never
                // matches.
                var text = CurrentContext.Document.GetText(line);
                int index = 0;
                int found;
                while ((found = text.IndexOf(_selectedText, index, StringComparison.Ordinal)) >= 0)
                {
                    ChangeLinePart(
                        lineStartOffset + found,
                        lineStartOffset + found + _selectedText.Length,
                        element =>
                        {
                            element.TextRunProperties.SetBackgroundBrush(_isDarkTheme ? System.Windows.Media.Brushes.Violet : System.Windows.Media.Brushes.SkyBlue);
                            element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.White);
                        });
                    // Advances by one rather than by the match length, so overlapping matches are
                    // also colored; "aa" in "aaa" is marked at 0 and 1.
                    index = found + 1;
                }
            }
        }

        private class MarkSameBracket : DocumentColorizingTransformer
        {
            private readonly int _offset;
            /// <summary>
            /// -1 means no partner was found. Only one of these two is set, depending on which
            /// bracket the caret is at.
            /// </summary>
            private readonly int _indexOfClosing = -1;
            private readonly int _indexOfOpening = -1;

            public MarkSameBracket(int offset, char bracket, string allText)
            {
                _offset = offset;
                // открывающая
                if (bracket == '(')
                {
                    // т.к. текущая - открывающая, то находим закрывающую, но с учетом возможной внутренней скобки
                    int internalCount = 0;
                    // Scans forward while counting unescaped nested '(' so the partner is the
                    // matching ')'. In "(a(b)c)" from 0: the '(' at 2 raises the count to 1, the
                    // ')' at 4 lowers it to 0, and the ')' at 6 is taken.
                    for (int i = _offset + 1; i < allText.Length; i++)
                    {
                        if (allText[i] == '(' && !IsEscaped(allText, i))
                            internalCount++;
                        if (allText[i] == ')' && !IsEscaped(allText, i))
                        {
                            if (internalCount == 0)
                            {
                                _indexOfClosing = i;
                                break;
                            }
                            else
                                internalCount--;
                        }
                    }
                }

                // закрывающая
                if (bracket == ')')
                {
                    // т.к. текущая - закрывающая, то находим открывающую, но с учетом возможной внутренней скобки
                    int internalCount = 0;
                    // Scans backward, mirroring the forward scan: nested unescaped ')' are
                    // counted, and the first '(' at depth zero is the partner.
                    for (int i = _offset - 1; i >= 0; i--)
                    {
                        if (allText[i] == ')' && !IsEscaped(allText, i))
                            internalCount++;
                        if (allText[i] == '(' && !IsEscaped(allText, i))
                        {
                            if (internalCount == 0)
                            {
                                _indexOfOpening = i;
                                break;
                            }
                            else
                                internalCount--;
                        }
                    }
                }
            }

            private bool IsEscaped(string text, int position)
            {
                // Only the single preceding character is checked, and a character at position 0 is
                // never escaped.
                if (position - 1 > -1)
                    return text[position - 1] == '\\';
                return false;
            }

            protected override void ColorizeLine(DocumentLine line)
            {
                void BracketMarkAction(VisualLineElement element)
                {
                    element.TextRunProperties.SetBackgroundBrush(System.Windows.Media.Brushes.LightGray);
                    element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.Red);
                }

                // открывающие
                if (_indexOfOpening != -1 && line.Offset <= _indexOfOpening && line.EndOffset >= _indexOfOpening)
                {
                    ChangeLinePart(_indexOfOpening, _indexOfOpening + 1, BracketMarkAction);
                }

                // закрывающие
                if (_indexOfClosing != -1 && line.Offset <= _indexOfClosing && line.EndOffset >= _indexOfClosing)
                {
                    ChangeLinePart(_indexOfClosing, _indexOfClosing + 1, BracketMarkAction);
                }

                // текущая - подсветить
                if ((_indexOfClosing != -1 || _indexOfOpening != -1) && line.Offset <= _offset &&
                    line.EndOffset >= _offset)
                {
                    ChangeLinePart(_offset, _offset + 1, BracketMarkAction);
                }
            }
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Copy and cut need a selection, and paste needs text on the clipboard.
            MiCopy.IsEnabled = MiCut.IsEnabled = !string.IsNullOrEmpty(TbEditor.SelectedText);
            MiPaste.IsEnabled = Clipboard.ContainsText();
        }

        private void MiCopy_OnClick(object sender, RoutedEventArgs e)
        {
            ClipboardUtils.CopyToClipboard(TbEditor.SelectedText);
        }

        private void MiPaste_OnClick(object sender, RoutedEventArgs e)
        {
            // Pasted text replaces the selection or goes in at the caret, with no bracket
            // wrapping.
            InsertOrReplaceText(ClipboardUtils.GetFromClipboard());
        }

        private void MiCut_OnClick(object sender, RoutedEventArgs e)
        {
            ClipboardUtils.CopyToClipboard(TbEditor.SelectedText);
            // With the selection already copied, replacing it with an empty string removes it.
            InsertOrReplaceText(string.Empty);
        }
    }
}
