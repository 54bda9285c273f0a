/*
 * An immutable header and text pair that only holds the two strings.
 */
namespace belviRex.View
{
    internal class StrategySummaryItem
    {
        public StrategySummaryItem(string header, string text)
        {
            Header = header;
            Text = text;
        }

        public string Header { get; }

        public string Text { get; }
    }
}
