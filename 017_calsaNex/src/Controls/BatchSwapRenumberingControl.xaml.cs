namespace calsaNex.Controls
{
    /// <summary>
    /// Перенумерация группы обменом
    /// </summary>
    public partial class BatchSwapRenumberingControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchSwapRenumberingControl"/> class.
        /// </summary>
        public BatchSwapRenumberingControl()
        {
            InitializeComponent();
        }
    }
}
