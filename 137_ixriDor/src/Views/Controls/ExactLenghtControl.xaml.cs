using System.Windows.Controls;
using ixriDor.Enums;
using ixriDor.Views.Contracts;

namespace ixriDor.Views.Controls;

/// <summary>
/// Настройки разрезания на части заданной длины
/// </summary>
public partial class ExactLenghtControl : UserControl, ISplitMethodControl
{
    public ExactLenghtControl()
    {
        InitializeComponent();
    }

    public SplitMethod SplitMethod => SplitMethod.ExactLenght;
}
