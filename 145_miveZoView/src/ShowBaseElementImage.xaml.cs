/*
 * Code-behind for a styled window whose constructor only loads its XAML-defined layout.
 */
using Autodesk.AutoCAD.Windows;

namespace miveZo.View;

public partial class ShowBaseElementImage : ModPlusStyle.Controls.ModPlusWindow
{
    public ShowBaseElementImage()
    {
        InitializeComponent();
    }
}
