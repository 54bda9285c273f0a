// Stand-in of ModPlusStyle: a dialog whose content the caller gives.
namespace ModPlusStyle.Controls.Dialogs
{
    /// <summary>
    /// Диалог с произвольным содержимым
    /// </summary>
    public class CustomDialog : BaseMetroDialog
    {
    }
}
