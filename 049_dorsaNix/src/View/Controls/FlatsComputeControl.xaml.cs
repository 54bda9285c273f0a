/*
 * Code-behind for a control with flat and room grids and several settings popups. It enables
 * action buttons from the grid selections and toggles each popup from its hyperlink. While loaded,
 * it also watches mouse presses in the host window and closes two of the popups when a press lands
 * outside them. For each press it checks two things in order: whether the clicked element sits
 * inside an open popup's content, and whether the cursor is over a native window owned by a popup
 * nested in that content. Nested popups are found by walking the visual tree, and their window
 * handles are compared through user32 calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ModPlusAPI.Windows.Helpers;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для FlatsComputeControl.xaml
    /// </summary>
    public partial class FlatsComputeControl
    {
        /// <summary>
        /// Holds the window the press handler was attached to, so that OnUnloaded detaches from
        /// that same window. It is null while the control is not loaded.
        /// </summary>
        private Window? _window;
        
        public FlatsComputeControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // The host window is only known once the control is in a loaded tree, so the handler
            // is attached and detached here rather than in the constructor.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtLockFlats.IsEnabled = DgFlats.SelectedItems.Count > 0;
            
            // Brings the first entry of SelectedItems into view, so a selection made in code is
            // not left scrolled out of sight.
            if (DgFlats.SelectedItems.Count > 0)
                DgFlats.ScrollIntoView(DgFlats.SelectedItems[0]);
        }

        private void DgRoundedRooms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtShowSelectedRooms.IsEnabled = DgRoundedRooms.SelectedItems.Count > 0;
        }

        private void AreaSettingsHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the popup. A second click on the same hyperlink closes it again.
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
            // Window.GetWindow returns null when the control is not hosted in a Window. In that
            // case no handler is attached and the popups are never closed by outside clicks.
            _window = Window.GetWindow(this);
            if (_window is not null)
                _window.PreviewMouseDown += WindowOnPreviewMouseDown;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_window is not null)
            {
                _window.PreviewMouseDown -= WindowOnPreviewMouseDown;
                // Clearing the field lets a later Loaded resolve the window again, which may be a
                // different one.
                _window = null;
            }
        }

        private void WindowOnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only these two popups are managed here. PopupAreaSettings is not in this list, so
            // this handler never opens or closes it.
            var popups = new[] { PopupRoomNumberingSettings, PopupFlatByLevelParametersSettings };
            
            // Returns at once when neither popup is open, so ordinary clicks skip the tree walk
            // and the native calls.
            if (popups.All(p => !p.IsOpen))
                return;

            // Если клик по любому DependencyObject-у внутри любой открытой попапки (Popup.Child)
            if (e.OriginalSource is DependencyObject source)
            {
                foreach (var p in popups)
                {
                    // A press whose original source has the open popup's Child as itself or as an
                    // ancestor leaves both popups open.
                    if (p.IsOpen && IsDescendant(p.Child, source))
                        return;
                }
            }

            // Если курсор над любым окном попапки (как Window) — НЕ закрываем
            var hwndUnderCursor = WindowFromPoint(GetCursorPos());
            // ToArray runs the lazy enumeration once, before Any tests each handle against the
            // cursor window.
            var popupHwnds = EnumerateAllOpenPopupHwnds(popups).ToArray();
            // Zero handles are skipped. IsChild also treats a press on a child window of a popup
            // window as being inside it.
            if (popupHwnds.Any(h => h != IntPtr.Zero && (hwndUnderCursor == h || IsChild(h, hwndUnderCursor))))
                return;

            // Иначе закрываем все
            foreach (var p in popups)
                p.IsOpen = false;
        }

        /// <summary>
        /// Yields handles for open popups found under each open top-level popup. It searches both
        /// the Popup's own visual subtree and its Child's subtree. The top popup's own window is
        /// not yielded, because FindVisualChildren excludes the root it starts from.
        /// </summary>
        private static IEnumerable<nint> EnumerateAllOpenPopupHwnds(IEnumerable<Popup> topPopups)
        {
            foreach (var top in topPopups)
            {
                if (!top.IsOpen)
                    continue;

                // 1) Поддерево самого Popup
                foreach (var h in EnumerateOpenPopupHwnds(top))
                    yield return h;

                // 2) И поддерево самого Popup.Child
                if (top.Child is not null)
                {
                    foreach (var h in EnumerateOpenPopupHwnds(top.Child))
                        yield return h;
                }
            }
        }

        /// <summary>
        /// Skips closed popups and popups without content. For each remaining popup, the
        /// PresentationSource of its Child is taken; only when that source is an HwndSource is its
        /// handle yielded.
        /// </summary>
        private static IEnumerable<nint> EnumerateOpenPopupHwnds(DependencyObject root)
        {
            foreach (var popup in FindVisualChildren<Popup>(root))
            {
                if (!popup.IsOpen)
                    continue;

                if (popup.Child is null)
                    continue;

                // WPF-окно попапки создаётся как HwndSource над popup.Child (обычно Border)
                var ps = PresentationSource.FromVisual(popup.Child);
                if (ps is System.Windows.Interop.HwndSource hs)
                    yield return hs.Handle;
            }
        }
        
        /// <summary>
        /// Lazy depth-first walk in pre-order that excludes the root and yields nothing for a null
        /// root. For example, with root → A(Popup) → B(Popup), it yields A and then B.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject? root)
            where T : DependencyObject
        {
            if (root is null)
                yield break;

            var count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T t)
                    yield return t;

                foreach (var nested in FindVisualChildren<T>(child))
                    yield return nested;
            }
        }

        /// <summary>
        /// Returns true when node is root or when root appears while climbing from node through
        /// GetParentSafe. The walk ends at the first null parent, and a null argument gives false.
        /// </summary>
        static bool IsDescendant(DependencyObject? root, DependencyObject? node)
        {
            if (root is null || node is null) return false;
            if (ReferenceEquals(root, node)) return true;

            for (var node2 = node; node2 is not null; node2 = GetParentSafe(node2))
            {
                if (ReferenceEquals(node2, root))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Visual and Visual3D nodes climb the visual tree; content elements such as text runs,
        /// which are not visuals, use their logical Parent. Anything else falls back to
        /// LogicalTreeHelper.
        /// </summary>
        static DependencyObject? GetParentSafe(DependencyObject? d)
        {
            if (d is Visual or Visual3D)
                return VisualTreeHelper.GetParent(d);

            if (d is FrameworkContentElement fce) return fce.Parent;
            if (d is FrameworkElement fe) return fe.Parent;

            // fallback
            return LogicalTreeHelper.GetParent(d);
        }
        
        /// <summary>
        /// Sequential layout keeps X then Y as two 32-bit integers, matching the Win32 POINT that
        /// the user32 functions below read and write.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Returns the handle of the window at the given screen point.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern nint WindowFromPoint(POINT p);
        
        /// <summary>
        /// True when hWnd is a child or further descendant window of hWndParent.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsChild(nint hWndParent, nint hWnd);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// Wrapper for the P/Invoke overload that returns the cursor position in screen
        /// coordinates. The bool result of the native call is discarded.
        /// </summary>
        private static POINT GetCursorPos()
        {
            GetCursorPos(out POINT p);
            return p;
        }
    }
}
