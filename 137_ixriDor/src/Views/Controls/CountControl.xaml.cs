using System.Windows.Controls;
using ixriDor.Enums;
using ixriDor.Views.Contracts;

namespace ixriDor.Views.Controls;

/// <summary>
/// Настройки разрезания на заданное количество частей
/// </summary>
public partial class CountControl : UserControl, ISplitMethodControl
{
    public CountControl()
    {
        InitializeComponent();
    }

    public SplitMethod SplitMethod => SplitMethod.Count;
}
