// Stand-in of GongSolutions DragDrop: the attached properties that make an items control a drag source
// or a drop target, and the WPF drag and drop that they start and handle. The picture of the dragged
// item (the default drag adorner) is not drawn.
#if GONG_ORIGINAL
namespace GongSolutions.Wpf.DragDrop
#else
namespace ModPlus.GongSolutions.Wpf.DragDrop
#endif
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;

    /// <summary>
    /// Drag and drop of the items of items controls
    /// </summary>
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static readonly DependencyProperty UseDefaultDragAdornerProperty = DependencyProperty.RegisterAttached(
            "UseDefaultDragAdorner", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        private static readonly IDropTarget DefaultHandler = new DefaultDropHandler();
        private static DragInfo _pendingDrag;
        private static DropTargetAdorner _adorner;

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        public static bool GetUseDefaultDragAdorner(UIElement target) => (bool)target.GetValue(UseDefaultDragAdornerProperty);

        public static void SetUseDefaultDragAdorner(UIElement target, bool value) =>
            target.SetValue(UseDefaultDragAdornerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;
            element.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            element.PreviewMouseMove -= OnDragSourceMouseMove;
            element.PreviewMouseLeftButtonUp -= OnDragSourceMouseUp;
            if (!(bool)e.NewValue)
                return;
            element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
            element.PreviewMouseMove += OnDragSourceMouseMove;
            element.PreviewMouseLeftButtonUp += OnDragSourceMouseUp;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;
            element.PreviewDragEnter -= OnDropTargetDragEnter;
            element.PreviewDragOver -= OnDropTargetDragOver;
            element.PreviewDragLeave -= OnDropTargetDragLeave;
            element.PreviewDrop -= OnDropTargetDrop;
            element.AllowDrop = (bool)e.NewValue;
            if (!(bool)e.NewValue)
                return;
            element.PreviewDragEnter += OnDropTargetDragEnter;
            element.PreviewDragOver += OnDropTargetDragOver;
            element.PreviewDragLeave += OnDropTargetDragLeave;
            element.PreviewDrop += OnDropTargetDrop;
        }

        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _pendingDrag = null;
            if (sender is not ItemsControl itemsControl || e.OriginalSource is not DependencyObject source)
                return;
            var container = ItemsControl.ContainerFromElement(itemsControl, source) as FrameworkElement;
            for (var inner = container; inner is ItemsControl nested; )
            {
                // In a tree the pointer can be over an item of a nested items control.
                inner = ItemsControl.ContainerFromElement(nested, source) as FrameworkElement;
                if (inner != null)
                    container = inner;
            }

            if (container == null)
                return;
            var owner = ItemsControl.ItemsControlFromItemContainer(container) ?? itemsControl;
            var item = owner.ItemContainerGenerator.ItemFromContainer(container);
            var collection = owner.ItemsSource ?? owner.Items;
            _pendingDrag = new DragInfo(
                itemsControl, item, collection, owner.ItemContainerGenerator.IndexFromContainer(container), e.GetPosition(itemsControl));
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var drag = _pendingDrag;
            if (drag == null || !ReferenceEquals(drag.VisualSource, sender))
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pendingDrag = null;
                return;
            }

            var position = e.GetPosition(drag.VisualSource);
            if (Math.Abs(position.X - drag.StartPosition.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - drag.StartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _pendingDrag = null;
            var data = new DataObject(DataFormat, drag);
            System.Windows.DragDrop.DoDragDrop(drag.VisualSource, data, DragDropEffects.Move | DragDropEffects.Copy);
            RemoveAdorner();
        }

        private static void OnDragSourceMouseUp(object sender, MouseButtonEventArgs e) => _pendingDrag = null;

        private static void OnDropTargetDragEnter(object sender, DragEventArgs e)
        {
#if !GONG_ORIGINAL
            var dropInfo = CreateDropInfo(sender, e);
            var handler = GetHandler(sender);
            if (dropInfo.DragInfo is IDropHintInfo hintInfo)
                handler.DropHint(hintInfo);
            handler.DragEnter(dropInfo);
#endif
            OnDropTargetDragOver(sender, e);
        }

        private static void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = CreateDropInfo(sender, e);
            GetHandler(sender).DragOver(dropInfo);
            e.Effects = dropInfo.Effects & e.AllowedEffects;
            e.Handled = true;
            ShowAdorner((UIElement)sender, dropInfo);
        }

        private static void OnDropTargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
#if !GONG_ORIGINAL
            GetHandler(sender).DragLeave(CreateDropInfo(sender, e));
#endif
        }

        private static void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = CreateDropInfo(sender, e);
            var handler = GetHandler(sender);
            handler.DragOver(dropInfo);
            if ((dropInfo.Effects & e.AllowedEffects) == DragDropEffects.None)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects & e.AllowedEffects;
            e.Handled = true;
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e) =>
            new DropInfo((UIElement)sender, e, e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) as DragInfo : null);

        private static IDropTarget GetHandler(object sender) => GetDropHandler((UIElement)sender) ?? DefaultHandler;

        private static void ShowAdorner(UIElement target, DropInfo dropInfo)
        {
            if (_adorner != null && (_adorner.AdornedElement != target || _adorner.GetType() != dropInfo.DropTargetAdorner))
                RemoveAdorner();
            if (dropInfo.DropTargetAdorner == null || dropInfo.Effects == DragDropEffects.None)
            {
                RemoveAdorner();
                return;
            }

            var layer = AdornerLayer.GetAdornerLayer(target);
            if (layer == null)
                return;
            if (_adorner != null)
                layer.Remove(_adorner);
            _adorner = dropInfo.DropTargetAdorner == typeof(DropTargetHighlightAdorner)
                ? new DropTargetHighlightAdorner(target, dropInfo)
                : new DropTargetInsertionAdorner(target, dropInfo);
            layer.Add(_adorner);
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }
    }
}
