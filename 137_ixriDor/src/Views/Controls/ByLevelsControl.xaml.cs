using System.Windows.Controls;
using ixriDor.Enums;
using ixriDor.Views.Contracts;

namespace ixriDor.Views.Controls;

/// <summary>
/// Настройки разрезания по уровням: смещение и уровни
/// </summary>
public partial class ByLevelsControl : UserControl, ISplitMethodControl
{
    public ByLevelsControl()
    {
        InitializeComponent();
    }

    public SplitMethod SplitMethod => SplitMethod.ByLevels;
}
