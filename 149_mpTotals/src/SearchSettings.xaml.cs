/*
 * Checks the search options when OK is clicked and closes the dialog with a positive result only
 * if they pass. Each failing check shows a localized message and returns, which leaves the dialog
 * open for correction. Cancel closes it with a false result.
 */
using System.Linq;
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using mpTotals.Contexts;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mpTotals
{
    /// <inheritdoc cref="ModPlusWindow"/>
    public partial class SearchSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchSettings"/> class.
        /// </summary>
        public SearchSettings()
        {
            InitializeComponent();
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            // The DataContext must be a CollectSettings, because any other type makes this cast
            // throw.
            var settings = (CollectSettings)DataContext;

            // At least one of sheets, specifications or referenced documents has to be collected.
            if (!settings.CollectSheets && !settings.CollectSpecifications && !settings.CollectRefDoc)
            {
                MessageBox.Show(Language.GetItem("h55"));
                return;
            }

            // When SearchInVariant is 0, the search needs a format source: mp formats, or format
            // blocks with at least one selected. Choosing format blocks with none ticked fails
            // with the same message.
            if (settings.SearchInVariant == 0)
            {
                if (!settings.UseMpFormats && !settings.UseBlocksAsFormats)
                {
                    MessageBox.Show(Language.GetItem("h56"));
                    return;
                }

                if (settings.UseBlocksAsFormats && !settings.FormatBlocks.Any(b => b.Selected))
                {
                    MessageBox.Show(Language.GetItem("h56"));
                    return;
                }
            }
            else
            {
                // In the other case the search needs selected layouts for the current drawing, or
                // selected opened documents when the current drawing isn't used.
                if (settings.SearchInCurrentDrawing && !settings.Layouts.Any(l => l.Selected))
                {
                    MessageBox.Show(Language.GetItem("h57"));
                    return;
                }

                if (!settings.SearchInCurrentDrawing && !settings.OpenedDocs.Any(d => d.Selected))
                {
                    MessageBox.Show(Language.GetItem("h61"));
                    return;
                }
            }

            DialogResult = true;
        }
    }
}
