namespace mprDimByLine.ExternalGraphics
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExternalService;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Линия от базовой точки до курсора на активном виде, пока пользователь указывает вторую точку. Рисует ее
    /// <see cref="LineDrawingServer"/>; положение курсора переводится в точку модели по углам видимой области
    /// вида
    /// </summary>
    public sealed class LineJig : IDisposable
    {
        private readonly UIApplication _uiApplication;
        private readonly DispatcherTimer _timer;
        private bool _isDrawing;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineJig"/> class.
        /// </summary>
        public LineJig(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            DrawingServer = new LineDrawingServer(uiApplication.ActiveUIDocument.Document);
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            _timer.Tick += (sender, args) => FollowCursor();
        }

        /// <summary>
        /// Сервер, рисующий линию
        /// </summary>
        public LineDrawingServer DrawingServer { get; }

        /// <summary>
        /// Начать показ линии: сервер подключается к Revit, конец линии следует за курсором
        /// </summary>
        public void DrawJig()
        {
            var service = GetService();
            service.AddServer(DrawingServer);
            var activeServerIds = service.GetActiveServerIds();
            activeServerIds.Add(DrawingServer.GetServerId());
            service.SetActiveServers(activeServerIds);
            _isDrawing = true;
            _timer.Start();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _timer.Stop();
            if (!_isDrawing)
                return;
            _isDrawing = false;
            GetService().RemoveServer(DrawingServer.GetServerId());
            _uiApplication.ActiveUIDocument?.RefreshActiveView();
        }

        private static MultiServerService GetService() =>
            (MultiServerService)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);

        private void FollowCursor()
        {
            var uiDocument = _uiApplication.ActiveUIDocument;
            var view = uiDocument?.ActiveView;
            var uiView = view == null ? null : uiDocument.GetOpenUIViews().FirstOrDefault(v => v.ViewId == view.Id);
            if (uiView == null || DrawingServer.BasePoint == null || !GetCursorPos(out var cursor))
                return;

            // the visible area's corners (bottom left, top right) stand at the window's corners
            var rectangle = uiView.GetWindowRectangle();
            var corners = uiView.GetZoomCorners();
            var diagonal = corners[1] - corners[0];
            var x = (double)(cursor.X - rectangle.Left) / (rectangle.Right - rectangle.Left);
            var y = (double)(rectangle.Bottom - cursor.Y) / (rectangle.Bottom - rectangle.Top);
            var point = corners[0] +
                        (view.RightDirection * diagonal.DotProduct(view.RightDirection) * x) +
                        (view.UpDirection * diagonal.DotProduct(view.UpDirection) * y);

            // on the plane of the base point across the view direction
            DrawingServer.NextPoint = point - (view.ViewDirection * (point - DrawingServer.BasePoint).DotProduct(view.ViewDirection));
            uiDocument.RefreshActiveView();
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out CursorPoint point);

        [StructLayout(LayoutKind.Sequential)]
        private struct CursorPoint
        {
            public int X;
            public int Y;
        }
    }
}
