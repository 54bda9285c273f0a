/*
 * Formula playground window: it sets a localized title, hides space markers and shows line numbers
 * in the embedded editor, and passes the current formula text to ShowTextWithNotepad on request.
 */
using belviRex.Formula;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusStyle.Controls;
using Autodesk.Revit.UI;

namespace belviRex.View.Windows;

/// <summary>
/// Interaction logic for PlayFormulaWindow.xaml
/// </summary>
public partial class PlayFormulaWindow
{
    /// <summary>
    /// Creates <see cref="PlayFormulaWindow" />
    /// </summary>
    public PlayFormulaWindow()
    {
        InitializeComponent();
        Title = Language.GetItem("t113");
        FormulaControl.TbEditor.Options.ShowSpaces = false;
        FormulaControl.TbEditor.ShowLineNumbers = true;
    }

    private void BtOpenInNotepad_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        String.ShowTextWithNotepad(FormulaControl.Formula);
    }
}
