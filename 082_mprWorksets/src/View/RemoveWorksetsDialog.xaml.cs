namespace mprWorksets.View
{
    /// <summary>
    /// Диалог удаления рабочих наборов
    /// </summary>
    public partial class RemoveWorksetsDialog
    {
        public RemoveWorksetsDialog()
        {
            InitializeComponent();
        }
    }
}
