// Stand-in of ModPlusStyle: a dialog whose content the caller gives.
namespace ModPlusStyle.Controls.Dialogs
{
    /// <summary>
    /// Диалог с произвольным содержимым
    /// </summary>
    public class CustomDialog : BaseMetroDialog
    {
        public CustomDialog()
        {
        }

        /// <param name="owningWindow">Окно, в котором показывается диалог</param>
        public CustomDialog(ModPlusWindow owningWindow)
            : base(owningWindow)
        {
        }
    }
}
