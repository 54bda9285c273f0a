/*
 * Draws a temporary line segment in Revit views through the DirectContext3D service, as a preview
 * from the first point to the cursor. The caller sets BasePoint and keeps moving NextPoint. For
 * each view, Revit asks CanExecute, and when the answer is true it takes the bounding box and
 * calls RenderScene. RenderScene builds fresh vertex and index buffers for one line on every call
 * and flushes them.
 */
namespace mprDimByLine.ExternalGraphics
{
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.DirectContext3D;
    using Autodesk.Revit.DB.ExternalService;

    /// <summary>
    /// Рисует в видах документа линию от базовой точки до следующей
    /// </summary>
    public class LineDrawingServer : IDirectContext3DServer
    {
        /// <summary>
        /// A new id per instance keeps each server distinct to the service.
        /// </summary>
        private readonly Guid _serverId = Guid.NewGuid();
        private readonly Document _document;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineDrawingServer"/> class.
        /// </summary>
        public LineDrawingServer(Document document)
        {
            // CanExecute compares views against this document, so the line appears only in its
            // views.
            _document = document;
        }

        /// <summary>
        /// Начало линии
        /// </summary>
        public XYZ BasePoint { get; set; }

        /// <summary>
        /// Конец линии
        /// </summary>
        public XYZ NextPoint { get; set; }

        /// <inheritdoc />
        public Guid GetServerId() => _serverId;

        /// <inheritdoc />
        public ExternalServiceId GetServiceId() => ExternalServices.BuiltInExternalServices.DirectContext3DService;

        /// <inheritdoc />
        public string GetName() => "mprDimByLine.LineJig";

        /// <inheritdoc />
        public string GetVendorId() => ModPlusConnector.Instance.Name;

        /// <inheritdoc />
        public string GetDescription() => "The line from the first point to the cursor";

        /// <inheritdoc />
        public string GetApplicationId() => string.Empty;

        /// <inheritdoc />
        public string GetSourceId() => string.Empty;

        /// <inheritdoc />
        public bool UsesHandles() => false;

        /// <inheritdoc />
        public bool CanExecute(View dBView) =>
            dBView.Document.Equals(_document) && BasePoint != null && NextPoint != null && !BasePoint.IsAlmostEqualTo(NextPoint);

        /// <inheritdoc />
        public Outline GetBoundingBox(View dBView) => new Outline(
            new XYZ(Math.Min(BasePoint.X, NextPoint.X), Math.Min(BasePoint.Y, NextPoint.Y), Math.Min(BasePoint.Z, NextPoint.Z)),
            new XYZ(Math.Max(BasePoint.X, NextPoint.X), Math.Max(BasePoint.Y, NextPoint.Y), Math.Max(BasePoint.Z, NextPoint.Z)));

        /// <inheritdoc />
        public bool UseInTransparentPass(View dBView) => false;

        /// <inheritdoc />
        public void RenderScene(View dBView, DisplayStyle displayStyle)
        {
            // RenderScene runs only after CanExecute returned true, so both points are set and
            // differ; the buffer holds two position-coloured vertices, measured in floats.
            var vertexSize = 2 * VertexPositionColored.GetSizeInFloats();
            var vertexBuffer = new VertexBuffer(vertexSize);
            vertexBuffer.Map(vertexSize);
            // Opaque blue: red 0, green 0, blue 255 and transparency 0.
            var color = new ColorWithTransparency(0, 0, 255, 0);
            var vertexStream = vertexBuffer.GetVertexStreamPositionColored();
            // Vertex 0 is the base point and vertex 1 the moving point; the index line below
            // refers to them by these positions.
            vertexStream.AddVertex(new VertexPositionColored(BasePoint, color));
            vertexStream.AddVertex(new VertexPositionColored(NextPoint, color));
            // Buffers are unmapped before they are flushed.
            vertexBuffer.Unmap();

            // One line needs two short indices.
            var indexSize = IndexLine.GetSizeInShortInts();
            var indexBuffer = new IndexBuffer(indexSize);
            indexBuffer.Map(indexSize);
            indexBuffer.GetIndexStreamLine().AddLine(new IndexLine(0, 1));
            indexBuffer.Unmap();

            // Draws 2 vertices with the index count, the position-colour format and effect, as
            // line-list primitives, starting at index 0 with one primitive.
            DrawContext.FlushBuffer(
                vertexBuffer,
                2,
                indexBuffer,
                indexSize,
                new VertexFormat(VertexFormatBits.PositionColored),
                new EffectInstance(VertexFormatBits.PositionColored),
                PrimitiveType.LineList,
                0,
                1);
        }
    }
}
