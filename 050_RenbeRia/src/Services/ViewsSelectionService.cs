using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace RenbeRia.Services
{
    /// <summary>
    /// Выбор видов активного документа в окне: виды с графикой (не шаблоны, не листы и спецификации) по имени
    /// </summary>
    public static class ViewsSelectionService
    {
        /// <summary>
        /// Отмеченные виды или null, если выбор отменен (или документа нет)
        /// </summary>
        public static IList<ElementId> SelectViews()
        {
            var doc = ModPlus.GetCurrentDocument();
            if (doc == null)
                return null;
            var views = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.View))
                .Cast<Autodesk.Revit.DB.View>()
                .Where(v => !v.IsTemplate && v.ViewType != ViewType.DrawingSheet && v.ViewType != ViewType.Schedule &&
                            v.ViewType != ViewType.ProjectBrowser && v.ViewType != ViewType.SystemBrowser)
                .OrderBy(v => v.Name)
                .ToList();

            var checkBoxes = views.Select(v => new CheckBox { Content = v.Name, Tag = v.Id, Margin = new Thickness(2) }).ToList();
            var list = new ListBox { ItemsSource = checkBoxes, MinHeight = 300, MaxHeight = 600 };
            var accept = new Button { Content = Language.GetCommonItem("accept"), Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = Language.GetCommonItem("cancel"), Margin = new Thickness(4), IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(accept);
            buttons.Children.Add(cancel);
            var panel = new DockPanel { Margin = new Thickness(4) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(list);
            var window = new ModPlusWindow { Content = panel, Width = 400, SizeToContent = SizeToContent.Height, Title = Language.GetCommonItem("views") };
            accept.Click += (_, _) => window.DialogResult = true;

            return ModPlus.ShowModal(window) == true
                ? checkBoxes.Where(c => c.IsChecked == true).Select(c => (ElementId)c.Tag).ToList()
                : null;
        }
    }
}
