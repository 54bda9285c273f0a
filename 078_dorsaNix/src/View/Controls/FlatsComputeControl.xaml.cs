/*
 * Code-behind for a view with flat and room grids and three settings popups, each opened and
 * closed by its own hyperlink. Grid selection decides which buttons are enabled. While the control
 * is loaded, it listens to mouse presses on its host window. It closes the room numbering and
 * flat-by-level popups when a press lands outside both of them, outside any open popup nested
 * inside them and outside their child windows. The check first walks the WPF element trees, then
 * falls back to Win32 window handles under the cursor.
 */
namespace dorsaNix.View.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc cref="UserControl" />
    public partial class FlatsComputeControl
    {
        /// <summary>
        /// Host window whose PreviewMouseDown is hooked; it is set on Loaded and cleared on
        /// Unloaded so the window keeps no handler pointing at this control.
        /// </summary>
        private Window _window;

        /// <summary>
        /// The <see cref="FlatsComputeControl"/> constructor
        /// </summary>
        public FlatsComputeControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // The subscription is tied to Loaded and Unloaded rather than the constructor, because
            // Window.GetWindow finds nothing until the control sits in a window, and the control
            // can be loaded and unloaded more than once.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lock button is usable only with at least one selected flat, and the first
            // selected row is scrolled into view.
            BtLockFlats.IsEnabled = DgFlats.SelectedItems.Count > 0;
            if (DgFlats.SelectedItems.Count > 0)
                DgFlats.ScrollIntoView(DgFlats.SelectedItems[0]);
        }

        private void DgRoundedRooms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtShowSelectedRooms.IsEnabled = DgRoundedRooms.SelectedItems.Count > 0;
        }

        private void AreaSettingsHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // This popup is toggled only here; it is not in the outside-click list in
            // WindowOnPreviewMouseDown, so a click elsewhere leaves it open.
            PopupAreaSettings.IsOpen = !PopupAreaSettings.IsOpen;
        }

        private void RoomNumberingSettingsHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            PopupRoomNumberingSettings.IsOpen = !PopupRoomNumberingSettings.IsOpen;
        }

        private void FlatByLevelParametersSettingsHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            PopupFlatByLevelParametersSettings.IsOpen = !PopupFlatByLevelParametersSettings.IsOpen;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _window = Window.GetWindow(this);
            if (_window != null)
                _window.PreviewMouseDown += WindowOnPreviewMouseDown;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
                _window.PreviewMouseDown -= WindowOnPreviewMouseDown;

            _window = null;
        }

        private void WindowOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only these two popups are closed by outside clicks.
            Popup[] topPopups =
            {
                PopupRoomNumberingSettings,
                PopupFlatByLevelParametersSettings
            };

            // When neither is open there is nothing to close, so ordinary clicks skip the tree
            // walk and the native calls.
            if (topPopups.All(p => !p.IsOpen))
                return;

            // The press counts as inside when its original source lies in the content of an open
            // popup; walking up parents also handles sources that are content elements rather than
            // visuals.
            var clickedVisual = e.OriginalSource as DependencyObject;
            foreach (Popup popup in topPopups)
            {
                if (popup.IsOpen && IsDescendant(popup.Child, clickedVisual))
                    return;
            }

            // Fallback: the window under the current cursor position, in screen coordinates, is
            // compared with the windows of open nested popups, because each popup's content is
            // hosted in its own HwndSource.
            IntPtr hwndUnderCursor = WindowFromPoint(GetCursorPos());

            IntPtr[] openHandles = EnumerateAllOpenPopupHwnds(topPopups).ToArray();
            // Zero handles are ignored, and IsChild also treats a child window of a popup window
            // as inside.
            bool clickedInsidePopupOrItsChild = openHandles.Any(h =>
                h != IntPtr.Zero && (hwndUnderCursor == h || IsChild(h, hwndUnderCursor)));

            if (clickedInsidePopupOrItsChild)
                return;

            // This is reached only when the press is outside everything checked, so both popups
            // close together.
            foreach (Popup popup in topPopups)
                popup.IsOpen = false;
        }

        /// <summary>
        /// For each open top popup, yields the window handles of open Popup elements found below
        /// the popup itself and below its Child; closed top popups add nothing.
        /// </summary>
        private static IEnumerable<IntPtr> EnumerateAllOpenPopupHwnds(IEnumerable<Popup> topPopups)
        {
            foreach (Popup top in topPopups)
            {
                if (!top.IsOpen)
                    continue;

                foreach (IntPtr h in EnumerateOpenPopupHwnds(top))
                    yield return h;

                if (top.Child != null)
                {
                    foreach (IntPtr h in EnumerateOpenPopupHwnds(top.Child))
                        yield return h;
                }
            }
        }

        /// <summary>
        /// Yields the handle of the HwndSource hosting each open Popup below root that has content;
        /// a popup whose content has no HwndSource yields nothing.
        /// </summary>
        private static IEnumerable<IntPtr> EnumerateOpenPopupHwnds(DependencyObject root)
        {
            foreach (Popup p in FindVisualChildren<Popup>(root))
            {
                if (!p.IsOpen)
                    continue;

                if (p.Child == null)
                    continue;

                PresentationSource ps = PresentationSource.FromVisual(p.Child);
                if (ps is HwndSource hs)
                    yield return hs.Handle;
            }
        }

        /// <summary>
        /// Lazy, depth-first, pre-order search of the visual tree below root, not including root
        /// itself; a null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject root)
            where T : DependencyObject
        {
            if (root == null)
                yield break;

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);

                if (child is T t)
                    yield return t;

                foreach (T nested in FindVisualChildren<T>(child))
                    yield return nested;
            }
        }

        /// <summary>
        /// True when node is root or when root is reached by walking parents up from node; false if
        /// either argument is null.
        /// </summary>
        private static bool IsDescendant(DependencyObject root, DependencyObject node)
        {
            if (root == null || node == null)
                return false;

            if (ReferenceEquals(root, node))
                return true;

            DependencyObject current = node;
            while (current != null)
            {
                if (ReferenceEquals(current, root))
                    return true;

                current = GetParentSafe(current);
            }

            return false;
        }

        /// <summary>
        /// Visuals and 3D visuals use their visual parent, content elements, which are not visuals,
        /// use their logical parent, and anything else goes through LogicalTreeHelper.
        /// </summary>
        private static DependencyObject GetParentSafe(DependencyObject d)
        {
            if (d is System.Windows.Media.Visual || d is System.Windows.Media.Media3D.Visual3D)
                return System.Windows.Media.VisualTreeHelper.GetParent(d);

            if (d is FrameworkContentElement fce)
                return fce.Parent;

            if (d is FrameworkElement fe)
                return fe.Parent;

            return System.Windows.LogicalTreeHelper.GetParent(d);
        }

        /// <summary>
        /// Reads the cursor position in screen coordinates; the result of the native call is not
        /// checked.
        /// </summary>
        private static POINT GetCursorPos()
        {
            GetCursorPos(out POINT point);
            return point;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT p);

        [DllImport("user32.dll")]
        private static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// The layout matches the Win32 POINT structure, X then Y as 32-bit integers, and it is
        /// passed by value to WindowFromPoint.
        /// </summary>
        private struct POINT
        {
            public int X;
            public int Y;
        }
    }
}
