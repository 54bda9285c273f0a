#pragma warning disable 1591

namespace elmeVio.Views {
    using ModPlusAPI;
    using ModPlusAPI.DrawingControl.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// ReinforcementDataControl
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
    public partial class ReinforcementDataControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 22 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal elmeVio.Views.ReinforcementDataControl ThisControl;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid SetupGridCommon;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid SetupGridLongitudinalReinforcement;
        
        #line default
        #line hidden
        
        
        #line 85 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.ColumnDefinition FirstGroupImageColumnOne;
        
        #line default
        #line hidden
        
        
        #line 88 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.ColumnDefinition FirstGroupImageColumnTwo;
        
        #line default
        #line hidden
        
        
        #line 92 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Button BtEditSpaces;
        
        #line default
        #line hidden
        
        
        #line 307 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Primitives.Popup PopupEditSpaces;
        
        #line default
        #line hidden
        
        
        #line 356 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Border WorkingRebarCardImage;
        
        #line default
        #line hidden
        
        
        #line 361 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal ModPlusAPI.DrawingControl.Controls.DrawingControl WorkingRebarDrawingControl;
        
        #line default
        #line hidden
        
        
        #line 370 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid SetupGridLongitudinalJoints;
        
        #line default
        #line hidden
        
        
        #line 421 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.ComboBox CbJointsMiddleLargeDifference;
        
        #line default
        #line hidden
        
        
        #line 436 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.ComboBox CbJointsTop;
        
        #line default
        #line hidden
        
        
        #line 446 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid SetupGridPlateJoints;
        
        #line default
        #line hidden
        
        
        #line 538 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid GridPlateJointsRadiusAnchoring;
        
        #line default
        #line hidden
        
        
        #line 542 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Canvas ByMiddleWallsImgAnchoringWithBigBend;
        
        #line default
        #line hidden
        
        
        #line 608 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.TextBlock ByMiddleWallsTbRebarInPlateDeep1;
        
        #line default
        #line hidden
        
        
        #line 619 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.TextBlock ByMiddleWallsTbPlateThickness1;
        
        #line default
        #line hidden
        
        
        #line 632 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Canvas ByMiddleWallsImgAnchoringWithStandardBend;
        
        #line default
        #line hidden
        
        
        #line 687 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.TextBlock ByMiddleWallsTbRebarInPlateDeep2;
        
        #line default
        #line hidden
        
        
        #line 698 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.TextBlock ByMiddleWallsTbPlateThickness2;
        
        #line default
        #line hidden
        
        
        #line 730 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid SetupGridTransverseLayout;
        
        #line default
        #line hidden
        
        
        #line 733 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Grid SetupGridTransverseTypes;
        
        #line default
        #line hidden
        
        
        #line 740 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.ColumnDefinition FourGroupMiddleColumn;
        
        #line default
        #line hidden
        
        
        #line 741 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.ColumnDefinition FourGroupImageColumn;
        
        #line default
        #line hidden
        
        
        #line 775 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.StackPanel StkHorizontalTransverseShapeDefinitions;
        
        #line default
        #line hidden
        
        
        #line 859 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.StackPanel StkCircleTransverseShapeDefinitions;
        
        #line default
        #line hidden
        
        
        #line 995 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.StackPanel StkVerticalTransverseShapeDefinitionsVisibility;
        
        #line default
        #line hidden
        
        
        #line 1046 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal System.Windows.Controls.Border TransverseRebarCardImage;
        
        #line default
        #line hidden
        
        
        #line 1051 "..\..\..\..\Views\ReinforcementDataControl.xaml"
        internal ModPlusAPI.DrawingControl.Controls.DrawingControl TransverseRebarDrawingControl;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/elmeVio_2023;component/views/reinforcementdatacontrol.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ThisControl = ((elmeVio.Views.ReinforcementDataControl)(target));
            return;
            case 2:
            this.SetupGridCommon = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.SetupGridLongitudinalReinforcement = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.FirstGroupImageColumnOne = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 5:
            this.FirstGroupImageColumnTwo = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 6:
            this.BtEditSpaces = ((System.Windows.Controls.Button)(target));
            
            #line 93 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.BtEditSpaces.Click += new System.Windows.RoutedEventHandler(this.BtEditSpaces_OnClick);
            
            #line default
            #line hidden
            return;
            case 7:
            this.PopupEditSpaces = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 8:
            
            #line 311 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CloseEditSpacesPopupButton_OnClick);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 322 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CloseEditSpacesPopupButton_OnClick);
            
            #line default
            #line hidden
            return;
            case 10:
            this.WorkingRebarCardImage = ((System.Windows.Controls.Border)(target));
            
            #line 356 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.WorkingRebarCardImage.MouseEnter += new System.Windows.Input.MouseEventHandler(this.WorkingRebarCardImage_OnMouseEnter);
            
            #line default
            #line hidden
            
            #line 358 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.WorkingRebarCardImage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.WorkingRebarCardImage_OnMouseLeave);
            
            #line default
            #line hidden
            return;
            case 11:
            this.WorkingRebarDrawingControl = ((ModPlusAPI.DrawingControl.Controls.DrawingControl)(target));
            
            #line 363 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.WorkingRebarDrawingControl.SizeChanged += new System.Windows.SizeChangedEventHandler(this.WorkingRebarDrawingControl_OnSizeChanged);
            
            #line default
            #line hidden
            return;
            case 12:
            this.SetupGridLongitudinalJoints = ((System.Windows.Controls.Grid)(target));
            return;
            case 13:
            this.CbJointsMiddleLargeDifference = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 14:
            this.CbJointsTop = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 15:
            this.SetupGridPlateJoints = ((System.Windows.Controls.Grid)(target));
            return;
            case 16:
            
            #line 459 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CbByMiddleWallsJointsType_OnSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 17:
            this.GridPlateJointsRadiusAnchoring = ((System.Windows.Controls.Grid)(target));
            return;
            case 18:
            this.ByMiddleWallsImgAnchoringWithBigBend = ((System.Windows.Controls.Canvas)(target));
            return;
            case 19:
            this.ByMiddleWallsTbRebarInPlateDeep1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.ByMiddleWallsTbPlateThickness1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 21:
            this.ByMiddleWallsImgAnchoringWithStandardBend = ((System.Windows.Controls.Canvas)(target));
            return;
            case 22:
            this.ByMiddleWallsTbRebarInPlateDeep2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 23:
            this.ByMiddleWallsTbPlateThickness2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.SetupGridTransverseLayout = ((System.Windows.Controls.Grid)(target));
            return;
            case 25:
            this.SetupGridTransverseTypes = ((System.Windows.Controls.Grid)(target));
            return;
            case 26:
            this.FourGroupMiddleColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 27:
            this.FourGroupImageColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 28:
            this.StkHorizontalTransverseShapeDefinitions = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 29:
            this.StkCircleTransverseShapeDefinitions = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 30:
            this.StkVerticalTransverseShapeDefinitionsVisibility = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 31:
            this.TransverseRebarCardImage = ((System.Windows.Controls.Border)(target));
            
            #line 1046 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.TransverseRebarCardImage.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TransverseRebarCardImage_OnMouseEnter);
            
            #line default
            #line hidden
            
            #line 1048 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.TransverseRebarCardImage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TransverseRebarCardImage_OnMouseLeave);
            
            #line default
            #line hidden
            return;
            case 32:
            this.TransverseRebarDrawingControl = ((ModPlusAPI.DrawingControl.Controls.DrawingControl)(target));
            
            #line 1053 "..\..\..\..\Views\ReinforcementDataControl.xaml"
            this.TransverseRebarDrawingControl.SizeChanged += new System.Windows.SizeChangedEventHandler(this.TransverseRebarDrawingControl_OnSizeChanged);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
