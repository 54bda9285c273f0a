namespace ModPlus
{
    /// <summary>
    /// Being const, this value is compiled into the assemblies that reference it.
    /// </summary>
    public class VersionData
    {
        /// <summary>
        /// Версия Renga
        /// </summary>
        public const string CurrentRengaVersion = "9.0";
    }
}
