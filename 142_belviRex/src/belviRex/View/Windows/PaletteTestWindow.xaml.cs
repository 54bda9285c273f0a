/*
 * Test window for the palette. It owns a PaletteContext, binds it to the Palette control and keeps
 * the state combo box in step with the context's State in both directions. A guard flag stops a
 * combo box change caused by a context update from writing the same state back. Closing the window
 * stops the context's auto reload.
 */
using System;
using System.Windows;
using belviRex.Enums;
using ModPlusStyle.Controls;

namespace belviRex.View.Windows;

public partial class PaletteTestWindow
{
    private readonly PaletteContext _context;
    private bool _isSyncingState;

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
        // The flag is reset in finally, so an exception in the setter cannot leave later user
        // selections ignored.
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

    private void CbState_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_isSyncingState)
            return;

        if (CbState.SelectedItem is PaletteState state)
            _context.State = state;
    }

    private void BtReload_OnClick(object sender, RoutedEventArgs e) => _context.Reload();
}
