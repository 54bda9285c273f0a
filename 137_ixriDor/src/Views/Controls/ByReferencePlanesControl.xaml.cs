using System.Windows.Controls;
using ixriDor.Enums;
using ixriDor.Views.Contracts;

namespace ixriDor.Views.Controls;

/// <summary>
/// Настройки разрезания по опорным плоскостям: выбор плоскостей в модели
/// </summary>
public partial class ByReferencePlanesControl : UserControl, ISplitMethodControl
{
    public ByReferencePlanesControl()
    {
        InitializeComponent();
    }

    public SplitMethod SplitMethod => SplitMethod.ByReferencePlanes;
}
