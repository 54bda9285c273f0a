using System.Windows;
using ModPlusStyle.Controls;

namespace fenlaLor.View.ExcelToSchedule
{
    /// <summary>Interaction logic for ExcelToScheduleWindow.xaml</summary>
    public partial class ExcelToScheduleWindow
    {
        /// <summary>Initializes a new instance of the <see cref="ExcelToScheduleWindow"/> class.</summary>
        public ExcelToScheduleWindow()
        {
            InitializeComponent();
            // The index 1 selects the local name of the first sub-command, the schedule import,
            // not the main plugin.
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1);
        }
    }
}
