/*
 * Pairs a display value with an optional note. HasNote is true only when the two-argument
 * constructor was used, even if that note is null.
 */
namespace dorsaNix.Models
{
    internal class ListItem
    {
        public ListItem(string value)
        {
            Value = value;
            HasNote = false;
        }

        public ListItem(string value, string note)
        {
            Value = value;
            Note = note;
            HasNote = true;
        }

        public string Value { get; }
        public string Note { get; }
        public bool HasNote { get; }
    }
}
