// Stand-in of the Renga API for running the add-ins here: text objects and their rich text.
namespace Renga
{
    public interface ITextObject
    {
        IRichTextDocument GetRichTextDocument();
    }

    public interface IRichTextDocument
    {
        int ParagraphCount { get; }

        IRichTextParagraph GetParagraph(int index);

        void RemoveParagraph(int index);

        void AppendParagraph(RichTextToken[] tokens);
    }

    public interface IRichTextParagraph
    {
        int TokenCount { get; }

        RichTextToken GetToken(int index);
    }

    /// <summary>
    /// A run of text in one font.
    /// </summary>
    public struct RichTextToken
    {
        public string Text { get; set; }

        public string FontFamily { get; set; }

        public int FontStyle { get; set; }

        public double FontCapSize { get; set; }

        public int FontColor { get; set; }
    }
}

namespace Renga.Host
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A model object holding rich text: paragraphs of tokens.
    /// </summary>
    public class TextObject : ModelObject, ITextObject, IRichTextDocument
    {
        private readonly List<RichTextToken[]> _paragraphs = new List<RichTextToken[]>();

        public IReadOnlyList<RichTextToken[]> Paragraphs => _paragraphs;

        public int ParagraphCount => _paragraphs.Count;

        public IRichTextDocument GetRichTextDocument() => this;

        public IRichTextParagraph GetParagraph(int index) => new Paragraph(_paragraphs[index]);

        public void RemoveParagraph(int index)
        {
            var removed = _paragraphs[index];
            Change(() => _paragraphs.Insert(index, removed));
            _paragraphs.RemoveAt(index);
        }

        public void AppendParagraph(RichTextToken[] tokens)
        {
            Change(() => _paragraphs.RemoveAt(_paragraphs.Count - 1));
            _paragraphs.Add(tokens.ToArray());
        }

        /// <summary>
        /// Adds a paragraph while the object is being built, outside any operation.
        /// </summary>
        public void LoadParagraph(RichTextToken[] tokens) => _paragraphs.Add(tokens);

        private class Paragraph : IRichTextParagraph
        {
            private readonly RichTextToken[] _tokens;

            public Paragraph(RichTextToken[] tokens) => _tokens = tokens;

            public int TokenCount => _tokens.Length;

            public RichTextToken GetToken(int index) => _tokens[index];
        }
    }
}
