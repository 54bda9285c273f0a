/*
 * Wraps an AvalonEdit editor as a formula input that keeps its text in step with the Formula
 * dependency property, offers menus for inserting parameters and functions, highlights matching
 * brackets and repeats of the selected text, and has a clipboard context menu. Typing flows from
 * the editor into Formula and then out through the TextChanged event. A Formula value set from
 * outside replaces the editor document only when it differs, so the round trip does not loop.
 * Assigning a FormulaHighlightingDefinition applies its colouring and fills both insert menus.
 * Caret and selection events swap line transformers so at most one bracket marker and one word
 * marker are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle;
namespace dalnoRex.Views.Controls;
public partial class FormulaControl
{
    /// <summary>
    /// Read once in the constructor; it picks the editor background here and the highlight colour
    /// used by MarkSameWord.
    /// </summary>
    private readonly bool _isDarkTheme;
    public event EventHandler<EventArgs> TextChanged;
    public FormulaControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        _isDarkTheme = ThemeManager.GetTheme(Resources).IsDark;
        // Colours come from the resources just styled above, so the editor follows the light or
        // dark theme instead of AvalonEdit defaults.
        TbEditor.Foreground = (SolidColorBrush)FindResource("BlackBrush");
        TbEditor.Background = _isDarkTheme
            ? (SolidColorBrush)FindResource("WindowBackgroundColorBrush")
            : (SolidColorBrush)FindResource("CardBackground");
        TbEditor.BorderBrush = (SolidColorBrush)FindResource("BoxesBorderBrush");
        SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
        TbEditor.Options.EnableTextDragDrop = false;
        TbEditor.Options.EnableRectangularSelection = false;
        TbEditor.Options.EnableEmailHyperlinks = false;
        TbEditor.Options.EnableHyperlinks = false;
        TbEditor.Options.IndentationSize = 2;
        TbEditor.Options.ShowSpaces = false;
        // Every edit is copied into Formula before the control's own TextChanged is raised, so
        // listeners already see the updated Formula. The callback that this assignment triggers
        // finds equal text and does nothing.
        TbEditor.TextChanged += (_, e) =>
        {
            Formula = TbEditor.Text;
            TextChanged?.Invoke(this, e);
        };
        // Hooks the caret and selection events that drive bracket and word highlighting.
        SubscribeEditableEvents();
    }
    /// <summary>Строка формулы</summary>
    public static readonly DependencyProperty FormulaProperty =
        DependencyProperty.Register(
            nameof(Formula), typeof(string),
            typeof(FormulaControl),
            new PropertyMetadata(null, FormulaChangedCallback));
    /// <summary>Строка формулы</summary>
    public string Formula
    {
        get => (string)GetValue(FormulaProperty);
        set => SetValue(FormulaProperty, value);
    }
    /// <summary>Определение подсветки синтаксиса</summary>
    public static readonly DependencyProperty HighlightingDefinitionProperty =
        DependencyProperty.Register(
            nameof(HighlightingDefinition), typeof(IHighlightingDefinition),
            typeof(FormulaControl),
            new PropertyMetadata(null, HighlightingDefinitionChangedCallback));
    /// <summary>Определение подсветки синтаксиса</summary>
    public IHighlightingDefinition HighlightingDefinition
    {
        get => (IHighlightingDefinition)GetValue(HighlightingDefinitionProperty);
        set => SetValue(HighlightingDefinitionProperty, value);
    }
    /// <summary>Вставляет текст в позицию курсора или заменяет выделенный текст</summary>
    /// <param name="value">Вставляемый текст</param>
    /// <param name="isParameterName">Являетсяи вставляемый текст именем параметра</param>
    public void InsertOrReplaceText(string value, bool isParameterName = false)
    {
        // Parameter names that contain a space or one of - + / \ * are wrapped in brackets, e.g.
        // "Width 1" becomes "[Width 1]"; other names are inserted as they are.
        if(isParameterName)
        {
            var wdes = new List<string> { " ", "-", "+", "/", "\\", "*" };
            if(wdes.Any(c => value.Contains(c)))
                value = "[" + value + "]";
        }
        // With a selection, the value replaces it; otherwise it is inserted at the caret.
        if(!string.IsNullOrEmpty(TbEditor.SelectedText))
            TbEditor.SelectedText = value;
        else
        {
            // The target offset is taken before the text is rebuilt. With the caret at 3 and "abc"
            // inserted, the caret ends at 6, just after the insertion.
            var ci = TbEditor.CaretOffset + value.Length;
            TbEditor.Text = TbEditor.Text.Insert(TbEditor.CaretOffset, value);
            TbEditor.CaretOffset = ci;
        }
        // Returns focus to the editor so typing continues after a menu click.
        TbEditor.Focus();
    }
    private static void HighlightingDefinitionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if(d is not FormulaControl c)
            return;
        // Only a FormulaHighlightingDefinition is used, because the menus need its Parameters and
        // Functions; any other definition, or null, changes nothing.
        if(e.NewValue is not Helpers.FormulaHighlightingDefinition v)
            return;
        // Registered with the global manager under a new GUID name and the ".mpf" extension before
        // it is assigned to the editor.
        ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.RegisterHighlighting(
            Guid.NewGuid().ToString(), new[] { ".mpf" }, v);
        c.TbEditor.SyntaxHighlighting = v;
        // параметры и формулы
        foreach(Models.FormulaEditParameter parameter in v.Parameters)            
        {
            StackPanel sp = new StackPanel(){ Orientation = Orientation.Horizontal };
            // This Name is how ParameterMenuItemOnClick finds the parameter text again, so the two
            // must stay the same.
            sp.Children.Add(new TextBlock(){ Text = parameter.Name, Name = "TbParameterName"});
            sp.Children.Add(new TextBlock(){ Text = parameter.DataTypeLabel, FontSize = 10, Opacity = 0.7, Margin = new Thickness(10,0,0,0) });
            // Tag holds the owning control because the click handlers are static and need it to
            // insert text.
            MenuItem mi = new MenuItem()
            {
                Header = sp,
                Tag = c
            };
            mi.Click += ParameterMenuItemOnClick;
            c.MiInsertParameter.Items.Add(mi);
        }
        // Function names are shown in the order given by the library's OrdinalStringComparer.
        foreach(string f in v.Functions.OrderBy(f => f, new ModPlusAPI.IO.OrdinalStringComparer()))
        {
            MenuItem mi = new MenuItem()
            {
                Header = f,
                Tag = c
            };
            mi.Click += FunctionMenuItemOnClick;
            c.MiInsertFunction.Items.Add(mi);
        }            
    }
    private static void ParameterMenuItemOnClick(object sender, RoutedEventArgs e)
    {
        // Reads the parameter name back from the header panel built in
        // HighlightingDefinitionChangedCallback, and inserts it with bracket wrapping.
        MenuItem mi = (MenuItem)sender;
        StackPanel sp = (StackPanel)mi.Header;
        ((FormulaControl) mi.Tag)
            .InsertOrReplaceText(sp.Children.OfType<TextBlock>().First(t => t.Name == "TbParameterName").Text, true);
    }
    private static void FunctionMenuItemOnClick(object sender, RoutedEventArgs e)
    {
        MenuItem mi = (MenuItem)sender;
        ((FormulaControl) mi.Tag).InsertOrReplaceText($"{mi.Header}(");
    }
    private static void FormulaChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Null becomes an empty string, so the editor never receives a null document text.
        string s = (e.NewValue ?? string.Empty).ToString();
        if(d is not FormulaControl c)
            return;
        // The comparison breaks the editor-to-Formula-to-editor loop, and it keeps the caret from
        // being reset while the user types.
        if(c.TbEditor.Text != s)
        {
            c.TbEditor.Document = new TextDocument(s);
        }
    }
    
    #region Correct editable
    private void SubscribeEditableEvents()
    {
        TbEditor.TextArea.Caret.PositionChanged += CaretOnPositionChanged;
        TbEditor.TextArea.SelectionChanged += TextAreaOnSelectionChanged;
    }

    private void TextAreaOnSelectionChanged(object sender, EventArgs e)
    {
        // Copied with ToList because the loop removes items from the same collection.
        foreach(MarkSameWord item in TbEditor.TextArea.TextView.LineTransformers.OfType<MarkSameWord>().ToList())
        {
            TbEditor.TextArea.TextView.LineTransformers.Remove(item);
        }
        // A new marker is added only for a selection that is not just whitespace, so clearing the
        // selection removes all word highlighting.
        if(!string.IsNullOrWhiteSpace(TbEditor.SelectedText))
        {
            TbEditor.TextArea.TextView.LineTransformers.Add(new MarkSameWord(TbEditor.SelectedText, _isDarkTheme));
        }
    }

    private void CaretOnPositionChanged(object sender, EventArgs e)
    {
        // Looks at the characters on both sides of the caret. tempRight is the character before
        // bracketLeft, and tempLeft the one before bracketRight; each serves as the escape check
        // for its bracket.
        int caretOffset = TbEditor.TextArea.Caret.Offset;
        char bracketLeft = '\0';
        char bracketRight = '\0';
        char tempRight = '\0';
        char tempLeft = '\0';
        if(caretOffset < TbEditor.Document.TextLength)
        {
            bracketRight = TbEditor.Document.GetCharAt(caretOffset);
            if(caretOffset - 1 > -1)
                tempLeft = TbEditor.Document.GetCharAt(caretOffset - 1);
        }
        if(caretOffset > 0)
        {
            bracketLeft = TbEditor.Document.GetCharAt(caretOffset - 1);
            if(caretOffset - 2 > -1)
                tempRight = TbEditor.Document.GetCharAt(caretOffset - 2);
        }
        // Drops the previous bracket marker so that only the pair at the current caret stays
        // highlighted.
        foreach(MarkSameBracket item in TbEditor.TextArea.TextView.LineTransformers.OfType<MarkSameBracket>().ToList())
        {
            TbEditor.TextArea.TextView.LineTransformers.Remove(item);
        }
        // The bracket just left of the caret wins. If it is missing, or escaped with a backslash,
        // the guards fail and default checks the bracket right of the caret. For "f(x)" with the
        // caret at 2, '(' at 1 is matched with ')' at 3.
        switch (bracketLeft)
        {
            case '(' when tempRight != '\\':
            case ')' when tempRight != '\\':
                TbEditor.TextArea.TextView.LineTransformers.Add(
                    new MarkSameBracket(caretOffset - 1, bracketLeft, TbEditor.Document.GetText(0, TbEditor.Document.TextLength)));
                break;
            default:
                if (bracketRight is '(' or ')' && tempLeft != '\\')
                {
                    TbEditor.TextArea.TextView.LineTransformers.Add(
                        new MarkSameBracket(caretOffset, bracketRight, TbEditor.Document.GetText(0, TbEditor.Document.TextLength)));
                }
                break;
        }           
    }
    /// <summary>Подсветка выделенного текста</summary>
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
            // Guard only; the caller never creates a marker with empty text.
            if(string.IsNullOrEmpty(_selectedText))
                return;
            int lineStartoOffset = line.Offset;
            string text = CurrentContext.Document.GetText( line );            
            int start = 0;
            int index;
            // Only one line's text is searched, so a selection that spans a line break never
            // matches. Moving start by one finds overlapping hits, e.g. "aa" in "aaa" matches at 0
            // and 1.
            while((index = text.IndexOf(_selectedText, start, StringComparison.Ordinal)) >= 0)
            {
                // Document offsets are the line start plus the index inside the line text.
                ChangeLinePart(lineStartoOffset + index, lineStartoOffset + index + _selectedText.Length, element =>
                {
                    element.TextRunProperties.SetBackgroundBrush(_isDarkTheme ? Brushes.Violet : Brushes.SkyBlue);
                    element.TextRunProperties.SetForegroundBrush(Brushes.White);
                });
                start = index + 1;
            }
        }
    }
    
    /// <summary>Подсветка пары скобок</summary>
    private class MarkSameBracket : DocumentColorizingTransformer
    {
        private readonly int _offset;
        /// <summary>
        /// Stays -1 when no match is found. The constructor fills at most one of these two fields,
        /// depending on the direction of the bracket.
        /// </summary>
        private readonly int _indexOfClosing = -1;
        private readonly int _indexOfOpening = -1;
        public MarkSameBracket(int offset, char bracket, string allText)
        {
            _offset = offset;
            if(bracket == '(')
            {
                int depth = 0;
                // Scans forward. Each unescaped '(' deepens the nesting, and the first ')' found
                // at depth 0 is the partner. In "(a(b)c)" from offset 0, the inner ')' at 4 lowers
                // the depth and the ')' at 6 matches.
                for(int i = _offset + 1; i < allText.Length; i++)
                {
                    if (allText[i] == '(' && !IsEscaped(allText, i))
                        depth++;
                    if(allText[i] == ')' && !IsEscaped(allText, i))
                    {
                        if(depth == 0)
                        {
                            _indexOfClosing = i;
                            break;
                        }

                        depth--;
                    }
                }
            }
            if(bracket == ')')
            {
                int depth = 0;
                // Mirror of the forward scan: it walks backward, counting unescaped ')' and
                // stopping at the first '(' found at depth 0.
                for(int i = _offset - 1; i >= 0; i--)
                {
                    if (allText[i] == ')' && !IsEscaped(allText, i))
                        depth++;
                    if(allText[i] == '(' && !IsEscaped(allText, i))
                    {
                        if(depth == 0)
                        {
                            _indexOfOpening = i;
                            break;
                        }

                        depth--;
                    }
                }
            }
        }

        private bool IsEscaped(string text, int position)
        {
            // A bracket counts as escaped when the character directly before it is a backslash.
            return position - 1 > -1 && text[position - 1] == '\\';
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            // Each marker is painted only while the line that contains its offset is being
            // colourised. The line's end offset is included in the check.
            if (_indexOfOpening != -1 && line.Offset <= _indexOfOpening
                                     && line.EndOffset >= _indexOfOpening)
            {
               
                ChangeLinePart(_indexOfOpening, _indexOfOpening + 1, element =>
                {
                    element.TextRunProperties.SetBackgroundBrush(Brushes.LightGray);
                    element.TextRunProperties.SetForegroundBrush(Brushes.Red);
                });
            }
            if (_indexOfClosing != -1 && line.Offset <= _indexOfClosing
                                      && line.EndOffset >= _indexOfClosing)
            {
                ChangeLinePart(_indexOfClosing, _indexOfClosing + 1, element =>
                {
                    element.TextRunProperties.SetBackgroundBrush(Brushes.LightGray);
                    element.TextRunProperties.SetForegroundBrush(Brushes.Red);
                });
            }
            // The caret's own bracket is painted only when a partner was found, so an unmatched
            // bracket stays plain.
            if ((_indexOfClosing != -1 || _indexOfOpening != -1) && 
                line.Offset <= _offset && line.EndOffset >= _offset)
            {
                ChangeLinePart(_offset, _offset + 1, element =>
                {
                    element.TextRunProperties.SetBackgroundBrush(Brushes.LightGray);
                    element.TextRunProperties.SetForegroundBrush(Brushes.Red);
                });
            }
        }
    }
    #endregion

    
    #region Context menu
    private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
    {
        // Copy and cut are enabled only with a selection; paste only when the clipboard holds
        // text.
        MiCopy.IsEnabled = MiCut.IsEnabled = !string.IsNullOrEmpty(TbEditor.SelectedText);
        MiPaste.IsEnabled = Clipboard.ContainsText();
    }

    private void MiCopy_OnClick(object sender, RoutedEventArgs e)
    {
        ModPlusAPI.IO.ClipboardUtils.CopyToClipboard(TbEditor.SelectedText);
    }

    private void MiPaste_OnClick(object sender, RoutedEventArgs e)
    {
        // Pasting goes through InsertOrReplaceText, so it replaces any selection and moves the
        // caret past the pasted text.
        InsertOrReplaceText(ModPlusAPI.IO.ClipboardUtils.GetFromClipboard());
    }

    private void MiCut_OnClick(object sender, RoutedEventArgs e)
    {
        ModPlusAPI.IO.ClipboardUtils.CopyToClipboard(TbEditor.SelectedText);
        // Replacing the selection with an empty string deletes it after the copy.
        InsertOrReplaceText(string.Empty);
    }
    #endregion
}
