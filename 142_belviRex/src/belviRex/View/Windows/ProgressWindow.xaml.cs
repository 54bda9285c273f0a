/*
 * Progress dialog with two progress bars and two text lines, each set through its own method, plus
 * a cancel button. A click only raises CancelRequested, and the subscriber does the cancelling.
 * The subscriber can call ShowCancelling, which disables the button and changes its caption, so no
 * further requests come from it.
 */
using System;
using System.Windows.Controls;
using ModPlusAPI;

namespace belviRex.View.Windows;

public partial class ProgressWindow : ModPlusStyle.Controls.ModPlusWindow
{
    public ProgressWindow()
    {
        InitializeComponent();
        CancelButton.Content = Language.GetCommonItem("cancel") + " (Esc)";
    }

    public event EventHandler CancelRequested;

    public void SetPrimaryProgressMaximum(double value) => PrimaryProgress.Maximum = value;

    public void SetPrimaryProgressValue(double value) => PrimaryProgress.Value = value;

    public void SetPrimaryText(string value) => PrimaryText.Text = value;

    public void SetSecondaryProgressMaximum(double value) => SecondaryProgress.Maximum = value;

    public void SetSecondaryProgressValue(double value) => SecondaryProgress.Value = value;

    public void SetSecondaryText(string value) => SecondaryText.Text = value;

    public void ShowCancelling()
    {
        CancelButton.IsEnabled = false;
        CancelButton.Content = Language.GetItem("msg139");
    }

    private void CancelButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        CancelRequested?.Invoke(this, EventArgs.Empty);
    }
}
