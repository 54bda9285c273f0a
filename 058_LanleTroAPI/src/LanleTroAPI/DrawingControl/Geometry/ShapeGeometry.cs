/*
 * Abstract base for shapes that have a border with a color, thickness and optional dash pattern,
 * added to the string-keyed property system inherited from BaseGeometry. GetDisplayProperties,
 * GetPropertyValue and SetPropertyValue handle the three border names here and pass every other
 * name to the base class. The public SetPropertyValue checks the read-only state, stores the value
 * through a private overload that also parses strings, and raises change notification only if the
 * value was stored. GetBorderPen builds a drawing pen from the stored values, swapping in
 * selection or hover styling when display parameters are supplied.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Geometry
{
    /// <inheritdoc />
    public abstract class ShapeGeometry : BaseGeometry, IShapeGeometry
    {
        /// <summary>
        /// Системное имя свойства "Цвет границы"
        /// </summary>
        public static string PropBorderColor => "Border color";

        /// <summary>
        /// Системное имя свойства "Толщина границы"
        /// </summary>
        public static string PropBorderThickness => "Border thickness";

        /// <summary>
        /// Системное имя свойства "Пунктир границы"
        /// </summary>
        public static string PropStrokeDashArr => "Stroke dash array";

        /// <summary>
        /// Defaults are a black border 2.0 units thick; a null dash array means a solid line.
        /// </summary>
        private Color _borderColor = Colors.Black;
        private double _borderThickness = 2.0;
        private DoubleCollection _strokeDashArray;

        /// <inheritdoc />
        protected ShapeGeometry()
        {
            Name = "ShapeGeometry";
        }

        /// <inheritdoc />
        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                // The typed setters only assign and never call OnPropertyChanged; notification
                // comes only through SetPropertyValue.
                if (!value.Equals(_borderColor))
                    _borderColor = value;
            }
        }

        /// <inheritdoc />
        public double BorderThickness
        {
            get => _borderThickness;
            set
            {
                // Changes under 0.00001 are ignored, so setting 2.000005 over 2.0 keeps 2.0.
                if (Math.Abs(value - _borderThickness) > 0.00001)
                    _borderThickness = value;
            }
        }

        /// <inheritdoc />
        public DoubleCollection StrokeDashArray
        {
            get => _strokeDashArray;
            set
            {
                // The static object.Equals handles null on either side, so clearing or setting
                // from null works.
                if (!Equals(value, _strokeDashArray))
                    _strokeDashArray = value;
            }
        }

        /// <inheritdoc />
        protected override void CopyProperties(BaseGeometry geometry)
        {
            // Base properties are copied first; the border values are copied only when the source
            // is also a ShapeGeometry, and the dash array collection is shared by reference, not
            // cloned.
            base.CopyProperties(geometry);
            if (geometry is ShapeGeometry geom)
            {
                BorderColor = geom.BorderColor;
                BorderThickness = geom.BorderThickness;
                StrokeDashArray = geom.StrokeDashArray;
            }
        }

        /// <inheritdoc />
        public override List<string> GetDisplayProperties()
        {
            // The base may return null, so a new list is used; the border names always follow the
            // base names.
            var lst = base.GetDisplayProperties() ?? new List<string>();
            lst.Add(PropBorderColor);
            lst.Add(PropBorderThickness);
            lst.Add(PropStrokeDashArr);
            return lst;
        }

        /// <inheritdoc />
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // Names are matched by exact, case-sensitive string equality; the raw field values are
            // returned.
            if (PropBorderColor == strPropertySystemName)
                return _borderColor;
            if (PropBorderThickness == strPropertySystemName)
                return _borderThickness;
            if (PropStrokeDashArr == strPropertySystemName)
                return _strokeDashArray;
            return base.GetPropertyValue(strPropertySystemName);
        }

        /// <inheritdoc />
        public override bool SetPropertyValue(
            string strPropertySystemName,
            object propertyValue,
            bool bNotifyPropertyChanged,
            IDrawingInfo drawingInfo,
            IGeometry relatedGeometry)
        {
            // A read-only geometry rejects every change except to the read-only flag itself, so it
            // can still be unlocked.
            if (IsReadOnly && PropReadonly != strPropertySystemName)
                return false;

            if (PropBorderColor == strPropertySystemName
                || PropBorderThickness == strPropertySystemName
                || PropStrokeDashArr == strPropertySystemName)
            {
                // relatedGeometry is not passed on for the border properties; notification fires
                // only when the value was stored and the caller asked for it.
                var bResult = SetPropertyValue(strPropertySystemName, propertyValue, drawingInfo);
                if (bResult && bNotifyPropertyChanged)
                    OnPropertyChanged(strPropertySystemName);
                return bResult;
            }

            return base.SetPropertyValue(
                strPropertySystemName,
                propertyValue,
                bNotifyPropertyChanged,
                drawingInfo,
                relatedGeometry);
        }

        /// <summary>
        /// Получить перо для отрисовки
        /// </summary>
        /// <param name="sdp">Параметры отображения</param>
        protected Pen GetBorderPen(ISelectionDisplayParameters sdp)
        {
            var color = BorderColor;
            double thickness = BorderThickness;

            if (sdp != null)
            {
                // Selection takes precedence over mouse hover; with no display parameters the
                // geometry's own border is used.
                if (IsSelected)
                {
                    color = sdp.SelectedGeometryBorderColor;
                    thickness = sdp.SelectedGeometryBorderThickness;
                }
                else if (IsMouseHover)
                {
                    color = sdp.MouseHoverGeometryBorderColor;
                    thickness = sdp.MouseHoverGeometryBorderThickness;
                }
            }

            var pen = new Pen(new SolidColorBrush(color), thickness);
            if (StrokeDashArray != null)
            {
                // The dash pattern starts at offset 0; WPF scales dash lengths by the pen
                // thickness.
                pen.DashStyle = new DashStyle(StrokeDashArray, 0);
            }

            return pen;
        }

        /// <summary>
        /// Returns true only when a value was stored; on any conversion failure the field keeps its
        /// previous value. drawingInfo is not used.
        /// </summary>
        private bool SetPropertyValue(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo)
        {
            if (PropBorderColor == strPropertySystemName)
            {
                if (propertyValue is Color cl)
                {
                    _borderColor = cl;
                    return true;
                }

                // Strings go through the WPF ColorConverter, so names such as "Red" or hex such as
                // "#FF0000" are accepted.
                if (propertyValue is string strColor)
                {
                    if (!string.IsNullOrEmpty(strColor))
                    {
                        try
                        {
                            _borderColor = (Color)ColorConverter.ConvertFromString(strColor);
                            return true;
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
            else if (PropBorderThickness == strPropertySystemName)
            {
                try
                {
                    // Accepts numbers or numeric strings; strings are parsed with the current
                    // culture.
                    _borderThickness = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                    // ignore
                }
            }
            else if (PropStrokeDashArr == strPropertySystemName)
            {
                if (propertyValue is DoubleCollection dblCollection)
                {
                    _strokeDashArray = dblCollection;
                    return true;
                }

                if (propertyValue is string str)
                {
                    try
                    {
                        // Entries may be separated by commas or spaces, so "4,2" or "4 2" gives
                        // {4, 2}; if any part fails to parse, the whole value is rejected.
                        var splitted = str.Split(new[] { ',', ' ' });
                        var dblArr = Array.ConvertAll(splitted, double.Parse);
                        _strokeDashArray = new DoubleCollection(dblArr);
                        return true;
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }

            // Reached for an unrecognized name or a value of a type that cannot be converted.
            return false;
        }
    }
}
