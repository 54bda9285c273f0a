namespace solnoriaCalc.Windows;

using Utils;

/// <summary>
/// Interaction logic for InsertToDrawingButtons.xaml
/// </summary>
public partial class InsertToDrawingButtons
{
    /// <summary>
    /// Resources are set after InitializeComponent so the loaded XAML dictionary receives the
    /// shared ModPlus styles.
    /// </summary>
    public InsertToDrawingButtons()
    {
        this.InitializeComponent();
        this.Resources.SetModPlusResources();
    }
}
