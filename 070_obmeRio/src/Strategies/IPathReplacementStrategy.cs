namespace obmeRio.Strategies
{
    /// <summary>
    /// Interface for string replacement
    /// </summary>
    public interface IPathReplacementStrategy
    {
        /// <summary>
        /// Get path after replace
        /// </summary>
        /// <param name="originalPath">Original path</param>
        /// <param name="findValue">Find value</param>
        /// <param name="replaceValue">Replace value</param>
        /// <param name="pathOnlyMode">Path only mode</param>
        string GetPreviewPath(string originalPath, string findValue, string replaceValue, bool pathOnlyMode);

        /// <summary>
        /// Is matched
        /// </summary>
        /// <param name="originalPath">Original path</param>
        /// <param name="findValue">Find value</param>
        bool IsMatch(string originalPath, string findValue);
    }
}
