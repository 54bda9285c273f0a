/*
 * Code-behind for the sheet window. After the XAML loads, it sets the localized plugin title and
 * registers an implicit data template built in code. Any SheetNumberPart shown in the window is
 * then drawn as one horizontal row of controls. Each control is bound to one property of the part,
 * and the row follows the order in which the helper appends them.
 */
namespace calsaNex
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using calsaNex.Model;
    using ModPlusAPI;

    /// <summary>
    /// Главное окно: листы по группам и перенумерация
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // A DataTemplateKey for the type makes the template implicit, so content of type
            // SheetNumberPart picks it up without a template being named.
            Resources.Add(new DataTemplateKey(typeof(SheetNumberPart)), SheetNumberPartTemplate());
        }

        /// <summary>
        /// Часть номера: используется, префикс, число, длина, суффикс, рост или убывание числа и его верхний предел
        /// </summary>
        private static DataTemplate SheetNumberPartTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            // Local helper that creates one control bound to the given path, with a 2-unit margin,
            // the given width and the property name as its tooltip. Each call appends the control
            // to the end of the row.
            void Add(System.Type type, DependencyProperty property, string path, double width = double.NaN)
            {
                var element = new FrameworkElementFactory(type);
                // PropertyChanged sends text box edits to the source on every keystroke instead of
                // when focus is lost.
                element.SetBinding(property, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                element.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
                // The default NaN width leaves the control auto-sized; only the text boxes pass
                // fixed widths.
                element.SetValue(FrameworkElement.WidthProperty, width);
                element.SetValue(FrameworkElement.ToolTipProperty, path);
                panel.AppendChild(element);
            }

            // The order of these calls is the left-to-right order of the controls on screen.
            Add(typeof(CheckBox), ToggleButtonIsChecked, nameof(SheetNumberPart.Used));
            // A TextBlock binding is one-way by default, so the display name is shown but cannot
            // be edited here.
            Add(typeof(TextBlock), TextBlock.TextProperty, nameof(SheetNumberPart.DisplayName));
            Add(typeof(TextBox), TextBox.TextProperty, nameof(SheetNumberPart.Prefix), 40);
            Add(typeof(TextBox), TextBox.TextProperty, nameof(SheetNumberPart.Number), 40);
            Add(typeof(TextBox), TextBox.TextProperty, nameof(SheetNumberPart.NumberLength), 25);
            Add(typeof(TextBox), TextBox.TextProperty, nameof(SheetNumberPart.Suffix), 40);
            Add(typeof(CheckBox), ToggleButtonIsChecked, nameof(SheetNumberPart.IncrementNumber));
            Add(typeof(CheckBox), ToggleButtonIsChecked, nameof(SheetNumberPart.DecrementNumber));
            Add(typeof(TextBox), TextBox.TextProperty, nameof(SheetNumberPart.DecrementTopLimit), 30);
            return new DataTemplate(typeof(SheetNumberPart)) { VisualTree = panel };
        }

        /// <summary>
        /// Shortcut for the IsChecked property that CheckBox inherits from ToggleButton, which
        /// keeps the Add calls short.
        /// </summary>
        private static DependencyProperty ToggleButtonIsChecked => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
    }
}
