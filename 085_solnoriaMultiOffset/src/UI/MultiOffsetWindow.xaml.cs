/*
 * Code-behind for the modal distance window. Each value set on DistancesText is forwarded to the
 * controller, which reparses it and refreshes the preview. Input is limited to the characters in
 * AllowedChars, both for typed text and for paste. The Apply button writes the offsets and closes
 * the window.
 */
namespace solnoriaMultiOffset.UI;

using System;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusStyle.Controls;

/// <summary>
/// Логика взаимодействия для MultiOffsetWindow.xaml.
/// </summary>
public partial class MultiOffsetWindow
{
    /// <summary>
    /// Digits, the absolute prefix, both signs, the separators and both decimal marks; the parser
    /// turns commas into points.
    /// </summary>
    private const string AllowedChars = "0123456789=-+ \t;,.";
    private readonly MultiOffsetController _controller;
    private string _distancesText;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="MultiOffsetWindow"/>.
    /// </summary>
    /// <param name="controller">Контроллер команды solnoriaMultiOffset.</param>
    public MultiOffsetWindow(MultiOffsetController controller)
    {
        _controller = controller;
        _distancesText = string.Empty;

        InitializeComponent();

        Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
    }

    /// <summary>
    /// Получает или задает значение смещения, введенное пользователем.
    /// </summary>
    public string DistancesText
    {
        get => _distancesText;
        set
        {
            _distancesText = value;
            _controller.Distances = value;
        }
    }

    private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e) =>
        SafeExecute.Execute(() =>
        {
            _controller.ApplyOffsets();
            Close();
        });

    private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e) =>
        SafeExecute.Execute(() =>
        {
            var clipboardText = System.Windows.Clipboard.GetText();
            // Paste is refused if any clipboard character is outside AllowedChars; an empty
            // clipboard passes, because All returns true when there are no characters.
            e.CanExecute = clipboardText.All(c => AllowedChars.Contains(c));
        });

    private void OnlyAllowedChars(object sender, TextCompositionEventArgs e) =>
        SafeExecute.Execute(() => e.Handled = !AllowedChars.Contains(e.Text));

    private void MultiOffsetWindow_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        InputOffsetsTextBox.Focus();
    }
}
