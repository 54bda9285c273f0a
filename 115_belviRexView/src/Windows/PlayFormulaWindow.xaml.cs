/*
 * Window for trying out formulas in an editor that shows line numbers and hides space markers. A
 * button passes the current formula text to String.ShowTextWithNotepad.
 */
namespace belviRex.View.Windows
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for PlayFormulaWindow.xaml
    /// </summary>
    public partial class PlayFormulaWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр <see cref="PlayFormulaWindow"/>.
        /// </summary>
        public PlayFormulaWindow()
        {
            InitializeComponent();
            Title = Language.GetItem("t113");

            FormulaControl.TbEditor.Options.ShowSpaces = false;
            FormulaControl.TbEditor.ShowLineNumbers = true;
        }

        private void BtOpenInNotepad_OnClick(object sender, RoutedEventArgs e)
        {
            // Formula is read at click time, so the latest edits are what gets shown.
            String.ShowTextWithNotepad(FormulaControl.Formula);
        }
    }
}
