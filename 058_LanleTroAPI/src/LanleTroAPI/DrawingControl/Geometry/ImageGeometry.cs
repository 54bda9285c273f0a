/*
 * Draws a bitmap stretched over a rectangle and can hold that rectangle to the bitmap's
 * width-to-height ratio. The rectangle's two stored corners, _firstPoint and _secondPoint, come
 * from the base Rectangle. Each path that can resize the rectangle while the ratio flag is on
 * (interactive second-point input, corner property edits and switching the flag on) runs the span
 * between an anchor and the new point through CalculateMaxSize. It then places the corner at the
 * fitted size in the same direction from the anchor. Side-point edits are refused while the flag
 * is on.
 */
namespace ModPlusAPI.DrawingControl.Geometry
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Enums;
    using Interfaces;

    public class ImageGeometry : Rectangle
    {
        private readonly BitmapImage _image;

        //Input points
        public ImageGeometry(BitmapImage image, Point botLeftPoint, Point topRightPoint, bool keepSidesRatio)
            : this(image, keepSidesRatio)
        {
            _firstPoint = botLeftPoint;
            _secondPoint = topRightPoint;
            _initializeState = RectangleInitializeState.Initialized;
        }

        //Input points
        public ImageGeometry(BitmapImage image, Point botLeftPoint, bool keepSidesRatio)
            : this(image, keepSidesRatio)
        {
            _firstPoint = botLeftPoint;
            _secondPoint = botLeftPoint;
            // With a missing or zero-sized image both points stay equal, so the rectangle starts
            // with zero size. Otherwise the image's own size fixes the second corner, e.g. a
            // 200x100 image at (10,10) gives (210,110).
            if (_image != null && MathUtils.DGT(_image.Width, 0) && MathUtils.DGT(_image.Height, 0))
            {
                _secondPoint.X += _image.Width;
                _secondPoint.Y += _image.Height;
            }
            _initializeState = RectangleInitializeState.Initialized;
        }

        private bool _keepSidesRatio = false;

        /// <summary>
        /// The point-taking constructors chain here so that _image and the ratio flag are set
        /// before they fill in the corners.
        /// </summary>
        public ImageGeometry(
            BitmapImage image,
            bool keepSidesRatio)
        {
            _image = image;
            _keepSidesRatio = keepSidesRatio;
        }

        /// <summary>
        /// This string is both the label shown to the user and the key that GetPropertyValue and
        /// SetPropertyValue compare against.
        /// </summary>
        public static string PropKeepSidesRatio => "Keep sides ratio";

        public bool KeepSidesRatio
        {
            get => _keepSidesRatio;
            // Setting the flag here does not rescale the rectangle, unlike setting it through
            // SetPropertyValue.
            set
            {
                if (value != _keepSidesRatio)
                {
                    _keepSidesRatio = value;
                }
            }
        }

        public override List<string> GetDisplayProperties()
        {
            var result = base.GetDisplayProperties() ?? new List<string>();
            result.Add(PropKeepSidesRatio);
            return result;
        }

        public override List<string> GetDisplayGeometryProperties()
        {
            // The geometry property list is limited to the ratio flag and the top-left and
            // bottom-right coordinates.
            return new List<string>() { PropKeepSidesRatio, PropTopLeftPointX, PropTopLeftPointY, PropBotRightPointX, PropBotRightPointY };
        }

        protected override IGeometry CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The clone is built from the corner points, not from _firstPoint and _secondPoint
            // directly, and shares the same BitmapImage instance.
            var clone = new ImageGeometry(_image, BotLeftPoint, TopRightPoint, KeepSidesRatio);

            clone.CopyProperties(this);

            oldToNewGeometryMap?.Add(this, clone);

            return clone;
        }

        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            // With the ratio flag on, the method returns only the four corners (ids 1 to 4) and
            // the centre (id 9, the midpoint of the diagonal). No side grips are offered, so the
            // rectangle cannot be stretched along one axis.
            if (!_keepSidesRatio)
                return base.GetGripPoints();

            // Left bot side = First point
            GetPoints(out var leftBot, out var leftTop, out var rightTop, out var rightBot);

            var dResult = new Dictionary<IGeometryGripPoint, Point>
            {
                [new GeometryGripPoint(GeometryGuid, 1)] = leftBot,
                [new GeometryGripPoint(GeometryGuid, 2)] = leftTop,
                [new GeometryGripPoint(GeometryGuid, 3)] = rightTop,
                [new GeometryGripPoint(GeometryGuid, 4)] = rightBot,
                [new GeometryGripPoint(GeometryGuid, 9)] = leftBot + ((rightTop - leftBot) / 2)
            };
            return dResult;
        }

        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            var sp = globalPoint;
            if (_keepSidesRatio)
            {
                // Only the second corner is adjusted, during interactive creation. The point is
                // moved to the largest image-shaped box that fits between the first point and the
                // cursor, keeping the cursor's direction. Example: a 200x100 image with the cursor
                // 50 right and 40 up gives rates 0.25 and 0.4, so the point lands 50 right and 25
                // up.
                if (_initializeState == RectangleInitializeState.SetSecondPoint)
                {
                    double height = System.Math.Abs(sp.Y - _firstPoint.Y);
                    double width = System.Math.Abs(sp.X - _firstPoint.X);

                    // A missing or zero-sized image rejects the point without calling the base.
                    if (!CalculateMaxSize(height, width, out var resHeight, out var resWidth))
                        return false;

                    if (MathUtils.DGE(sp.Y, _firstPoint.Y))
                        sp.Y = _firstPoint.Y + resHeight;
                    else
                        sp.Y = _firstPoint.Y - resHeight;
                    if (MathUtils.DGE(sp.X, _firstPoint.X))
                        sp.X = _firstPoint.X + resWidth;
                    else
                        sp.X = _firstPoint.X - resWidth;
                }
            }
            return base.SetPoint(sp, bInit, drawingInfo, geomUnderPnt);
        }

        public override object GetPropertyValue(string strPropertySystemName)
        {
            if (strPropertySystemName == PropKeepSidesRatio)
                return _keepSidesRatio;
            return base.GetPropertyValue(strPropertySystemName);
        }

        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, ModPlusAPI.DrawingControl.Interfaces.IDrawingInfo drawingInfo, ModPlusAPI.DrawingControl.Interfaces.IGeometry relatedGeometry)
        {
            // The centre move goes straight to the base implementation, because a move keeps the
            // size and needs no ratio fitting.
            if (strPropertySystemName == PropCenterPoint)
            {
                //Использую базовый метод, потому что необходимо игнорировать пропорции
                return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
            }

            if (strPropertySystemName == PropKeepSidesRatio)
            {
                try
                {
                    // Turning the flag on fits the rectangle inside its current bounds, anchored
                    // at the bottom-left corner. If the conversion throws, execution falls through
                    // to the general path below with the original value.
                    _keepSidesRatio = System.Convert.ToBoolean(propertyValue);
                    if (_keepSidesRatio)
                    {
                        // Left bot side = First point
                        var leftBot = BotLeftPoint;
                        var rightTop = TopRightPoint;

                        double height = System.Math.Abs(rightTop.Y - leftBot.Y);
                        double width = System.Math.Abs(rightTop.X - leftBot.X);

                        if (!CalculateMaxSize(height, width, out var resHeight, out var resWidth))
                            return false;

                        if (MathUtils.DGE(rightTop.Y, leftBot.Y))
                            rightTop.Y = leftBot.Y + resHeight;
                        else
                            rightTop.Y = leftBot.Y - resHeight;
                        if (MathUtils.DGE(rightTop.X, leftBot.X))
                            rightTop.X = leftBot.X + resWidth;
                        else
                            rightTop.X = leftBot.X - resWidth;
                        // Both corners are reassigned, so after this the bottom-left corner is the
                        // first point.
                        _firstPoint = leftBot;
                        _secondPoint = rightTop;
                    }
                    return true;
                }
                catch
                {
                }
            }

            object value = propertyValue;
            if (_keepSidesRatio)
            {
                if (strPropertySystemName == PropTopLeftPoint ||
                    strPropertySystemName == PropTopRightPoint ||
                    strPropertySystemName == PropBotRightPoint ||
                    strPropertySystemName == PropBotLeftPoint)
                {
                    Point sp;
                    if (propertyValue is Point point)
                        sp = point;
                    else
                        return false;

                    //при задании индивидуальный координат для каждой грани/угла прямоугольника, надо
                    //чтоб не трогалась установленная точка при вычислении пропорционального увеличения противоположной грани/угла
                    //поэтому когда Rectangle.DontChangeFirstPoint = true, то первую точку не трогаем
                    Point pnt = _firstPoint;
                    if (!DontChangeFirstPoint)
                    {
                        if (strPropertySystemName == PropTopLeftPoint)
                            pnt = BotRightPoint;
                        else if (strPropertySystemName == PropTopRightPoint)
                            pnt = BotLeftPoint;
                        else if (strPropertySystemName == PropBotRightPoint)
                            pnt = TopLeftPoint;
                        else if (strPropertySystemName == PropBotLeftPoint)
                            pnt = TopRightPoint;
                    }

                    var height = System.Math.Abs(sp.Y - pnt.Y);
                    var width = System.Math.Abs(sp.X - pnt.X);

                    if (!CalculateMaxSize(height, width, out var resHeight, out var resWidth))
                        return false;

                    // The anchor becomes the first point, so the base treats the edited corner as
                    // the second point relative to it.
                    if (!DontChangeFirstPoint)
                        _firstPoint = pnt;
                    if (MathUtils.DGE(sp.Y, pnt.Y))
                        sp.Y = pnt.Y + resHeight;
                    else
                        sp.Y = pnt.Y - resHeight;
                    if (MathUtils.DGE(sp.X, pnt.X))
                        sp.X = pnt.X + resWidth;
                    else
                        sp.X = pnt.X - resWidth;

                    value = sp;
                }
                else if (
                    strPropertySystemName == PropTopSidePoint ||
                    strPropertySystemName == PropRightSidePoint ||
                    strPropertySystemName == PropBotSidePoint ||
                    strPropertySystemName == PropLeftSidePoint)
                {
                    // Side points would change one dimension alone and break the ratio, so they
                    // are rejected.
                    return false;
                }
            }
            return base.SetPropertyValue(strPropertySystemName, value, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        public override void Draw(ModPlusAPI.DrawingControl.Interfaces.ICoordinateSystem cs, ModPlusAPI.DrawingControl.Interfaces.ISelectionDisplayParameters selectionParameters, System.Windows.Media.DrawingContext dc)
        {
            if (cs == null)
                return;
            if (dc == null)
                return;

            var sp = cs.GetLocalPoint(_firstPoint);
            var ep = cs.GetLocalPoint(_secondPoint);
            // The image is stretched to the rectangle spanned by the two points in local
            // coordinates, whatever their order.
            dc.DrawImage(_image, new Rect(sp, ep));

            // при выделении
            if (selectionParameters != null && MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
            {
                // A transparent stroke draws nothing visible. It still belongs to the drawing, so
                // it widens the area around the image that WPF hit-testing covers by the hover
                // distance.
                var pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent), BorderThickness + selectionParameters.MouseHoverDistance);
                dc.DrawRectangle(null, pen, new Rect(sp, ep));
            }
        }

        /// <summary>
        /// The method scales the image uniformly by the smaller of the two available-to-image
        /// ratios, so the result fits both limits. It returns false only when there is no usable
        /// image. A zero or negative available side returns true with both sizes 0, which collapses
        /// the fitted corner onto its anchor.
        /// </summary>
        private bool CalculateMaxSize(double availableHeight, double availableWidth, out double height, out double width)
        {
            height = 0;
            width = 0;

            if (_image == null || MathUtils.DLE(_image.Width, 0) || MathUtils.DLE(_image.Height, 0))
            {
                return false;
            }

            if (MathUtils.DLE(availableWidth, 0) || MathUtils.DLE(availableHeight, 0))
                return true;

            var maxWidthRate = availableWidth / _image.Width;
            var maxHeightRate = availableHeight / _image.Height;
            var rate = maxWidthRate;
            // Example: 300 by 60 available for a 200x100 image gives rates 1.5 and 0.6. The rate
            // is 0.6, so the result is width 120 and height 60.
            if (MathUtils.DLT(maxHeightRate, rate))
                rate = maxHeightRate;

            height = rate * _image.Height;
            width = rate * _image.Width;

            return true;
        }
    }
}
