/*
 * Runs a hidden window that spans every screen, hosts the filter popup and opens that popup from
 * global keyboard and mouse hooks. The constructor sizes the window and picks one trigger mode
 * from the App settings. It also takes the view model from DataContext. In the Ctrl mode, pressing
 * left Ctrl shows the window and installs a mouse hook, and a left click then toggles the popup.
 * In the sequence and combination modes, the keyboard hook calls ToggleContextMenu directly.
 * IsAllowableToShow gates every opening, closing the popup hides the window again, and closing the
 * window removes all hooks and disposes the view model.
 */
namespace mprContextFilter
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Drawing;
    using System.Windows.Controls.Primitives;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using Gma.System.MouseKeyHook;
    using Utils;
    using Key = System.Windows.Input.Key;
    using ModifierKeys = System.Windows.Input.ModifierKeys;
    using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
    using Point = System.Drawing.Point;
    using Rectangle = Autodesk.Revit.DB.Rectangle;

    /// <summary>
    /// Background window
    /// </summary>
    public partial class BackgroundWindow
    {
        /// <summary>
        /// Cast from DataContext in the constructor and disposed in BackgroundWindow_OnClosed.
        /// </summary>
        private readonly ViewModels.FilterViewModel _viewModel;
        /// <summary>
        /// Created only for the trigger mode that is enabled; it stays null when none of the three
        /// App flags is set.
        /// </summary>
        private IKeyboardMouseEvents _keyboardEvents;
        /// <summary>
        /// Exists only from a left Ctrl press until the Ctrl release or the popup opening;
        /// UnsubscribeMouse disposes it and resets it to null.
        /// </summary>
        private IKeyboardMouseEvents _mouseEvents;
        /// <summary>
        /// True while left Ctrl is held; MouseEventsOnMouseClick toggles the popup only while it is
        /// set.
        /// </summary>
        private bool _isAdditionKeyDown;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first ignored call is always logged.
        /// </summary>
        private DateTime _lastIgnoredCallLogUtc;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundWindow"/> class.
        /// </summary>
        public BackgroundWindow()
        {
            InitializeComponent();
            // A maximized window covers one monitor, so with several monitors the window takes the
            // union of all working areas; for example, a primary area (0,0,1920,1040) and one to
            // its left at (-1920,0,1920,1040) give (-1920,0,3840,1040).
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                var region = ScreenTotalSize();
                Width = region.Width;
                Height = region.Height;
                // The top-left follows the union, which can start at negative coordinates,
                // for example when a monitor sits to the left of the primary one.
                Left = region.Left;
                Top = region.Top;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }

            // Only one mode is wired, checked in this order: the left Ctrl key with a click, then
            // a key sequence, then a key combination.
            if (App.UseCtrlAndMouse)
            {
                _keyboardEvents = Hook.GlobalEvents();
                _keyboardEvents.KeyDown += KeyboardEventsOnKeyDown;
                _keyboardEvents.KeyUp += KeyboardEventsOnKeyUp;
            }
            else if (App.UseKeySequence)
            {
                // An empty or whitespace setting falls back to "F,F", which is parsed by the hook
                // library; the combination branch falls back to "Shift+F" in the same way.
                var ks = string.IsNullOrWhiteSpace(App.KeqSequence) ? "F,F" : App.KeqSequence;
                var sequence = Sequence.FromString(ks);

                // The hook library runs the mapped action when the typed keys match; both modes
                // map to ToggleContextMenu.
                var assignments = new Dictionary<Sequence, Action>
                {
                    { sequence, () => ToggleContextMenu() }
                };
                
                _keyboardEvents = Hook.GlobalEvents();
                _keyboardEvents.OnSequence(assignments);
            }
            else if (App.UseKeyCombination)
            {
                var kc = string.IsNullOrWhiteSpace(App.KeyCombination) ? "Shift+F" : App.KeyCombination;
                var combination = Combination.FromString(kc);
              
                var assignments = new Dictionary<Combination, Action>
                {
                    { combination, () => ToggleContextMenu() }
                };
                
                _keyboardEvents = Hook.GlobalEvents();
                _keyboardEvents.OnCombination(assignments);
            }

            // InitializeComponent must have left a FilterViewModel in DataContext, or this cast
            // throws.
            _viewModel = (ViewModels.FilterViewModel)DataContext;
            _viewModel.CurrentDispatcher = Dispatcher.CurrentDispatcher;
            // Set to the inverse of the NotCloseAfterAction setting.
            _viewModel.CloseFilterAfterAction = !App.NotCloseAfterAction;
            _viewModel.LoadPresets();

            // Once loaded, the window hides itself, so it stays out of sight until a trigger calls
            // Show.
            Loaded +=
                (_, _) =>
                {
                    Popup.Opened += Popup_OnOpened;
                    Popup.Closed += Popup_OnClosed;
                    // Passing true also catches presses that child controls already handled, so
                    // any left press in the popup brings its window forward.
                    Popup.Child.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Target), true);
                    if (Visibility == Visibility.Visible)
                        Hide();
                };

            Closed += BackgroundWindow_OnClosed;
        }

        /// <summary>
        /// IsAllowableToShow compares the active window against this handle, and Popup_OnClosed
        /// gives the foreground back to it.
        /// </summary>
        public IntPtr OwnerWindowHandle { get; set; }

        /// <summary>
        /// Rectangle.Union grows the result to cover each screen's working area in turn, excluding
        /// taskbars.
        /// </summary>
        private static System.Drawing.Rectangle ScreenTotalSize()
        {
            System.Drawing.Rectangle tsize = System.Drawing.Rectangle. Empty;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
                tsize = System.Drawing.Rectangle.Union(tsize, screen.WorkingArea);

            return tsize;
        }

        /// <summary>
        /// Keyboard triggers carry no click location, so ToggleContextMenu reads the cursor
        /// position in screen pixels here.
        /// </summary>
        private static Point GetMousePosition()
        {
            var pos = new NativeMethods.Win32Point();
            NativeMethods.GetCursorPos(ref pos);

            return new Point(pos.X, pos.Y);
        }

        /// <summary>
        /// Only left Ctrl counts. The first press while the window is hidden shows it and installs
        /// the mouse hook. Repeated KeyDown events while the key is held find the window visible,
        /// so they add no second hook.
        /// </summary>
        private void KeyboardEventsOnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (App.IsDocumentBusy)
            {
                LogIgnoredCall();
                return;
            }

            if (e.KeyCode != System.Windows.Forms.Keys.LControlKey)
                return;
            
            if (Visibility == Visibility.Hidden)
            {
                Show();
                
                _mouseEvents = Hook.GlobalEvents();
                _mouseEvents.MouseClick += MouseEventsOnMouseClick;
            }

            _isAdditionKeyDown = true;
        }

        /// <summary>
        /// On a left Ctrl release, the window hides and the mouse hook is removed, unless the view
        /// model reports that the filter is showing.
        /// </summary>
        private void KeyboardEventsOnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode != System.Windows.Forms.Keys.LControlKey) 
                return;

            _isAdditionKeyDown = false;
            if (!_viewModel.IsShowed)
            {
                Hide();
                UnsubscribeMouse();
            }
        }

        /// <summary>
        /// All three conditions must hold: Ctrl is held, the left button was clicked and the click
        /// location passes IsAllowableToShow.
        /// </summary>
        private void MouseEventsOnMouseClick(object sender, MouseEventArgs e)
        {
            if (_isAdditionKeyDown &&
                e.Button == System.Windows.Forms.MouseButtons.Left &&
                IsAllowableToShow(e.Location))
            {
                Popup.IsOpen = !Popup.IsOpen;
            }
        }

        /// <summary>
        /// Releases both hooks and the popup handlers, clears IsShowed, then disposes the view
        /// model.
        /// </summary>
        private void BackgroundWindow_OnClosed(object sender, EventArgs e)
        {
            UnsubscribeAll();
            Popup.Opened -= Popup_OnOpened;
            Popup.Closed -= Popup_OnClosed;
            _viewModel.IsShowed = false;
            _viewModel.Dispose();
        }

        /// <summary>
        /// Inclusive bounds test against the active view's window rectangle; for a rectangle with
        /// Left 100 and Right 900, X 900 passes and X 901 fails. A missing view gives false, and an
        /// exception is shown in ExceptionBox and also gives false.
        /// </summary>
        private static bool IsInViewRectangle(Point point)
        {
            try
            {
                Rectangle rect = RevitInterop.ActiveUiView?.GetWindowRectangle();
                if (rect != null)
                {
                    if (!(point.X >= rect.Left &&
                              point.X <= rect.Right &&
                              point.Y >= rect.Top &&
                              point.Y <= rect.Bottom))
                        return false;

                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return false;
            }
        }

        /// <summary>
        /// A chain of guards, each of which refuses the popup. They check that the Revit API is
        /// available and that a document is active. They also require that no window-mode panel is
        /// open and that a graphical view of a drawable type is active. The owner window must be
        /// visible, and Revit must not be in edit mode. The active window must match the owner, and
        /// the point must lie inside the view.
        /// </summary>
        private bool IsAllowableToShow(Point point)
        {
            if (!App.IsRevitApiAvailable)
                return false;

            if (RevitInterop.UiApplication?.ActiveUIDocument == null)
                return false;

            // While the WindowModeCommand panel is open, the popup is not shown.
            if (WindowModeCommand.Win != null)
                return false;

            if (RevitInterop.ActiveGraphicalView == null)
                return false;

            // These view types, such as schedules, reports, the browser and renderings, never get
            // the popup.
            switch (RevitInterop.ActiveGraphicalView.ViewType)
            {
                case ViewType.Schedule:
                case ViewType.ProjectBrowser:
                case ViewType.Report:
                case ViewType.CostReport:
                case ViewType.LoadsReport:
                case ViewType.PresureLossReport:
                case ViewType.ColumnSchedule:
                case ViewType.PanelSchedule:
                case ViewType.Rendering:
                case ViewType.SystemsAnalysisReport:
                    return false;
            }

            if (!NativeMethods.IsWindowVisible(OwnerWindowHandle))
                return false;

            if (App.EditModeMonitor.IsInEditMode)
                return false;

            // The active window passes if it is the owner itself, or if GetWindow with flag 4U on
            // it returns the owner.
            IntPtr intPtr = NativeMethods.GetActiveWindow();
            if (intPtr == OwnerWindowHandle ||
                NativeMethods.GetWindow(intPtr, 4U) == OwnerWindowHandle)
            {
                if (IsInViewRectangle(point))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the foreground back to the owner and hides the host window, then notifies the view
        /// model. It also shows ReclameBox when Registration reports the function as not bought.
        /// Any exception goes to ExceptionBox.
        /// </summary>
        private void Popup_OnClosed(object sender, EventArgs e)
        {
            try
            {
                NativeMethods.SetForegroundWindow(OwnerWindowHandle);

                Hide();
                _viewModel.OnVisibilityChanged(false);
                if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                {
                    ReclameBox.Show();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Removing the mouse hook here means that the later Ctrl release finds it null. The
        /// popup's own window is then brought forward so that it receives keys, and focus goes to
        /// the category tree.
        /// </summary>
        private void Popup_OnOpened(object sender, EventArgs e)
        {
            try
            {
                UnsubscribeMouse();

                var hwnd = ((HwndSource) PresentationSource.FromVisual(ContextModeControl)).Handle;
                NativeMethods.SetForegroundWindow(hwnd);

                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                _viewModel.OnVisibilityChanged(false);

                ContextModeControl.FilterControl.TreeViewDisplayCategories.Focus();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Registered for left presses inside the popup, so clicking its content restores keyboard
        /// focus to the popup window.
        /// </summary>
        private void Target(object sender, MouseButtonEventArgs e)
        {
            var hwnd = ((HwndSource)PresentationSource.FromVisual(ContextModeControl)).Handle;
            NativeMethods.SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Запись в лог о пропущенном вызове во время длительной операции.
        /// Защита от спама: не чаще раза в 30 с.
        /// </summary>
        private void LogIgnoredCall()
        {
            var now = DateTime.UtcNow;
            // With calls at 0 s, 10 s and 31 s, only the first and the last are logged, and the
            // dropped call does not restart the interval.
            if (now - _lastIgnoredCallLogUtc < TimeSpan.FromSeconds(30))
                return;
            _lastIgnoredCallLogUtc = now;
            App.Logger?.LogWarning(
                "Вызов фильтра пропущен: выполняется длительная операция с документом",
                nameof(LogIgnoredCall));
        }

        /// <summary>
        /// Removing KeyDown and KeyUp does nothing in the sequence and combination modes, but
        /// Dispose releases the hook in every mode.
        /// </summary>
        private void UnsubscribeAll()
        {
            if (_keyboardEvents != null)
            {
                _keyboardEvents.KeyDown -= KeyboardEventsOnKeyDown;
                _keyboardEvents.KeyUp -= KeyboardEventsOnKeyUp;
                _keyboardEvents.Dispose();
                _keyboardEvents = null;
            }

            UnsubscribeMouse();
        }

        /// <summary>
        /// The null check makes any later call do nothing until a new mouse hook is created.
        /// </summary>
        private void UnsubscribeMouse()
        {
            if (_mouseEvents != null)
            {
                _mouseEvents.MouseClick -= MouseEventsOnMouseClick;
                _mouseEvents.Dispose();
                _mouseEvents = null;
            }
        }

        /// <summary>
        /// Called by the sequence and combination hooks. It opens the popup only when it is closed
        /// and allowed at the cursor position, and otherwise closes it if it is open. Exceptions
        /// are logged, not shown.
        /// </summary>
        private void ToggleContextMenu()
        {
            try
            {
                if (App.IsDocumentBusy)
                {
                    LogIgnoredCall();
                    return;
                }

                if (!Popup.IsOpen && IsAllowableToShow(GetMousePosition()))
                {
                    // The popup belongs to this window, which is hidden between uses, so the
                    // window is shown before the popup opens.
                    Show();

                    Popup.IsOpen = true;
                }
                else
                {
                    if (Popup.IsOpen)
                        Popup.IsOpen = false;
                }
            }
            catch (Exception exception)
            {
                App.Logger?.Log(exception);
            }
        }
    }
}
