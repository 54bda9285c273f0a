namespace mpConfig.Models
{
    using System.IO;

    /// <summary>
    /// Файл установленного плагина в папке Functions: {плагин}_{версия продукта}.dll (AutoCAD, Revit)
    /// или {плагин}.dll (Renga)
    /// </summary>
    public class LocalPluginFile
    {
        /// <summary>
        /// Файл установленного плагина
        /// </summary>
        /// <param name="file">Полный путь</param>
        public LocalPluginFile(string file)
        {
            File = file;
            var parts = Path.GetFileNameWithoutExtension(file).Split('_');
            Name = parts[0];
            ProductVersion = parts.Length > 1 ? parts[1] : string.Empty;
        }

        /// <summary>Полный путь</summary>
        public string File { get; }

        /// <summary>Имя плагина</summary>
        public string Name { get; }

        /// <summary>Версия продукта (пустая для Renga)</summary>
        public string ProductVersion { get; }
    }
}
