namespace belviRex.View.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Поле редактирования формулы: текст формулы в редакторе, поля формулы, вставка текста
    /// </summary>
    public partial class FormulaControl
    {
        /// <summary>
        /// Текст формулы
        /// </summary>
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
            nameof(Formula), typeof(string), typeof(FormulaControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFormulaChanged));

        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();
        private bool _updatingText;

        /// <summary>
        /// Поле редактирования формулы
        /// </summary>
        public FormulaControl()
        {
            InitializeComponent();
            TbEditor.TextChanged += (_, _) =>
            {
                if (!_updatingText)
                    SetCurrentValue(FormulaProperty, TbEditor.Text);
                TextChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Текст изменился
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// Запрошено создание поля из выделенного текста
        /// </summary>
        public event EventHandler<string> CreateFieldClicked;

        /// <summary>
        /// Текст формулы
        /// </summary>
        public string Formula
        {
            get => (string)GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }

        /// <summary>
        /// Перенос строк
        /// </summary>
        public bool WrapText
        {
            get => TbEditor.WordWrap;
            set => TbEditor.WordWrap = value;
        }

        /// <summary>
        /// Поля формулы (ключ - значение)
        /// </summary>
        public IReadOnlyDictionary<string, string> Fields => _fields;

        /// <summary>
        /// Добавляет поле формулы
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение</param>
        public void AddField(string key, string value) => _fields[key] = value;

        /// <summary>
        /// Удаляет поле формулы
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение (поле снимается, если его значение то же или не задано)</param>
        public void RemoveField(string key, string value)
        {
            if (key != null && _fields.TryGetValue(key, out var current) && (current == null || current == value))
                _fields.Remove(key);
        }

        /// <summary>
        /// Удаляет все поля формулы
        /// </summary>
        public void RemoveAllFieldRules() => _fields.Clear();

        /// <summary>
        /// Заменяет выделенный текст или вставляет текст в позицию курсора
        /// </summary>
        /// <param name="text">Текст</param>
        public void InsertOrReplaceText(string text)
        {
            TbEditor.SelectedText = text;
            TbEditor.Select(TbEditor.SelectionStart + text.Length, 0);
            TbEditor.Focus();
        }

        /// <summary>
        /// Ставит курсор в конец текста
        /// </summary>
        public void MoveCaretToEnd() => TbEditor.CaretOffset = TbEditor.Text.Length;

        /// <summary>
        /// Создать поле из выделенного текста
        /// </summary>
        private void OnCreateFieldClicked(object sender, RoutedEventArgs e) => CreateFieldClicked?.Invoke(this, TbEditor.SelectedText);

        private static void OnFormulaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FormulaControl)d;
            var text = (string)e.NewValue ?? string.Empty;
            if (control.TbEditor.Text == text)
                return;
            control._updatingText = true;
            control.TbEditor.Text = text;
            control._updatingText = false;
        }
    }
}
