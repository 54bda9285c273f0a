/*
 * Builds a tabbed picker of expression functions and write-back functions, and reports what the
 * user clicks through two events. The constructor runs Check at once, which throws if the category
 * lists leave out any ExpressionFunction value. The tabs are filled only when the control loads,
 * so the two visibility flags must be set before then. Each tab gets its own list box, and all of
 * them share one selection handler. That handler sends the item's Tag out as either a function
 * name or a WriteBackFunction value.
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
using Border = System.Windows.Controls.Border;
using Panel = System.Windows.Controls.Panel;

namespace belviRex.View.Controls
{
    public partial class SelectFunctionControl 
    {
        public SelectFunctionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // Filling waits for Loaded so that values given to IsVisibleGroupFunctions and
            // IsVisibleWriteBackFunctions in XAML or code before display are honoured; errors go
            // through SafeExecute instead of escaping the event.
            Loaded += (_, _) => SafeExecute.Execute(Fill);
            // Runs synchronously in the constructor, so a category list that misses an enum value
            // makes construction itself throw.
            Check();
        }

        /// <summary>
        /// Raised with the display name of the chosen expression function, since that name is what
        /// Fill stores as the item's Tag.
        /// </summary>
        public event EventHandler<string>? Selected;

        /// <summary>
        /// Raised with the chosen write-back value, taken from the item's Tag.
        /// </summary>
        public event EventHandler<WriteBackFunction>? WriteBackSelected;

        public bool IsVisibleGroupFunctions { get; set; } = true;
        public bool IsVisibleWriteBackFunctions { get; set; } = true;

        private void Fill()
        {
            // The "all" tab lists every category in order; when group functions are hidden they
            // are filtered out here as well as having their own tab collapsed.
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
        /// Builds one list box item per function, with a bold display name above a smaller wrapped
        /// description, and puts the list box into the tab.
        /// </summary>
        private void Fill(TabItem targetTabItem, IEnumerable<ExpressionFunction> functions)
        {
            var listBox = CreateListBox();
            foreach (var function in functions)
            {
                var name = function.GetDisplayName();
                // The enum name becomes the item's Name, and the display name is both the header
                // text and the Tag later passed to Selected.
                listBox.Items.Add(CreateListBoxItem(function.ToString(), name, function.GetDescription(), name));
            }

            targetTabItem.Content = listBox;
        }

        /// <summary>
        /// Lists every WriteBackFunction value in enum order, with the value itself as Tag. A
        /// warning text from language key "t194" and a thin separator line are docked above the
        /// list.
        /// </summary>
        private void FillWriteBack(TabItem targetTabItem)
        {
            var listBox = CreateListBox();
            foreach (WriteBackFunction writeBackFunction in Enum.GetValues(typeof(WriteBackFunction)))
            {
                listBox.Items.Add(CreateListBoxItem(
                    writeBackFunction.ToString(), 
                    writeBackFunction.GetDisplayName(), 
                    writeBackFunction.GetDescription(), 
                    writeBackFunction));
            }

            var tbWarning = new TextBlock
            {
                Text = ModPlusAPI.Language.GetItem("t194"),
                FontSize = 11,
                Opacity = .7,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4, 2, 4, 4)
            };
            var border = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 0, 0, 2)
            };
            // A resource reference rather than a fixed brush, so the separator follows the current
            // theme's "BoxesBorderBrush".
            border.SetResourceReference(Border.BorderBrushProperty, "BoxesBorderBrush");

            // With LastChildFill the list box, added last, takes all the space left below the
            // warning and the separator.
            var dockPanel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(tbWarning, Dock.Top);
            DockPanel.SetDock(border, Dock.Top);
            dockPanel.Children.Add(tbWarning);
            dockPanel.Children.Add(border);
            dockPanel.Children.Add(listBox);
            
            targetTabItem.Content = dockPanel;
        }

        /// <summary>
        /// Every tab gets a fresh borderless, transparent list box with 2-unit item padding, all
        /// wired to the same selection handler.
        /// </summary>
        private ListBox CreateListBox()
        {
            var listBox = new ListBox
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };
            listBox.SetValue(ModPlusStyle.Controls.ListBoxAssist.ListBoxItemPaddingProperty, new Thickness(2D));
            listBox.SelectionChanged += LbOnSelectionChanged;
            return listBox;
        }

        /// <summary>
        /// The category lists below together must cover the whole ExpressionFunction enum; Check
        /// compares their combined count with the enum's length.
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
        /// Must list the same values as IsGroupFunction, or the "all" tab filter and the group tab
        /// will disagree.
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

        /// <summary>
        /// Used only to drop group functions from the "all" tab when IsVisibleGroupFunctions is
        /// false.
        /// </summary>
        private static bool IsGroupFunction(ExpressionFunction function)
        {
            return function
                is ExpressionFunction.GSum
                or ExpressionFunction.GCount
                or ExpressionFunction.GJoin
                or ExpressionFunction.GMin
                or ExpressionFunction.GMax
                or ExpressionFunction.GAvg
                or ExpressionFunction.GIndex;
        }

        /// <summary>
        /// Builds one item: a vertical stack with the bold display name and a 10-point wrapped
        /// description indented by 4. The given name and tag are stored on the ListBoxItem.
        /// </summary>
        private ListBoxItem CreateListBoxItem(string name, string displayName, string description, object tag)
        {
            var sp = new StackPanel { Orientation = Orientation.Vertical };
            var tbName = new TextBlock { Text = displayName, FontWeight = FontWeights.Bold };
            var tbDescription = new TextBlock
            {
                Text = description,
                FontSize = 10,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4, 2, 0, 2)
            };
            sp.Children.Add(tbName);
            sp.Children.Add(tbDescription);

            return new ListBoxItem { Content = sp, Name = name, Tag = tag };
        }

        private void LbOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also catches the second SelectionChanged caused by the reset below: once
            // SelectedIndex is -1 the handler returns without raising anything.
            if (sender is not ListBox lb || lb.SelectedIndex == -1)
                return;
            // The tag is read before the selection is cleared, because clearing it re-enters this
            // handler.
            var selectedTag = ((ListBoxItem)e.AddedItems[0]).Tag;
            // Clearing the selection lets the user pick the same item again and still get an
            // event, since nothing stays selected.
            lb.SelectedIndex = -1;
            // A WriteBackFunction tag comes from the write-back tab and a string tag from any
            // expression tab. A tag of any other type raises nothing.
            switch (selectedTag)
            {
                case WriteBackFunction writeBackFunction:
                    WriteBackSelected?.Invoke(this, writeBackFunction);
                    break;
                case string function:
                    Selected?.Invoke(this, function);
                    break;
            }
        }

        /// <summary>
        /// Compares the combined length of the category lists with the number of ExpressionFunction
        /// values, for example 18 math + 13 logic + 14 modify + 28 get-value + 7 group = 80. If the
        /// two differ, it throws "Missed functions".
        /// </summary>
        private void Check()
        {
            if (GetAllFunctions().Count != Enum.GetValues(typeof(ExpressionFunction)).Length)
                throw new Exception("Missed functions");
            // GetDisplayName is called for each write-back value and the result is discarded, so
            // any exception it throws comes out of the constructor rather than later while the
            // tabs are filled.
            foreach (WriteBackFunction writeBackFunction in Enum.GetValues(typeof(WriteBackFunction)))
                _ = writeBackFunction.GetDisplayName();
        }

        /// <summary>
        /// Concatenates the categories in tab order: math, logic, modify, get-value, group. Used
        /// both for the completeness check and for the "all" tab.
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
