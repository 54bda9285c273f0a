/*
 * Development window that binds a palette control to its own PaletteContext and lets a combo box
 * listing every PaletteState value drive the context's State. The selection syncs both ways:
 * context changes update the combo box, and user choices write back to the context. Closing the
 * window stops the context's auto reload, and the reload button calls Reload directly.
 */
namespace belviRex.View.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Enums;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно выбора состояния палитры для проверки (временное, для разработки).
    /// </summary>
    public partial class PaletteTestWindow : ModPlusWindow
    {
        private readonly PaletteContext _context;
        private bool _isSyncingState;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="PaletteTestWindow"/>.
        /// </summary>
        public PaletteTestWindow()
        {
            InitializeComponent();

            _context = new PaletteContext();
            Palette.DataContext = _context;
            CbState.ItemsSource = Enum.GetValues(typeof(PaletteState));
            SyncStateSelection();

            _context.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(PaletteContext.State))
                    SyncStateSelection();
            };

            Closed += (_, _) => _context.StopAutoReload();
        }

        private void SyncStateSelection()
        {
            // Setting SelectedItem raises SelectionChanged right away. This flag makes that
            // handler skip writing State back, and the finally block clears the flag even if the
            // assignment throws.
            _isSyncingState = true;
            try
            {
                CbState.SelectedItem = _context.State;
            }
            finally
            {
                _isSyncingState = false;
            }
        }

        private void CbState_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSyncingState)
                return;

            if (CbState.SelectedItem is PaletteState state)
                _context.State = state;
        }

        private void BtReload_OnClick(object sender, RoutedEventArgs e) => _context.Reload();
    }
}
