// Stand-in of the Revit API for running the add-ins here: the servers that draw transient graphics in a view
// (DirectContext3D) and the buffers they fill. There is no screen here: a flushed buffer is drawn nowhere.
using System.Collections.Generic;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB
{
    public class ColorWithTransparency
    {
        public ColorWithTransparency(uint red, uint green, uint blue, uint transparency)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Transparency = transparency;
        }

        public uint Red { get; }

        public uint Green { get; }

        public uint Blue { get; }

        public uint Transparency { get; }
    }
}

namespace Autodesk.Revit.DB.DirectContext3D
{
    public interface IDirectContext3DServer : IExternalServer
    {
        string GetApplicationId();

        string GetSourceId();

        bool UsesHandles();

        bool CanExecute(View dBView);

        Outline GetBoundingBox(View dBView);

        bool UseInTransparentPass(View dBView);

        void RenderScene(View dBView, DisplayStyle displayStyle);
    }

    public enum VertexFormatBits
    {
        Position = 1,
        PositionColored = 3,
    }

    public enum PrimitiveType
    {
        PointList,
        LineList,
        TriangleList,
    }

    public class VertexFormat
    {
        public VertexFormat(VertexFormatBits vertexFormatBits) => VertexFormatBits = vertexFormatBits;

        public VertexFormatBits VertexFormatBits { get; }
    }

    public class EffectInstance
    {
        public EffectInstance(VertexFormatBits vertexFormatBits) => VertexFormatBits = vertexFormatBits;

        public VertexFormatBits VertexFormatBits { get; }
    }

    public class VertexPositionColored
    {
        public VertexPositionColored(XYZ position, ColorWithTransparency color)
        {
            Position = position;
            Color = color;
        }

        public XYZ Position { get; }

        public ColorWithTransparency Color { get; }

        /// <summary>Three coordinates and the packed colour.</summary>
        public static int GetSizeInFloats() => 4;
    }

    public class IndexLine
    {
        public IndexLine(int index0, int index1)
        {
            Index0 = index0;
            Index1 = index1;
        }

        public int Index0 { get; }

        public int Index1 { get; }

        public static int GetSizeInShortInts() => 2;
    }

    public class VertexStreamPositionColored
    {
        internal readonly List<VertexPositionColored> Vertices = new List<VertexPositionColored>();

        public void AddVertex(VertexPositionColored vertexPositionColored) => Vertices.Add(vertexPositionColored);
    }

    public class IndexStreamLine
    {
        internal readonly List<IndexLine> Lines = new List<IndexLine>();

        public void AddLine(IndexLine indexLine) => Lines.Add(indexLine);
    }

    public class VertexBuffer
    {
        private readonly VertexStreamPositionColored _stream = new VertexStreamPositionColored();

        public VertexBuffer(int sizeInFloats) => SizeInFloats = sizeInFloats;

        public int SizeInFloats { get; }

        /// <summary>
        /// Map and Unmap do nothing and the size is ignored here, so the stream can be written at
        /// any time and takes any number of vertices; in Revit the buffer must be mapped before its
        /// stream is written.
        /// </summary>
        public void Map(int sizeInFloats)
        {
        }

        public void Unmap()
        {
        }

        public VertexStreamPositionColored GetVertexStreamPositionColored() => _stream;
    }

    public class IndexBuffer
    {
        private readonly IndexStreamLine _stream = new IndexStreamLine();

        public IndexBuffer(int sizeInShortInts) => SizeInShortInts = sizeInShortInts;

        public int SizeInShortInts { get; }

        public void Map(int sizeInShortInts)
        {
        }

        public void Unmap()
        {
        }

        public IndexStreamLine GetIndexStreamLine() => _stream;
    }

    public static class DrawContext
    {
        /// <summary>
        /// Always false in this stub; Revit returns true while it renders the transparent pass.
        /// </summary>
        public static bool IsTransparentPass() => false;

        public static void FlushBuffer(
            VertexBuffer vertexBuffer,
            int vertexCount,
            IndexBuffer indexBuffer,
            int indexCount,
            VertexFormat vertexFormat,
            EffectInstance effectInstance,
            PrimitiveType primitiveType,
            int start,
            int primitiveCount)
        {
        }
    }
}
