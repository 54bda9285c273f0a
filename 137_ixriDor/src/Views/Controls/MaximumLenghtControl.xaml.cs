using System.Windows.Controls;
using ixriDor.Enums;
using ixriDor.Views.Contracts;

namespace ixriDor.Views.Controls;

/// <summary>
/// Настройки разрезания на части не длиннее заданной длины
/// </summary>
public partial class MaximumLenghtControl : UserControl, ISplitMethodControl
{
    public MaximumLenghtControl()
    {
        InitializeComponent();
    }

    public SplitMethod SplitMethod => SplitMethod.MaximumLenght;
}
