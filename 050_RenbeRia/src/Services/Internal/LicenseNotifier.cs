/*
 * Adds a small license-status icon with a pop-up message to the caption bar of the Revit main
 * window, and keeps it updated from any thread. Init finds the DockPanel named
 * "MainWindow_Caption", builds the grid, image and popup once, inserts them and subscribes to
 * theme changes. The other public methods do nothing until Init succeeds. SetWorkplaceStatus picks
 * a light or dark icon for the taken or free state. ShowMessage opens the popup once per status
 * for a limited time. Every UI change goes through Invoke, which routes it to the captured
 * dispatcher, and exceptions are swallowed throughout.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using Xceed.Wpf.AvalonDock.Controls;

namespace RenbeRia.Services.Internal;

internal static class LicenseNotifier
{
    private static bool _initialized;
    private static Image _image;
    private static Grid _notifierGrid;
    private static TextBlock _messageTextBlock;
    private static Border _popupBorder;
    private static Popup _messagePopup;
    /// <summary>
    /// Last status passed to SetWorkplaceStatus; the theme handler reuses it.
    /// </summary>
    private static bool _isTaken;
    private static Dispatcher _currentDispatcher;
    /// <summary>
    /// Set once the popup has been shown for the current status, and cleared when the status
    /// changes, so each status shows its message at most once.
    /// </summary>
    private static bool _messageShowed;
    /// <summary>
    /// Chooses between the light and the dark icon files; the theme handler refreshes it.
    /// </summary>
    private static bool _isLight = true;

    /// <summary>
    /// Создание всех компонентов и инициализация
    /// </summary>
    public static void Init(UIApplication application)
    {
        try
        {
            if (_initialized)
                return;
            _isLight = UIThemeManager.CurrentTheme == UITheme.Light;
            // Returns null if the main window's HwndSource cannot be read; the resulting exception
            // ends in the empty catch below.
            var visual = GetWindowRoot();
            foreach (var panel in visual.FindVisualChildren<DockPanel>())
            {
                if (panel.Name == "MainWindow_Caption")
                {
                    var windowHandle = ComponentManager.ApplicationWindow;
                    // Prefers the dispatcher that owns the main window and falls back to the
                    // calling thread's dispatcher, which may be null; in that case Invoke drops
                    // every action.
                    _currentDispatcher = HwndSource.FromHwnd(windowHandle)?.Dispatcher ??
                                         Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
                    // Stays Hidden until SetVisibility(true). Hidden, unlike Collapsed, still
                    // reserves its layout space.
                    _notifierGrid = new Grid { Name = "ModPlusLicenseServerStatusNotifier", Visibility = Visibility.Hidden };
                    _image = new Image
                    {
                        Width = 16,
                        Height = 16,
                        Stretch = Stretch.None,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(4, 0, 4, 0),
                        IsHitTestVisible = false,
                        IsManipulationEnabled = false,
                    };
                    _messageTextBlock = new TextBlock
                    {
                        Margin = new Thickness(6),
                        Foreground = (SolidColorBrush?)new BrushConverter().ConvertFrom("#4c4c4c"),
                        Text = ModPlusAPI.Language.GetCommonItem("licenseIssued")
                    };
                    var text = new TextBlock
                    {
                        Text = "ModPlus",
                        Margin = new Thickness(6),
                        FontWeight = FontWeights.Bold,
                        Foreground = (SolidColorBrush?)new BrushConverter().ConvertFrom("#4c4c4c")
                    };
                    var sp = new StackPanel
                    {
                        Orientation = System.Windows.Controls.Orientation.Vertical
                    };
                    sp.Children.Add(text);
                    sp.Children.Add(_messageTextBlock);
                    _popupBorder = new Border
                    {
                        Background = (SolidColorBrush?)new BrushConverter().ConvertFrom("#efefef"),
                        BorderThickness = new Thickness(1),
                        BorderBrush = (SolidColorBrush?)new BrushConverter().ConvertFrom("#e0e0e0"),
                        CornerRadius = new CornerRadius(4),
                        Child = sp
                    };
                    // Anchored to the icon and opened to its left, offset by 18 in both
                    // directions. StaysOpen false closes it on any click outside.
                    _messagePopup = new Popup
                    {
                        AllowsTransparency = true,
                        Child = _popupBorder,
                        PlacementTarget = _image,
                        Placement = PlacementMode.Left,
                        HorizontalOffset = 18,
                        VerticalOffset = 18,
                        StaysOpen = false
                    };
                    _notifierGrid.Children.Add(_image);
                    _notifierGrid.Children.Add(_messagePopup);
                    DockPanel.SetDock(_notifierGrid, Dock.Right);
                    // Inserting at index 3 needs at least three existing children. Otherwise the
                    // exception is swallowed and _initialized stays false, so every later call is
                    // a no-op.
                    panel.Children.Insert(3, _notifierGrid);
                    application.ThemeChanged += ApplicationOnThemeChanged;
                    // Must be set before SetWorkplaceStatus, which returns early otherwise; the
                    // notifier starts in the not-taken state.
                    _initialized = true;
                    SetWorkplaceStatus(false);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public static void SetVisibility(bool isVisible)
    {
        try
        {
            if (!_initialized)
                return;
            Invoke(() => { _notifierGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden; });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// <see langword="true"/> - занято, иначе - <see langword="false"/>
    /// </summary>
    public static void SetWorkplaceStatus(bool isTaken)
    {
        try
        {
            if (_initialized is false)
                return;
            // A real change of status re-arms ShowMessage.
            if (_isTaken != isTaken)
                _messageShowed = false;
            _isTaken = isTaken;
            string icon;
            if (_isLight)
                icon = isTaken ? "LicenseIsTaken16.png" : "LicenseIsNotTaken16.png";
            else
                icon = isTaken ? "LicenseIsTaken16_dark.png" : "LicenseIsNotTaken16_dark.png";
            Invoke(() =>
            {
                // Loads the icon from the Resources folder of the RenbeRia assembly through a pack
                // URI, and closes any open message because it belongs to the previous status.
                _image.Source = new BitmapImage(new Uri($"pack://application:,,,/RenbeRia;component/Resources/{icon}"));
                _messagePopup.IsOpen = false;
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Shows nothing unless the notifier is visible and the message has not yet been shown for this
    /// status. Duration is in milliseconds: with the default 2000, a one-shot timer closes the
    /// popup about two seconds after it opens. The timer fires on a worker thread, so closing goes
    /// through Invoke before the timer is disposed.
    /// </summary>
    public static void ShowMessage(int duration = 2000)
    {
        try
        {
            if (_initialized is false)
                return;
            if (_notifierGrid.Visibility != Visibility.Visible)
                return;
            if (_messageShowed)
                return;
            _messageShowed = true;
            var timer = new System.Timers.Timer(duration);
            timer.AutoReset = false;
            timer.Elapsed += (_, _) =>
            {
                Invoke(() => _messagePopup.IsOpen = false);
                timer.Dispose();
            };
            timer.Start();
            Invoke(() => _messagePopup.IsOpen = true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Safe to call before Init: the dispatcher is still null then, so Invoke runs nothing.
    /// </summary>
    public static void ReSetMessage()
    {
        Invoke(() => _messageTextBlock.Text = ModPlusAPI.Language.GetCommonItem("licenseIssued"));
    }

    
    private static System.Windows.Media.Visual GetWindowRoot()
    {
        try
        {
            var windowHandle = ComponentManager.ApplicationWindow;
            var hwndSource = HwndSource.FromHwnd(windowHandle);
            return hwndSource.RootVisual;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Runs the action at once when called on the dispatcher's thread, and otherwise queues it
    /// asynchronously without waiting. It drops the action when there is no dispatcher or when the
    /// dispatcher is shutting down.
    /// </summary>
    private static void Invoke(Action action)
    {
        try
        {
            if (_currentDispatcher != null && !_currentDispatcher.HasShutdownStarted && !_currentDispatcher.HasShutdownFinished)
            {
                if (_currentDispatcher.CheckAccess())
                    action.Invoke();
                else
                    _ = _currentDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
            }
        }
        catch (Exception)
        {
        }
    }

    private static void ApplicationOnThemeChanged(
        object? sender,
        ThemeChangedEventArgs e)
    {
        try
        {
            _isLight = UIThemeManager.CurrentTheme == UITheme.Light;
            // Re-applies the same status only to swap the icon set; passing an unchanged status
            // does not re-arm the message.
            SetWorkplaceStatus(_isTaken);
        }
        catch
        {
            // ignore
        }
    }
}
