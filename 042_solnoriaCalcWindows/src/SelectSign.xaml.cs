/*
 * Lets the user pick a sign: clicking a button stores that button's Tag text in Sign and sets
 * DialogResult to true.
 */
namespace solnoriaCalc.Windows;

using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using Utils;

/// <summary>
/// Interaction logic for SelectSign.xaml
/// </summary>
public partial class SelectSign
{
    public string Sign;
    public SelectSign()
    {
        this.InitializeComponent();
        this.Resources.SetModPlusResources();
    }

    private void Bt_Click(object sender, RoutedEventArgs e) => SafeExecute.Execute(() =>
    {
        this.Sign = ((Button)sender).Tag.ToString();
        this.DialogResult = true;
    });
}
