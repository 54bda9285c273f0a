using System;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Индикатор того, что элемент был пропущен
    /// </summary>
    public class SkippedException : Exception
    { }
}
