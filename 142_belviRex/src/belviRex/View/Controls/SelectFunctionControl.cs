/*
 * Builds a function picker: each tab gets a list box of expression functions, and picking an entry
 * raises an event carrying either a string or a write-back enum value. The constructor runs Check
 * first, so the control fails to construct if the category lists and the function enum fall out of
 * step. The lists are filled only when the control is loaded, so IsVisibleGroupFunctions and
 * IsVisibleWriteBackFunctions must be set before that point to take effect. Each category is a
 * fixed iterator, and GetAllFunctions concatenates all five of them, so the same lists drive both
 * the check and the "All" tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Expression.Core.Enums;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using belviRex.Enums;
using ModPlusStyle.Controls;
using Brushes = System.Windows.Media.Brushes;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Interaction logic for SelectFunctionControl.xaml
    /// </summary>
    public partial class SelectFunctionControl
    {
        public SelectFunctionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            // Filling is deferred to Loaded so that property values assigned after construction,
            // for example from XAML, are already in place; Loaded can fire again when the control
            // re-enters the tree, and each pass replaces the tab contents rather than appending to
            // them.
            Loaded += (_, _) => SafeExecute.Execute(Fill);

            // Runs during construction, so a missing function or a failing display-name lookup
            // throws here instead of surfacing later in the UI.
            Check();
        }

        /// <summary>
        /// Visible group functions tabs. <c>True</c> by default
        /// </summary>
        public bool IsVisibleGroupFunctions { get; set; } = true;

        /// <summary>
        /// Visible WriteBack functions tabs. <c>True</c> by default
        /// </summary>
        public bool IsVisibleWriteBackFunctions { get; set; } = true;

        /// <summary>
        /// Выбрана функция
        /// </summary>
        public event EventHandler<string> Selected;

        /// <summary>
        /// Выбрана функция записи в значение
        /// </summary>
        public event EventHandler<WriteBackFunction> WriteBackSelected;

        /// <summary>
        /// Rebuilds every tab from the category iterators; tabs hidden by the visibility flags are
        /// collapsed rather than filled.
        /// </summary>
        private void Fill()
        {
            // The "All" tab filters out group functions when they are hidden, so they do not
            // reappear there after their own tab is collapsed.
            Fill(TbItemAll, GetAllFunctions().Where(f => IsVisibleGroupFunctions || !IsGroupFunction(f)));
            Fill(TbItemMath, GetMathFunctions());
            Fill(TbItemLogic, GetLogicalFunctions());
            Fill(TbItemModify, GetModifyFunctions());
            Fill(TbItemGetValue, GetGetValueFunctions());

            if (IsVisibleGroupFunctions)
                Fill(TbItemGroup, GetGroupFunctions());
            else
                TbItemGroup.Visibility = Visibility.Collapsed;

            if (IsVisibleWriteBackFunctions)
                FillWriteBack(TbItemWriteBack);
            else
                TbItemWriteBack.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces the tab content with a new list box, one item per function, in the order the
        /// iterator yields them; an empty sequence gives an empty list.
        /// </summary>
        private void Fill(TabItem targetTabItem, IEnumerable<ExpressionFunction> functions)
        {
            var lb = CreateListBox();
            foreach (var function in functions)
            {
                var displayName = function.GetDisplayName();
                // The item's tag is the display name rather than the enum name, so Selected is
                // raised with the display name; the enum name only becomes the item's Name.
                lb.Items.Add(CreateListBoxItem(function.ToString(), displayName, function.GetDescription(), displayName));
            }

            targetTabItem.Content = lb;
        }

        /// <summary>
        /// Write-back entries come from every value of WriteBackFunction, and each item is tagged
        /// with the enum value itself, which routes its selection to WriteBackSelected instead of
        /// Selected.
        /// </summary>
        private void FillWriteBack(TabItem targetTabItem)
        {
            var lb = CreateListBox();
            foreach (WriteBackFunction function in Enum.GetValues(typeof(WriteBackFunction)))
            {
                lb.Items.Add(CreateListBoxItem(
                    function.ToString(),
                    function.GetDisplayName(),
                    function.GetDescription(),
                    function));
            }

            // A note text and a thin separator are docked at the top, and with LastChildFill the
            // list box, added last, takes the remaining space.
            var tbNote = new TextBlock
            {
                Text = ModPlusAPI.Language.GetItem("t194"),
                FontSize = 11,
                Opacity = .7,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4, 2, 4, 4)
            };

            var splitSeparator = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 0, 0, 2)
            };
            // A resource reference rather than a fixed brush keeps the separator colour in step
            // when the style resources change.
            splitSeparator.SetResourceReference(BorderBrushProperty, "BoxesBorderBrush");
            var dockPanel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(tbNote, Dock.Top);
            DockPanel.SetDock(splitSeparator, Dock.Top);
            dockPanel.Children.Add(tbNote);
            dockPanel.Children.Add(splitSeparator);
            dockPanel.Children.Add(lb);

            targetTabItem.Content = dockPanel;
        }

        /// <summary>
        /// Every list box built here shares one selection handler, which tells write-back entries
        /// from expression functions by the type of their tag.
        /// </summary>
        private ListBox CreateListBox()
        {
            var lb = new ListBox
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };

            lb.SetValue(ListBoxAssist.ListBoxItemPaddingProperty, new Thickness(2));
            lb.SelectionChanged += LbOnSelectionChanged;
            return lb;
        }

        /// <summary>
        /// The category iterators below are also concatenated by GetAllFunctions, so a new enum
        /// member has to be added to exactly one of them or Check will throw.
        /// </summary>
        private IEnumerable<ExpressionFunction> GetMathFunctions()
        {
            yield return ExpressionFunction.Round;
            yield return ExpressionFunction.RoundUp;
            yield return ExpressionFunction.RoundDown;
            yield return ExpressionFunction.Min;
            yield return ExpressionFunction.Max;
            yield return ExpressionFunction.Abs;
            yield return ExpressionFunction.Sqrt;
            yield return ExpressionFunction.Pow;
            yield return ExpressionFunction.Sin;
            yield return ExpressionFunction.Cos;
            yield return ExpressionFunction.Tan;
            yield return ExpressionFunction.Asin;
            yield return ExpressionFunction.Acos;
            yield return ExpressionFunction.Atan;
            yield return ExpressionFunction.Log;
            yield return ExpressionFunction.Ln;
            yield return ExpressionFunction.Exp;
            yield return ExpressionFunction.Pi;
        }

        private IEnumerable<ExpressionFunction> GetLogicalFunctions()
        {
            yield return ExpressionFunction.If;
            yield return ExpressionFunction.FirstTrue;
            yield return ExpressionFunction.Or;
            yield return ExpressionFunction.And;
            yield return ExpressionFunction.Not;
            yield return ExpressionFunction.Has;
            yield return ExpressionFunction.HasValue;
            yield return ExpressionFunction.InRange;
            yield return ExpressionFunction.RgxMatch;
            yield return ExpressionFunction.TMirrored;
            yield return ExpressionFunction.SMirrored;
            yield return ExpressionFunction.IsVertical;
            yield return ExpressionFunction.IsHorizontal;
        }

        private IEnumerable<ExpressionFunction> GetModifyFunctions()
        {
            yield return ExpressionFunction.ToUpper;
            yield return ExpressionFunction.ToLower;
            yield return ExpressionFunction.LStr;
            yield return ExpressionFunction.RStr;
            yield return ExpressionFunction.SStr;
            yield return ExpressionFunction.Replace;
            yield return ExpressionFunction.RgxReplace;
            yield return ExpressionFunction.Format;
            yield return ExpressionFunction.Distinct;
            yield return ExpressionFunction.Ranges;
            yield return ExpressionFunction.Item;
            yield return ExpressionFunction.FindItem;
            yield return ExpressionFunction.Trim;
            yield return ExpressionFunction.List;
        }

        private IEnumerable<ExpressionFunction> GetGetValueFunctions()
        {
            yield return ExpressionFunction.StrLen;
            yield return ExpressionFunction.StrIndex;
            yield return ExpressionFunction.LStrIndex;
            yield return ExpressionFunction.Count;
            yield return ExpressionFunction.ItemIndex;
            yield return ExpressionFunction.ValueStr;
            yield return ExpressionFunction.EIndex;
            yield return ExpressionFunction.Cv;
            yield return ExpressionFunction.CvIf;
            yield return ExpressionFunction.CvOr;
            yield return ExpressionFunction.CcMin;
            yield return ExpressionFunction.CcMax;
            yield return ExpressionFunction.CrMin;
            yield return ExpressionFunction.CrMax;
            yield return ExpressionFunction.CcList;
            yield return ExpressionFunction.CrList;
            yield return ExpressionFunction.DocTitle;
            yield return ExpressionFunction.GetCurrentViewParameter;

            yield return ExpressionFunction.TargetBottomZ;
            yield return ExpressionFunction.TargetTopZ;
            yield return ExpressionFunction.SourceBottomZ;
            yield return ExpressionFunction.SourceTopZ;

            yield return ExpressionFunction.TargetHandOrientation;
            yield return ExpressionFunction.TargetFacingOrientation;
            yield return ExpressionFunction.TargetUpOrientation;

            yield return ExpressionFunction.SourceHandOrientation;
            yield return ExpressionFunction.SourceFacingOrientation;
            yield return ExpressionFunction.SourceUpOrientation;
        }

        /// <summary>
        /// This list and IsGroupFunction must name the same members; the "All" tab filter relies on
        /// IsGroupFunction, while the group tab relies on this list.
        /// </summary>
        private IEnumerable<ExpressionFunction> GetGroupFunctions()
        {
            yield return ExpressionFunction.GSum;
            yield return ExpressionFunction.GCount;
            yield return ExpressionFunction.GJoin;
            yield return ExpressionFunction.GMin;
            yield return ExpressionFunction.GMax;
            yield return ExpressionFunction.GAvg;
            yield return ExpressionFunction.GIndex;
        }
        
        private static bool IsGroupFunction(ExpressionFunction function) => function is
            ExpressionFunction.GSum or
            ExpressionFunction.GCount or
            ExpressionFunction.GJoin or
            ExpressionFunction.GMin or
            ExpressionFunction.GMax or
            ExpressionFunction.GAvg or
            ExpressionFunction.GIndex;

        /// <summary>
        /// Builds a two-line item: the display name in bold over a smaller wrapped description,
        /// with the tag kept for the selection handler.
        /// </summary>
        private ListBoxItem CreateListBoxItem(string name, string displayName, string description, object tag)
        {
            var sp = new StackPanel { Orientation = Orientation.Vertical };
            var tb0 = new TextBlock
            {
                Text = displayName,
                FontWeight = FontWeights.Bold
            };
            var tb1 = new TextBlock
            {
                Text = description,
                FontSize = 10,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4, 2, 0, 2)
            };

            sp.Children.Add(tb0);
            sp.Children.Add(tb1);

            return new ListBoxItem
            {
                Content = sp,
                Name = name,
                Tag = tag
            };
        }

        private void LbOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The early return on index -1 also absorbs the second SelectionChanged that resetting
            // the selection below raises.
            if (sender is not ListBox lb || lb.SelectedIndex == -1)
                return;
            // The tag is read from AddedItems before the selection is cleared.
            var tag = ((ListBoxItem)e.AddedItems[0]).Tag;
            // Clearing the selection lets the same entry be picked again later, because
            // reselecting an already selected item would raise no event.
            lb.SelectedIndex = -1;
            switch (tag)
            {
                case WriteBackFunction writeBackFunction:
                    WriteBackSelected?.Invoke(this, writeBackFunction);
                    break;
                case string name:
                    Selected?.Invoke(this, name);
                    break;
            }
        }

        /// <summary>
        /// Compares the combined category count with the number of enum values; for example, 18
        /// math, 13 logical, 14 modify, 28 get-value and 7 group entries give 80, and the code
        /// throws "Missed functions" whenever that total differs from the enum's length.
        /// </summary>
        private void Check()
        {
            if (GetAllFunctions().Count != Enum.GetValues(typeof(ExpressionFunction)).Length)
                throw new Exception("Missed functions");

            // The display-name results are discarded; the calls exist only so that a lookup that
            // throws for any write-back value fails at construction.
            foreach (WriteBackFunction value in Enum.GetValues(typeof(WriteBackFunction)))
                value.GetDisplayName();
        }

        /// <summary>
        /// The result keeps category order (math, logical, modify, get-value, group), which is also
        /// the order shown on the "All" tab.
        /// </summary>
        private List<ExpressionFunction> GetAllFunctions()
        {
            var result = GetMathFunctions().ToList();
            result.AddRange(GetLogicalFunctions());
            result.AddRange(GetModifyFunctions());
            result.AddRange(GetGetValueFunctions());
            result.AddRange(GetGroupFunctions());
            return result;
        }
    }
}
