/*
 * Draws a preview bitmap of a Revit line pattern for WPF binding and lets the user pick another
 * pattern from a popup. Changes to LinePattern, Color or Scale, and any resize, all lead to
 * CreateLineTypeImage. That method renders the pattern's segments with System.Drawing, converts
 * the bitmap to a BitmapSource and raises PropertyChanged for LinePatternImage. LinePatternImage
 * builds the image lazily on first read. Clicking a LinePatternCustomControl in the popup copies
 * its wrapper into LinePattern, which redraws the preview and closes the popup.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using mprColorizer.Models;
using mprColorizer.Views.Converters;
using Color = System.Windows.Media.Color;
using Pen = System.Drawing.Pen;

namespace mprColorizer.Views.Controls
{
    public partial class LinePatternViewerControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty LinePatternProperty =
            DependencyProperty.RegisterAttached(
                "LinePattern", typeof(LinePatternElementWrapper), typeof(LinePatternViewerControl),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnLineTypeChanged)));

        /// <summary>
        /// Runs for any object the attached property is set on; objects that are not a viewer are
        /// ignored, and a viewer notifies listeners and rebuilds its image.
        /// </summary>
        private static void OnLineTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is LinePatternViewerControl data)) return;
            data.OnPropertyChanged("LinePatternElementWrapper");
            data.CreateLineTypeImage();
        }

        public LinePatternElementWrapper LinePattern
        {
            get => (LinePatternElementWrapper)GetValue(LinePatternProperty);
            set => SetValue(LinePatternProperty, value);
        }

        /// <summary>
        /// Defaults to 1; every change rebuilds the image through Regenerate.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(float),
            typeof(LinePatternViewerControl), new PropertyMetadata(1f, OnScaleChanged));
        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LinePatternViewerControl control)
                control.Regenerate();
        }
        public float Scale
        { 
            get => (float)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }
        
        /// <summary>
        /// Перформирует
        /// </summary>
        public void Regenerate()
        {
            CreateLineTypeImage();
        }


        public LinePatternViewerControl()
        {
            InitializeComponent();
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Resizing rebuilds the bitmap so its pixel size follows the control's current size.
            SizeChanged += OnSizeChanged;
            GotFocus += LinePatternViewerControl_GotFocus;
        }

        /// <summary>
        /// When the viewer takes focus inside a list, the enclosing ListBoxItem is deselected.
        /// </summary>
        private void LinePatternViewerControl_GotFocus(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            int i = 0;
            int depth = 20;
            // Checks the direct parent and at most 20 further ancestors, so a ListBoxItem nested
            // deeper than that is not found and nothing is deselected.
            while(parent != null && !(parent is ListBoxItem) && i < depth)
            {
                parent = VisualTreeHelper.GetParent(parent);
                i++;
            }
            ListBoxItem listItem = parent as ListBoxItem;
            if(listItem != null)
            {
                listItem.IsSelected = false;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Regenerate();
        }


        public BitmapSource LinePatternImage
        {
            get
            {
                // The first read renders the image; later reads return the cached bitmap until the
                // next rebuild replaces it.
                if (_lineTypeImg == null) CreateLineTypeImage();
                return _lineTypeImg;
            }
        }

        private BitmapSource _lineTypeImg;

        private void CreateLineTypeImage()
        {
            // Any failure below is caught and ignored, so _lineTypeImg keeps whatever image it
            // held before.
            try
            {
                // ActualWidth is 0 before layout and Width is NaN when unset; either case ends at
                // the fallback of 100, so an unmeasured control with no size gets a 100 x 30
                // bitmap.
                var width = ActualWidth == 0 ? Width : ActualWidth;
                width = width == 0 ? 100 : width == 0 ? Width : width;
                if (double.IsNaN(width)) width = 100;

                var height = ActualHeight == 0 ? Height : ActualHeight;
                height = height == 0 ? 30 : height == 0 ? Height : height;
                if (double.IsNaN(height)) height = 30;

                // Fractional sizes are truncated, so a width of 100.7 gives 100 pixels.
                var bitmap = new Bitmap((int)width, (int)height);

                // With no element, the image becomes the blank new bitmap and no change
                // notification is raised. A null LinePattern throws here instead, and the catch
                // keeps the previous image.
                if (LinePattern.LinePatternElement == null)
                {
                    _lineTypeImg = BitmapSourceConverter.ConvertFromImage(bitmap);
                    return;
                }

                LinePatternElement line = LinePattern.LinePatternElement;
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(System.Drawing.Color.Transparent);
                    LinePattern linePattern = line.GetLinePattern();
                    
                    double i = 0;
                    double scale = 3;
                    
                    // Transparent is replaced by black so that dashes stay visible.
                    var color = Color == Colors.Transparent ? Colors.Black : Color;
                    
                    var pen = new Pen(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
                    // The Length check keeps an empty pattern from looping forever; the outer
                    // while repeats the whole pattern until the width is filled.
                    var segments = linePattern.GetSegments().ToArray();
                    
                    while (i < width && segments.Length > 0)
                    {
                        foreach (var segment in segments)
                        {
                            // The segment length is multiplied by 3 and passed through FtToMm, and
                            // the result is used directly as a length in pixels.
                            var value = (segment.Length * scale).FtToMm();
                            // Dashes are drawn from i to i + value along the vertical middle;
                            // other segment types draw nothing and only advance i. For example,
                            // with width 100 and values of 10 for a dash and 5 for a space, the
                            // dashes cover 0-10, 15-25, 30-40 and so on until i reaches 100.
                            switch (segment.Type)
                            {
                                case LinePatternSegmentType.Dash:
                                    graphics.DrawLine(pen, (float) i, (float) height / 2, (float) (i + value),
                                        (float) height / 2);
                                    break;
                                // Dots are one pixel long and always black rather than Color, and
                                // they move i one extra pixel before value is added.
                                case LinePatternSegmentType.Dot:
                                    graphics.DrawLine(System.Drawing.Pens.Black, (float) i, (float) height / 2, (float) (i + 1),
                                        (float) height / 2);
                                    i++;
                                    break;
                            }

                            i += value;
                            // Leaving the foreach here also ends the while, because its condition
                            // i < width is then false.
                            if (i >= width)
                            {
                                break;
                            }
                        }
                    }
                }

                _lineTypeImg = BitmapSourceConverter.ConvertFromImage(bitmap);
                // Bindings on LinePatternImage pick up the newly built bitmap.
                OnPropertyChanged("LinePatternImage");
            }
            catch
            {
                // ignore
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shared by ColorProperty: a colour change redraws the image.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is LinePatternViewerControl data)) return;
            data.CreateLineTypeImage();
        }

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color),
            typeof(LinePatternViewerControl), new PropertyMetadata(Colors.Black, PropertyChangedCallback));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// The default collection is created once, in the metadata, so every viewer that never sets
        /// this property shares that same instance.
        /// </summary>
        public static readonly DependencyProperty LineTypeCollectionProperty =
            DependencyProperty.Register("LineTypeCollection", typeof(ObservableCollection<LinePatternElementWrapper>),
                typeof(LinePatternViewerControl),
                new PropertyMetadata(new ObservableCollection<LinePatternElementWrapper>()));

        public ObservableCollection<LinePatternElementWrapper> LineTypeCollection
        {
            get => (ObservableCollection<LinePatternElementWrapper>)GetValue(LineTypeCollectionProperty);
            set => SetValue(LineTypeCollectionProperty, value);
        }

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            "IsPopupOpen", typeof(bool), typeof(LinePatternViewerControl), new PropertyMetadata(false));

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        /// <summary>
        /// Only a LinePatternCustomControl sender counts; its wrapper becomes LinePattern, which
        /// redraws the preview through OnLineTypeChanged, and then the popup closes.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is LinePatternCustomControl selectedPattern)
            {
                LinePattern = selectedPattern.LinePattern;
                IsPopupOpen = false;
            }
        }

        /// <summary>
        /// Only left-button releases count. The toggle runs after a 50 ms await, which resumes on
        /// the UI thread, so the popup state flips only after the current mouse-up has finished.
        /// </summary>
        private async void MouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            await Task.Delay(50);

            IsPopupOpen = !IsPopupOpen;
            e.Handled = true;
        }
    }
}
