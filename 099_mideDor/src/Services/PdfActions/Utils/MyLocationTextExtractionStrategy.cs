/*
 * Runs the normal location-based text extraction and also records a rectangle for each rendered
 * text chunk that contains the search string. Matching uses the current culture with the given
 * CompareOptions. Each chunk yields at most one hit, its first occurrence, and a match split
 * across chunks is not found. MyPoints keeps growing for as long as the same instance is used.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf.parser;

#pragma warning disable 1591
namespace mideDor.Services.PdfActions.Utils
{
    public class MyLocationTextExtractionStrategy : LocationTextExtractionStrategy
    {
        public string TextToSearchFor { get; set; }

        public CompareOptions CompareOptions { get; set; }

        public List<RectAndText> MyPoints = new List<RectAndText>();

        public MyLocationTextExtractionStrategy(string textToSearchFor, CompareOptions compareOptions = CompareOptions.None)
        {
            TextToSearchFor = textToSearchFor;
            CompareOptions = compareOptions;
        }

        public override void RenderText(TextRenderInfo renderInfo)
        {
            base.RenderText(renderInfo);

            // The position is a character index into the chunk text, and -1 means no match.
            int indexOf = CultureInfo.CurrentCulture.CompareInfo.IndexOf(renderInfo.GetText(), TextToSearchFor, CompareOptions);
            if (indexOf < 0)
                return;

            // Takes the render infos starting at the match index, one per character of the search
            // string.
            var charsList = renderInfo.GetCharacterRenderInfos().Skip(indexOf).Take(TextToSearchFor.Length)
                .ToList();
            var first = charsList.First();
            var last = charsList.Last();
            var ar1st = first.GetDescentLine().GetStartPoint();
            var ar2nd = last.GetAscentLine().GetEndPoint();
            
            // The box runs from the descent-line start of the first character (lower-left) to the
            // ascent-line end of the last (upper-right). Example: a descent start of (100, 498)
            // and an ascent end of (160, 510) give a 60 by 12 rectangle.
            var rect = new Rectangle(ar1st[0], ar1st[1], ar2nd[0], ar2nd[1]);
            MyPoints.Add(new RectAndText(rect, TextToSearchFor));
        }
    }

    public class RectAndText
    {
        public RectAndText(Rectangle rect, string text)
        {
            Rect = rect;
            Text = text;
        }
        
        public Rectangle Rect { get; }
        public string Text { get; }
    }
}
#pragma warning restore 1591
