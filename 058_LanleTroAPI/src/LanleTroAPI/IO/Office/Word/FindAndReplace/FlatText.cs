/*
 * Wraps one text element of a Word document so that find-and-replace can treat a paragraph's text
 * as one flat string. After SetIndexes, StartIndex and EndIndex give the span this piece covers in
 * that string. Setting Text writes straight through to the XML element.
 */
namespace ModPlusAPI.IO.Office.Word.FindAndReplace
{
    using System.Xml.Linq;

    internal sealed class FlatText
    {
        private readonly XElement textElement;

        public FlatText(XElement textElement)
        {
            this.textElement = textElement;
        }

        // Индекс первого символа в куске текста
        public int StartIndex { get; private set; }

        // Индекс последнего символа
        public int EndIndex { get; private set; }

        public string Text
        {
            get => this.textElement.Value;
            // Leading or trailing spaces make the element carry the space attribute set to
            // "preserve", so edge spaces are kept. The attribute is left in place when later text
            // has no edge spaces.
            set
            {
                this.textElement.Value = value;
                if (value.StartsWith(" ") || value.EndsWith(" "))
                {
                    var attribute = this.textElement.Attribute(FlatConstants.TextSpaceAttributeName);
                    if (attribute == null)
                        this.textElement.Add(new XAttribute(FlatConstants.TextSpaceAttributeName, "preserve"));
                    else if (attribute.Value != "preserve")
                        attribute.Value = "preserve";
                }
            }
        }

        /// <summary>
        /// EndIndex is inclusive: a start of 10 with "abc" gives 12, and empty text gives start
        /// minus one. The indexes do not follow later Text changes, so SetIndexes must be called
        /// again after them.
        /// </summary>
        public void SetIndexes(int startIndex)
        {
            this.StartIndex = startIndex;
            this.EndIndex = startIndex + this.Text.Length - 1;
        }

        /// <summary>
        /// Removes the parent element, not the text element alone; a detached element with no
        /// parent throws here.
        /// </summary>
        public void Remove()
        {
            this.textElement.Parent.Remove();
        }
    }
}
