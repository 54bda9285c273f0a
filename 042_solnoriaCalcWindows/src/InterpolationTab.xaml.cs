/*
 * Restricts the interpolation tab's text boxes to number-like input. The text-input handler
 * appends the typed text to the box's current text and rejects it unless DoubleCharChecker accepts
 * the result, while the key-down handler separately blocks the space key.
 */
namespace solnoriaCalc.Windows;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Utils;
using Exception = System.Exception;

/// <summary>
/// Interaction logic for InterpolationTab.xaml
/// </summary>
public partial class InterpolationTab
{
    public InterpolationTab()
    {
        this.InitializeComponent();
        this.Resources.SetModPlusResources();
    }

    private void Tb_OnlyNums_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Чтобы не пропускать ввод букв в textbox
        SafeExecute.Execute(() =>
        {
            // The candidate is the current text with the new input appended, e.g. "1.2" plus "5"
            // gives "1.25".
            var s = ((TextBox)sender).Text + e.Text;

            // e.Handled - true - не пропускать ввод
            e.Handled = !DoubleCharChecker(str: s, checkMinus: true, checkDot: true);
        });
    }

    private void TboxesInterpol_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Запрет ввода пробелов
        SafeExecute.Execute(() => e.Handled = e.Key == Key.Space);
    }

    private static bool DoubleCharChecker(string str, bool checkMinus = false, bool checkDot = false, double? max = null)
    {
        try
        {
            var result = false;
            // A second dot or a second minus anywhere rejects at once, so "1.2." fails before the
            // last-character checks.
            if (str.Count(c => c.Equals('.')) > 1)
                return false;
            if (str.Count(c => c.Equals('-')) > 1)
                return false;

            // Only the last character decides acceptance. On an empty string Last throws, and the
            // catch returns false.
            var lastChar = str.Last();
            if (checkMinus)
            {
                if (lastChar.Equals('-'))
                {
                    // A minus is accepted only as the first character: "-" passes, while "5-"
                    // fails because IndexOf finds it at position 1.
                    result = str.IndexOf(lastChar) == 0;
                }
            }

            if (checkDot)
            {
                if (lastChar.Equals('.'))
                {
                    result = true;
                }
            }

            if (char.IsNumber(lastChar))
            {
                result = true;
            }

            // The max bound is applied only when the text parses, so a lone "-" stays accepted.
            if (max.HasValue && result)
            {
                if (double.TryParse(str, out var d))
                {
                    if (Math.Abs(d) > max.Value)
                        result = false;
                }
            }

            return result;
        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
            return false;
        }
    }
}
