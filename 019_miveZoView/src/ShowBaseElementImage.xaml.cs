/*
 * Defines a ModPlusStyle window whose content comes only from its XAML markup.
 */
using ModPlusStyle.Controls;

// ReSharper disable once CheckNamespace
namespace miveZo.View;

public partial class ShowBaseElementImage : ModPlusWindow
{
    public ShowBaseElementImage()
    {
        InitializeComponent();
    }
}
