namespace SearchAndReplaceCore.Counters
{
    // Kind of a counter placeholder: #CountN numbers or #CountC letters
    public enum CounterKind
    {
        Numeric,
        Letter
    }
}
