/*
 * Attached properties that resize the visible columns of a DataGrid to fit their content. Setting
 * IsEnabled to true hooks the grid's Loaded event and its item collection changes, and each of
 * them calls Fit. The collection case is queued at Background dispatcher priority, so it runs
 * after higher-priority work such as layout. Fit sets every visible column to Auto, forces a
 * layout pass, then fixes each width in pixels or, for a column with a positive FillWeight, turns
 * it into a star share of the leftover space.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace mprApartmentViews.Helpers;

/// <summary>
/// Simple autofit helper for DataGrid columns
/// </summary>
public static class DataGridColumnsAutoFit
{
    /// <summary>
    /// Enable or disable simple column autofit
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled",
        typeof(bool),
        typeof(DataGridColumnsAutoFit),
        new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// Optional weight used to split extra space between fill columns
    /// </summary>
    public static readonly DependencyProperty FillWeightProperty = DependencyProperty.RegisterAttached(
        "FillWeight",
        typeof(double),
        typeof(DataGridColumnsAutoFit),
        new PropertyMetadata(0d));

    public static void SetIsEnabled(DataGrid dataGrid, bool value) => dataGrid.SetValue(IsEnabledProperty, value);

    public static bool GetIsEnabled(DataGrid dataGrid) => (bool)dataGrid.GetValue(IsEnabledProperty);

    public static void SetFillWeight(DataGridColumn column, double value) => column.SetValue(FillWeightProperty, value);

    public static double GetFillWeight(DataGridColumn column) => (double)column.GetValue(FillWeightProperty);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a change to true attaches handlers; a false value or a target that is not a
        // DataGrid does nothing.
        if (d is not DataGrid dataGrid || e.NewValue is not true)
            return;

        dataGrid.Loaded += (_, _) => Fit(dataGrid);
        ((INotifyCollectionChanged)dataGrid.Items).CollectionChanged += (_, _) => dataGrid.Dispatcher.BeginInvoke(new Action(() => Fit(dataGrid)), DispatcherPriority.Background);
    }

    private static void Fit(DataGrid dataGrid)
    {
        var visibleColumns = dataGrid.Columns.Where(c => c.Visibility == Visibility.Visible).ToList();
        foreach (var column in visibleColumns)
        {
            column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
        }

        // The layout pass is needed so ActualWidth holds the measured Auto widths before the loop
        // below reads them.
        dataGrid.UpdateLayout();

        foreach (var column in visibleColumns)
        {
            var fillWeight = GetFillWeight(column);
            // Example: weights 1 and 2 on two columns give them one third and two thirds of the
            // remaining width, while weight 0 keeps the measured pixel width.
            column.Width = fillWeight > 0
                ? new DataGridLength(fillWeight, DataGridLengthUnitType.Star)
                : new DataGridLength(column.ActualWidth);
        }
    }
}
