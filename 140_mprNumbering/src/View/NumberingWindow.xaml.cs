/*
 * Main numbering window; the constructor sets its title to the plugin's localized name.
 */
using System.Windows.Threading;

namespace mprNumbering.View
{
    using System;
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <inheritdoc cref="ModPlusWindow" />
    public partial class NumberingWindow : ModPlusWindow
    {
        public NumberingWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Resets the window height and allows resizing in the vertical direction
        /// </summary>
        public void FitHeightToContent()
        {
            // Height first snaps to the content. Once the dispatcher is idle after that layout,
            // sizing goes back to manual so the user can resize vertically again.
            SizeToContent = SizeToContent.Height;
            
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                SizeToContent = SizeToContent.Manual;
            }));
        }
    }
}
