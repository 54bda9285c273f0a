namespace syriRix.Abstractions
{
    /// <summary>
    /// Settings that a command collects (for example in its window) and hands to its connect service
    /// </summary>
    internal interface ISettings
    {
    }
}
